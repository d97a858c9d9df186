/*
 * Forwards licensing settings for one native barcode instance (evaluation mode, OEM license key,
 * solution name and four-part solution key) to worker calls, sending nonzero return codes from the
 * getter and the key and name setters to ErrorHandler.HandleBarcodeError.
 */
namespace Drarivan.BarcodeXpressSdk
{
  using System;
  using System.Drawing.Design;
  using System.Windows.Forms.Design;
  using Drarivan.BarcodeXpressSdk;


  public class Licensing
  {
    /// <summary>
    /// Handle given to the constructor; each worker call in this class passes it on unchanged.
    /// </summary>
    IntPtr BarcodeId = IntPtr.Zero;

    public Licensing(IntPtr instanceId)
    {
      this.BarcodeId = instanceId;
    }

    public EvaluationMode EvaluationMode
    {
      get
      {
        // Stays TrialDialog when the native integer matches none of the three cases, so an
        // unrecognized value reads back as TrialDialog.
        EvaluationMode objRetVal = EvaluationMode.TrialDialog;
        int nRetVal = 0;
        int nEvalMode = 0;
        nRetVal = WorkerImports.WorkerGetEvalMode(this.BarcodeId, out nEvalMode);
        if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
          ErrorHandler.HandleBarcodeError(nRetVal);
        switch (nEvalMode)
        {
          case (int)EvaluationMode.TrialDialog:
            objRetVal = EvaluationMode.TrialDialog;
            break;
          case (int)EvaluationMode.Timeout:
            objRetVal = EvaluationMode.Timeout;
            break;
          case (int)EvaluationMode.Watermark:
            objRetVal = EvaluationMode.Watermark;
            break;
        }
        return objRetVal;
      }
      set
      {
        WorkerImports.WorkerSetEvalMode(this.BarcodeId, value);
      }
    }

    public void SetOEMLicenseKey(string OEMLicenseKey)
    {
      int nRetVal = WorkerImports.WorkerSetOEMLicenseKey(this.BarcodeId, OEMLicenseKey);
      if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
        ErrorHandler.HandleBarcodeError(nRetVal);
    }

    public void SetSolutionName(string solutionName)
    {
      int nRetVal = WorkerImports.WorkerSetSolutionName(this.BarcodeId, solutionName);
      if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
        ErrorHandler.HandleBarcodeError(nRetVal);
    }
    
    public void SetSolutionKey(long pw1, long pw2, long pw3, long pw4)
    {
      // In an unchecked context each long keeps only its low 32 bits, so 4294967301 (2^32 + 5)
      // reaches the worker as 5.
      int nRetVal = WorkerImports.WorkerSetSolutionKey(this.BarcodeId, (uint)pw1, (uint)pw2, (uint)pw3, (uint)pw4);
      if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
        ErrorHandler.HandleBarcodeError(nRetVal);
    }
  }
}
