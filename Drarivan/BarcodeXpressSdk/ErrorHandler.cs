namespace Drarivan.BarcodeXpressSdk
{
  /// <summary>
  /// Turns a failed worker result code into an exception.
  /// </summary>
  internal class ErrorHandler
  {
    private ErrorHandler()
    {
    }

    /// <summary>
    /// Throws for the given worker result code; callers pass only codes other than ERROR_SUCCESS.
    /// </summary>
    internal static void HandleBarcodeError(int nErrorCode)
    {
      throw new InternalErrorException("BarcodeXpress worker error " + nErrorCode + ".");
    }
  }
}
