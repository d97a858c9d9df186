namespace Drarivan.BarcodeXpressSdk
{
  using System;
  using System.Collections.Generic;
  using System.Drawing;
  using System.Drawing.Imaging;

  /// <summary>
  /// The barcode reader of a BarcodeXpress component. It holds the raw native handle it was given,
  /// so it must not be used after the component is disposed.
  /// </summary>
  public class Reader
  {
    IntPtr BarcodeId = IntPtr.Zero;

    public Reader(IntPtr instanceId)
    {
      this.BarcodeId = instanceId;
    }

    /// <summary>
    /// Whether the worker makes an additional, slower reading pass over the image.
    /// </summary>
    public bool AdditionalReadingPass
    {
      get
      {
        int nRetVal = 0;
        int bPass = 0;
        nRetVal = WorkerImports.WorkerGetAdditionalReadingPass(this.BarcodeId, out bPass);
        if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
          ErrorHandler.HandleBarcodeError(nRetVal);
        return Convert.ToBoolean(bPass);
      }
      set
      {
        int nRetVal = WorkerImports.WorkerSetAdditionalReadingPass(this.BarcodeId, Convert.ToInt32(value));
        if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
          ErrorHandler.HandleBarcodeError(nRetVal);
      }
    }

    /// <summary>
    /// The barcode types to search for. They are passed to the worker as one value with the bits
    /// of all the types set; UnknownBarcode adds nothing.
    /// </summary>
    public BarcodeType[] BarcodeTypes
    {
      get
      {
        int nRetVal = 0;
        long nTypes = 0;
        nRetVal = WorkerImports.WorkerGetBarcodeTypes(this.BarcodeId, out nTypes);
        if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
          ErrorHandler.HandleBarcodeError(nRetVal);
        List<BarcodeType> types = new List<BarcodeType>();
        foreach (BarcodeType type in Enum.GetValues(typeof(BarcodeType)))
        {
          if (type != BarcodeType.UnknownBarcode && (nTypes & (long)type) != 0)
            types.Add(type);
        }
        return types.ToArray();
      }
      set
      {
        long nTypes = 0;
        foreach (BarcodeType type in value)
        {
          nTypes |= (long)type;
        }
        int nRetVal = WorkerImports.WorkerSetBarcodeTypes(this.BarcodeId, nTypes);
        if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
          ErrorHandler.HandleBarcodeError(nRetVal);
      }
    }

    /// <summary>
    /// The directions in which barcodes are searched for.
    /// </summary>
    public OrientationInfo Orientation
    {
      get
      {
        int nRetVal = 0;
        int nOrientation = 0;
        nRetVal = WorkerImports.WorkerGetOrientation(this.BarcodeId, out nOrientation);
        if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
          ErrorHandler.HandleBarcodeError(nRetVal);
        return (OrientationInfo)nOrientation;
      }
      set
      {
        int nRetVal = WorkerImports.WorkerSetOrientation(this.BarcodeId, (int)value);
        if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
          ErrorHandler.HandleBarcodeError(nRetVal);
      }
    }

    /// <summary>
    /// The part of the bitmap to search, in pixels. An empty rectangle (zero width or height)
    /// searches the whole bitmap.
    /// </summary>
    public Rectangle Area
    {
      get
      {
        int nRetVal = 0;
        int x, y, width, height;
        nRetVal = WorkerImports.WorkerGetArea(this.BarcodeId, out x, out y, out width, out height);
        if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
          ErrorHandler.HandleBarcodeError(nRetVal);
        return new Rectangle(x, y, width, height);
      }
      set
      {
        int nRetVal = WorkerImports.WorkerSetArea(this.BarcodeId, value.X, value.Y, value.Width, value.Height);
        if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
          ErrorHandler.HandleBarcodeError(nRetVal);
      }
    }

    /// <summary>
    /// Whether control characters are kept in Result.BarcodeValue.
    /// </summary>
    public bool IncludeControlCharacters
    {
      get
      {
        int nRetVal = 0;
        int bInclude = 0;
        nRetVal = WorkerImports.WorkerGetIncludeControlCharacters(this.BarcodeId, out bInclude);
        if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
          ErrorHandler.HandleBarcodeError(nRetVal);
        return Convert.ToBoolean(bInclude);
      }
      set
      {
        int nRetVal = WorkerImports.WorkerSetIncludeControlCharacters(this.BarcodeId, Convert.ToInt32(value));
        if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
          ErrorHandler.HandleBarcodeError(nRetVal);
      }
    }

    /// <summary>
    /// Searches the bitmap for barcodes with the current types, orientation and area, and returns
    /// what was found. The pixels are passed in the bitmap's own format, with its bits per pixel
    /// and, for indexed formats, its palette as ARGB values; color is 1 when the image has color
    /// (more than 8 bits per pixel or a palette entry that is not gray), 0 otherwise.
    /// </summary>
    public Result[] Analyze(Bitmap bitmap)
    {
      int bitsPerPixel = Image.GetPixelFormatSize(bitmap.PixelFormat);
      Color[] entries = (bitmap.PixelFormat & PixelFormat.Indexed) != 0 ? bitmap.Palette.Entries : new Color[0];
      int[] palette = new int[entries.Length];
      int color = bitsPerPixel > 8 ? 1 : 0;
      for (int i = 0; i < entries.Length; i++)
      {
        palette[i] = entries[i].ToArgb();
        if (entries[i].R != entries[i].G || entries[i].G != entries[i].B)
          color = 1;
      }

      int nRetVal = 0;
      int nCount = 0;
      BitmapData data = bitmap.LockBits(new Rectangle(0, 0, bitmap.Width, bitmap.Height), ImageLockMode.ReadOnly, bitmap.PixelFormat);
      try
      {
        nRetVal = WorkerImports.WorkerAnalyzeBarcodeBitmap(this.BarcodeId, data.Height, data.Width, data.Stride,
          color, data.Scan0, out nCount, bitsPerPixel, palette, palette.Length);
      }
      finally
      {
        bitmap.UnlockBits(data);
      }
      if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
        ErrorHandler.HandleBarcodeError(nRetVal);

      Result[] results = new Result[nCount];
      for (int i = 0; i < nCount; i++)
      {
        results[i] = new Result(this.BarcodeId, i);
      }
      return results;
    }
  }
}
