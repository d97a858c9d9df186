using System;
using System.Drawing.Imaging;
using System.Drawing;
using ZaldeRix.Caching;
using ZaldeRix.PixCore;
using ZaldeRix.PixScan;

namespace ZaldeRix.PixImaging
{
  /// <summary>
  /// Threshold algorithm type
  /// </summary>
  [Obsolete("Text,Barcode,Image modes do not really do anything. Use ThresholdAlgorithm instead")]
  public enum ThresholdType
  {
    /// <summary>
    /// ignored
    /// </summary>
    None = 0,

    /// <summary>
    /// With this option, the threshold algorithm will use a method that works good with regular scanned documents.
    /// This method automatically identifies darker text areas on the page to get the best threshold values for the page.
    /// </summary>
    Text = 0x01,

    /// <summary>
    /// This option uses the same threshold algorithm as above except the range of local thresholds that are allowed is narrower.
    /// This results in predictable thresholding in Barcode regions on the page so as not to damage or distort the barcode data in dark images.
    /// </summary>
    Barcode = 0x02,

    /// <summary>
    /// This option uses the same parameters as the Barcode option except the additional flag is set that instructs the threshold
    /// algorithm to optimize for out-of-focus or blurry images. This option should be used when working
    /// with images of out-of-focus barcodes.
    /// </summary>
    Image = 0x04,

    /// <summary>
    /// This option forces threshold algorithm to determine on which part of image text is placed and on which barcode.
    /// It uses threshold for text on text and barcode for barcode.
    /// </summary>
    Mixed = 0xFFFF,
  }

  /// <summary>
  /// Threshold algorithm type
  /// </summary>
  public enum ThresholdAlgorithm
  {
    /// <summary>
    /// ignored.
    /// </summary>
    None = 0,

    /// <summary>
    /// Advanced thresholding algorithm. 
    /// During execution threshold algorithm consumes a lot of memory.
    /// </summary>
    Advanced = 1,

    /// <summary>
    /// Simple thresholding algorithm.
    /// </summary>
    Simple = 4,
    SauvolaMethod = Advanced,
    Auto = Advanced,
    Text = Advanced,
    Color = Advanced,
    GlobalResidual = Simple
  }

  /// <summary>
  /// Threshold processing mode. 
  /// </summary>
  public enum ThresholdMode
  {
    /// <summary>
    /// Fast - lower memory and resource usage.
    /// </summary>
    Fast = 0,

    /// <summary>
    /// Slower, but with better quality results. 
    /// </summary>
    Good = 1,
    Quality = Good,
    Accurate = Good,
    WithinANumericalRange = Fast
  }
}
