namespace Drarivan.BarcodeXpressSdk
{
  using System;

  /// <summary>
  /// Raised when the native worker cannot be loaded or one of its calls fails.
  /// </summary>
  public class InternalErrorException : Exception
  {
    public InternalErrorException(string message) : base(message)
    {
    }
  }
}
