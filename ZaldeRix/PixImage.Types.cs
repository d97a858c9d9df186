using System;
using System.Drawing;
using System.Drawing.Imaging;
using ZaldeRix.Caching;
using ZaldeRix.PixCore;
using ZaldeRix.PixScan;

namespace ZaldeRix
{
  /// <summary>
  /// PixImage modes. 
  /// </summary>
  [Flags]
  public enum PixImageStates
  {
    /// <summary>
    /// No storage/image. 
    /// </summary>
    NotInitialized = 0,

    /// <summary>
    /// Has image storage (image is not in memory). 
    /// </summary>
    HasStorage = 1,

    /// <summary>
    /// Has image in memory bitmap representation. 
    /// </summary>
    Loaded = 2
  }

  /// <summary>
  /// Structure represents pix image barcode. 
  /// </summary>
  [Serializable, System.Diagnostics.DebuggerDisplay("Type: {Type}, Text: {Text}")]
  public struct Barcode
  {
    /// <summary>
    /// Type of barcode. 
    /// </summary>
    public PixBarcodeType Type;

    /// <summary>
    /// Text contained in barcode; 
    /// </summary>
    public String Text;
    
    /// <summary>
    /// X position (in pixels) of the left-most edge of the barcode bounds rectangle .
    /// </summary>
    public int PosX;

    /// <summary>
    /// Y position (in pixels) of the top-most edge of the barcode bounds rectangle.
    /// </summary>
    public int PosY;

    /// <summary>
    /// Width of the barcode bounds rectangle. 
    /// </summary>
    public int Width;

    /// <summary>
    /// Height of the barcode bounds rectangle. 
    /// </summary>
    public int Height;

    /// <summary>
    /// Barcode's orientation. 
    /// </summary>
    public PixOrientation Orientation;

    /// <summary>
    /// Additional raw data obtained directly from the barcode reader.
    /// </summary>
    public byte[] Data;

    /// <summary>
    /// Confidence value returned by the barcode reader. This is an arbitrary integer (larger
    /// values indicating increased confidence) used to control recognition behavior. The exact
    /// usage and values supported are dependent the barcode reader being used.
    /// </summary>
    public int Confidence;
    /// <summary>
    /// Four corner points, presumably for barcodes not aligned to the axes. PosX, PosY, Width and
    /// Height above describe the bounding rectangle.
    /// </summary>
    public System.Drawing.Point Point1;
    public System.Drawing.Point Point2;
    public System.Drawing.Point Point3;
    public System.Drawing.Point Point4;
    /// <summary>
    /// Kept separate from Width and Height of the bounding rectangle. They can differ when the
    /// barcode is rotated.
    /// </summary>
    public int BarcodeHeight;
    public int BarcodeWidth;
  }

  /// <summary>
  /// Pix image merge attributes. 
  /// </summary>
  [Flags]
  public enum MergeAttributes
  {
    /// <summary>
    /// Not specified. 
    /// </summary>
    None = 0,

    /// <summary>
    /// Preserve of color format - if both (source and target) images have different color formats
    /// then target will be moved to source color format.
    /// </summary>
    MergeColorFormatChange = 2,

    /// <summary>
    /// Throw exeption if color formats of source and target images differ
    /// </summary>
    MergeColorFormatPreserve = 3,

    /// <summary>
    /// Forces prohibits distorting annotation primitives, width and row alignment of source image.
    /// If scaling of two images is required annotation primitives and image size may be distorted
    /// and exact result of merging is not possible.
    /// </summary>
    MergeNoAnnotationPrescaling = 4,

    /// <summary>
    /// Annotations are drawn on an RGB copy when the image is not RGB or BGR; without it such an
    /// image throws.
    /// </summary>
    AlwaysRgb = 8,

    /// <summary>
    /// Annotations are drawn at the image's own scale, not scaled by the ratio of the image
    /// resolution to the annotations' referenced resolution.
    /// </summary>
    AlwaysFullFovResolution = MergeNoAnnotationPrescaling,

    /// <summary>
    /// The merged image is returned in the source color format, and monochrome images are drawn
    /// on as monochrome.
    /// </summary>
    ProcessMonochromeAsMonochrome = MergeColorFormatChange
  }
}
