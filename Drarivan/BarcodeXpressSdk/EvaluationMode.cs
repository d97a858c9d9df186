namespace Drarivan.BarcodeXpressSdk
{
  /// <summary>
  /// How the worker behaves while it runs without a license. The values are passed to and read
  /// from the worker as they are.
  /// </summary>
  public enum EvaluationMode
  {
    TrialDialog = 0,
    Timeout = 1,
    Watermark = 2
  }
}
