namespace Drarivan.BarcodeXpressSdk
{
  using System;
  using System.Drawing;
  using System.Runtime.InteropServices;

  /// <summary>
  /// One barcode found by Reader.Analyze. The values are copied from the worker when the result is
  /// created, so they stay valid after the next analysis replaces the worker's results.
  /// </summary>
  public class Result
  {
    private BarcodeType barcodeType;
    private string barcodeValue;
    private Rectangle area;
    private Point point1;
    private Point point2;
    private Point point3;
    private Point point4;
    private int skew;
    private int confidence;
    private int numberCheckSumChars;
    private bool validCheckSum;

    /// <summary>
    /// Reads result number resultIndex of the last analysis on the given barcode handle.
    /// </summary>
    internal Result(IntPtr barcodeId, int resultIndex)
    {
      int nRetVal = 0;
      long nType = 0;
      nRetVal = WorkerImports.WorkerGetResultType(barcodeId, resultIndex, out nType);
      if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
        ErrorHandler.HandleBarcodeError(nRetVal);
      barcodeType = (BarcodeType)nType;

      IntPtr pValue;
      nRetVal = WorkerImports.WorkerGetResultValue(barcodeId, resultIndex, out pValue);
      if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
        ErrorHandler.HandleBarcodeError(nRetVal);
      // The text is copied from a pointer owned by the worker; it is not freed here.
      barcodeValue = Marshal.PtrToStringUni(pValue);

      int x, y, width, height;
      nRetVal = WorkerImports.WorkerGetResultArea(barcodeId, resultIndex, out x, out y, out width, out height);
      if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
        ErrorHandler.HandleBarcodeError(nRetVal);
      area = new Rectangle(x, y, width, height);

      nRetVal = WorkerImports.WorkerGetResultPoint1(barcodeId, resultIndex, out x, out y);
      if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
        ErrorHandler.HandleBarcodeError(nRetVal);
      point1 = new Point(x, y);
      nRetVal = WorkerImports.WorkerGetResultPoint2(barcodeId, resultIndex, out x, out y);
      if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
        ErrorHandler.HandleBarcodeError(nRetVal);
      point2 = new Point(x, y);
      nRetVal = WorkerImports.WorkerGetResultPoint3(barcodeId, resultIndex, out x, out y);
      if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
        ErrorHandler.HandleBarcodeError(nRetVal);
      point3 = new Point(x, y);
      nRetVal = WorkerImports.WorkerGetResultPoint4(barcodeId, resultIndex, out x, out y);
      if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
        ErrorHandler.HandleBarcodeError(nRetVal);
      point4 = new Point(x, y);

      nRetVal = WorkerImports.WorkerGetResultSkew(barcodeId, resultIndex, out skew);
      if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
        ErrorHandler.HandleBarcodeError(nRetVal);

      nRetVal = WorkerImports.WorkerGetResultConfidence(barcodeId, resultIndex, out confidence);
      if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
        ErrorHandler.HandleBarcodeError(nRetVal);

      nRetVal = WorkerImports.WorkerGetResultNumberCheckSumChars(barcodeId, resultIndex, out numberCheckSumChars);
      if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
        ErrorHandler.HandleBarcodeError(nRetVal);

      int nValid = 0;
      nRetVal = WorkerImports.WorkerGetResultValidCheckSum(barcodeId, resultIndex, out nValid);
      if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
        ErrorHandler.HandleBarcodeError(nRetVal);
      validCheckSum = Convert.ToBoolean(nValid);
    }

    /// <summary>
    /// The symbology of the barcode.
    /// </summary>
    public BarcodeType BarcodeType
    {
      get { return barcodeType; }
    }

    /// <summary>
    /// The decoded text of the barcode.
    /// </summary>
    public string BarcodeValue
    {
      get { return barcodeValue; }
    }

    /// <summary>
    /// The bounding rectangle of the barcode, in pixels of the analyzed bitmap.
    /// </summary>
    public Rectangle Area
    {
      get { return area; }
    }

    /// <summary>
    /// The four corners of the barcode, in pixels of the analyzed bitmap; they differ from the
    /// corners of Area when the barcode is skewed.
    /// </summary>
    public Point Point1
    {
      get { return point1; }
    }

    public Point Point2
    {
      get { return point2; }
    }

    public Point Point3
    {
      get { return point3; }
    }

    public Point Point4
    {
      get { return point4; }
    }

    /// <summary>
    /// The reading direction of the barcode in degrees, counter-clockwise from left-to-right
    /// (0 to 359); 90 reads from bottom to top.
    /// </summary>
    public int Skew
    {
      get { return skew; }
    }

    /// <summary>
    /// Horizontal when the reading direction is within 45 degrees of left-to-right or
    /// right-to-left, Vertical otherwise.
    /// </summary>
    public OrientationInfo Orientation
    {
      get
      {
        int angle = ((skew % 180) + 180) % 180;
        return (angle <= 45 || angle >= 135) ? OrientationInfo.Horizontal : OrientationInfo.Vertical;
      }
    }

    /// <summary>
    /// The worker's confidence in the decoded value; larger is more certain.
    /// </summary>
    public int Confidence
    {
      get { return confidence; }
    }

    /// <summary>
    /// The number of checksum characters the barcode carries; 0 when its symbology has none.
    /// </summary>
    public int NumberCheckSumChars
    {
      get { return numberCheckSumChars; }
    }

    /// <summary>
    /// Whether the checksum characters match the data; meaningful only when NumberCheckSumChars
    /// is not 0.
    /// </summary>
    public bool ValidCheckSum
    {
      get { return validCheckSum; }
    }
  }
}
