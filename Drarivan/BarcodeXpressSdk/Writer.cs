namespace Drarivan.BarcodeXpressSdk
{
  using System;

  /// <summary>
  /// The barcode writer of a BarcodeXpress component. It is released by the component's Dispose.
  /// </summary>
  public class Writer : IDisposable
  {
    private BarcodeXpress barcodeXpress;

    public Writer(BarcodeXpress barcodeXpress)
    {
      this.barcodeXpress = barcodeXpress;
    }

    /// <summary>
    /// Drops the reference to the owning component; the native handles belong to the component.
    /// </summary>
    public void Dispose()
    {
      this.barcodeXpress = null;
    }
  }
}
