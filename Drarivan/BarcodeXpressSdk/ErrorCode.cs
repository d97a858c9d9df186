namespace Drarivan.BarcodeXpressSdk
{
  /// <summary>
  /// Result codes returned by the worker exports.
  /// </summary>
  internal enum ErrorCode
  {
    ERROR_SUCCESS = 0
  }
}
