namespace Drarivan.BarcodeXpressSdk
{
  /// <summary>
  /// The worker's debug error level; values are passed to and read from the worker as they are.
  /// </summary>
  public enum ErrorLevelInfo
  {
  }
}
