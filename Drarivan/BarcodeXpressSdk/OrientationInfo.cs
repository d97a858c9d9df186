namespace Drarivan.BarcodeXpressSdk
{
  /// <summary>
  /// The directions in which the reader searches for barcodes. The values are passed to the
  /// worker as they are.
  /// </summary>
  public enum OrientationInfo
  {
    Horizontal = 0,
    Vertical = 1,
    HorizontalVertical = 2,
    HorizontalVerticalDiagonal = 3
  }
}
