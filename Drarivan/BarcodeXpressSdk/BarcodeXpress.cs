namespace Drarivan.BarcodeXpressSdk
{
  using System;
  using System.ComponentModel;
  using System.Drawing;
  using System.Runtime.InteropServices;
  using Drarivan.BarcodeXpressSdk;
  using Drarivan.Common.Net;

  /// <summary>
  /// BarcodeXpress
  /// </summary>
  [ToolboxBitmap(typeof(BarcodeXpress), "BX.ico")]
  public class BarcodeXpress : Component
  {
    private const int USELESS_PARAM = 17;

    private bool disposed = false;

    private const int CONTROL_TYPE_DotNet = 0;

    public Writer writer;
    public Reader reader;

    private Licensing licensing;

    internal IntPtr BarcodeId = IntPtr.Zero;

    private IntPtr pBarcodeId = IntPtr.Zero;
    private IntPtr WorkspaceId = IntPtr.Zero;

    internal WorkerImports.DesignRunProc ptrDesignRun = null;

    /// <summary>
    /// Initializes a new instance of BarcodeXpress, loading the SSM workers with the current loading method.
    /// </summary>
    public BarcodeXpress() : this(null, WorkerImports.GetLoadingMethod())
    {}

    /// <summary>
    /// Initializes a new instance of BarcodeXpress, loading the SSM workers from the specified directory.
    /// </summary>
    /// <param name="ssmDirectory">The directory containing the SSM workers.</param>
    public BarcodeXpress(string ssmDirectory):this(ssmDirectory, NativeLoader.SSMLoader)
    {}

    /// <summary>
    /// Initializes a new instance of BarcodeXpress, loading the SSM DLL based on the provided <paramref name="loadingMethod"/>
    /// </summary>
    public BarcodeXpress(NativeLoader loadingMethod) : this(null, loadingMethod)
    {}

    /// <summary>
    /// Initializes a new instance of BarcodeXpress, loading the SSM DLL based on the provided <paramref name="loadingMethod"/>
    /// </summary>
    /// <param name="libraryPath">The path to the directory containing the specified SSM library when using the SSMLoader.Otherwise specifies the name/path of the dll to load.</param>
    public BarcodeXpress(string libraryPath, NativeLoader loadingMethod)
    {
      int nRetVal = 0;

      // The loading method is recorded before the worker is loaded, so later calls use the same
      // method the library was loaded with.
      WorkerImports.SetLoadingMethod(loadingMethod);
      switch (loadingMethod)
      {
        case NativeLoader.MemoryLoader:
          WorkerImports.LoadWorkerFromResourceIntoMemory();
          break;
        case NativeLoader.SSMLoader:
          WorkerImports.LoadWorkerFromExtractedSSM(libraryPath);
          break;
        case NativeLoader.LoadLibrary:
          WorkerImports.LoadWorkerFromExternalDLL(libraryPath);
          break;
        default:
          throw new InternalErrorException("Unsupported worker loading method.");
      }
      // The delegate is kept in a field so the garbage collector cannot collect it while native
      // code still holds the callback passed to WorkerInitialize.
      ptrDesignRun = new WorkerImports.DesignRunProc(OnDesignRun);
      // The workspace must exist before a barcode can be created in it; a failure here stops
      // construction before any barcode handle is requested.
      nRetVal = WorkerImports.WorkerInitialize(out WorkspaceId,
        "BarcodeXpress13",
        CONTROL_TYPE_DotNet,
        this.ptrDesignRun, IntPtr.Zero);
      if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
        ErrorHandler.HandleBarcodeError(nRetVal);

      nRetVal = WorkerImports.WorkerInitializeBarcode(this.WorkspaceId, out this.pBarcodeId);
      // BarcodeId is the copy the rest of the class uses and Dispose clears; pBarcodeId keeps the
      // value first returned.
      this.BarcodeId = this.pBarcodeId;
      if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
        ErrorHandler.HandleBarcodeError(nRetVal);

      // Licensing and Reader receive the raw handle, not this object, so they must not be used
      // after Dispose sets BarcodeId to zero.
      licensing = new Licensing(this.BarcodeId);
      // Every new instance starts in TrialDialog mode; callers change the mode through Licensing
      // afterwards.
      licensing.EvaluationMode = EvaluationMode.TrialDialog;

      this.writer = new Writer(this);
      this.reader = new Reader(this.BarcodeId);
    }

    ~BarcodeXpress()
    {
      Dispose(false);
    }

    /// <summary>
    /// Only the managed writer is released when called from Dispose; native handles and the worker
    /// library are released on both paths, including from the finalizer.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      // The flag makes repeated Dispose calls do nothing, so native handles are never destroyed
      // twice.
      if (!disposed)
      {
        try
        {
          if (disposing)
          {
            if (this.writer != null)
            {
              this.writer.Dispose();
              this.writer = null;
            }
          }
          if (this.BarcodeId != IntPtr.Zero)
          {
            int nRetVal = 0;
            nRetVal = WorkerImports.WorkerDestroyBarcode(this.BarcodeId);
            // The handle is cleared before the result is checked, so an error thrown here still
            // leaves no handle for a later call to destroy again.
            this.BarcodeId = IntPtr.Zero;
            if (nRetVal != (int) ErrorCode.ERROR_SUCCESS)
              ErrorHandler.HandleBarcodeError(nRetVal);
            // The workspace is destroyed only when a barcode handle existed, and only after the
            // barcode inside it.
            nRetVal = WorkerImports.WorkerDestroyWorkspace(this.WorkspaceId);
            if (nRetVal != (int) ErrorCode.ERROR_SUCCESS)
              ErrorHandler.HandleBarcodeError(nRetVal);
          }
          WorkerImports.UnloadWorkerDll();
        }
        finally
        {
          // Runs even if destroying a handle throws, so the object is always marked disposed and
          // never cleaned up a second time.
          base.Dispose(disposing);
          disposed = true;
        }
        // Keeps this object alive until cleanup finishes, so the finalizer cannot run while
        // Dispose is still using its handles.
        GC.KeepAlive(this);
      }
    }

    /// <summary>
    /// Shows an About dialog for the product.
    /// </summary>
    [Category("BarcodeXpress")]
    public void AboutBox()
    {
        AboutBox dlgAboutBox = null;
        try
        {
          dlgAboutBox = new AboutBox();
          dlgAboutBox.ShowDialog();
        }
        finally
        {
          if (dlgAboutBox != null)
            dlgAboutBox.Dispose();
        }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public bool Debug
    {
      get {
          int nRetVal = 0;
          int bDebug = 0;
          nRetVal = WorkerImports.WorkerGetDebug(this.BarcodeId, out bDebug);
          if (nRetVal != (int) ErrorCode.ERROR_SUCCESS)
            ErrorHandler.HandleBarcodeError(nRetVal);
          return Convert.ToBoolean(bDebug);
      }
      set {
          int nRetVal = 0;
          nRetVal = WorkerImports.WorkerSetDebug(this.BarcodeId, Convert.ToInt32(value));
          if (nRetVal != (int) ErrorCode.ERROR_SUCCESS)
            ErrorHandler.HandleBarcodeError(nRetVal);
      }
    }

    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public string DebugLogFile
    {
      get {
          int nRetVal = 0;
          IntPtr pDebugLogFile;
          nRetVal = WorkerImports.WorkerGetDebugLogFile(this.BarcodeId, out pDebugLogFile);
          if (nRetVal != (int) ErrorCode.ERROR_SUCCESS)
            ErrorHandler.HandleBarcodeError(nRetVal);
          // The text is copied from a pointer owned by the worker; this code never frees that
          // pointer.
          return Marshal.PtrToStringUni(pDebugLogFile);
      }
      set {
          int nRetVal = 0;
          nRetVal = WorkerImports.WorkerSetDebugLogFile(this.BarcodeId, value);
          if (nRetVal != (int) ErrorCode.ERROR_SUCCESS)
            ErrorHandler.HandleBarcodeError(nRetVal);
      }
    }

    [Browsable(false)]
    [Obsolete("Use DebugErrorLevel")]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ErrorLevelInfo ErrorLevel
    {
      get {
          int nRetVal = 0;
          int nErrLvl = 0;
          nRetVal = WorkerImports.WorkerGetErrorLevel(this.BarcodeId, out nErrLvl);
          if (nRetVal != (int) ErrorCode.ERROR_SUCCESS)
            ErrorHandler.HandleBarcodeError(nRetVal);
          return (ErrorLevelInfo) nErrLvl;
      }
      set {
          int nRetVal = 0;
          nRetVal = WorkerImports.WorkerSetErrorLevel(this.BarcodeId, (int) value);
          if (nRetVal != (int) ErrorCode.ERROR_SUCCESS)
            ErrorHandler.HandleBarcodeError(nRetVal);
      }
    }

    /// <summary>
    /// Reads and writes the same worker setting as the obsolete ErrorLevel property.
    /// </summary>
    [Browsable(false)]
    [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
    public ErrorLevelInfo DebugErrorLevel
    {
      get {
          int nRetVal = 0;
          int nErrLvl = 0;
          nRetVal = WorkerImports.WorkerGetErrorLevel(this.BarcodeId, out nErrLvl);
          if (nRetVal != (int) ErrorCode.ERROR_SUCCESS)
            ErrorHandler.HandleBarcodeError(nRetVal);
          return (ErrorLevelInfo) nErrLvl;
      }
      set {
          int nRetVal = 0;
          nRetVal = WorkerImports.WorkerSetErrorLevel(this.BarcodeId, (int) value);
          if (nRetVal != (int) ErrorCode.ERROR_SUCCESS)
            ErrorHandler.HandleBarcodeError(nRetVal);
      }
    }

    /// <summary>
    /// Obsolete; always returns an empty string.
    /// </summary>
    /// <returns>an empty string</returns>
    [Browsable(true)]
    [Obsolete("This property has been marked for deprecation.")]
    public string Performance
    {
        get
        {
            return "";
        }
    }

    [Browsable(false)]
    public Licensing Licensing
    {
      get { return licensing; }
    }

    /// <summary>
    /// Called from native code; returns true only while the component is hosted in a designer.
    /// </summary>
    private bool OnDesignRun(IntPtr dwID)
    {
      if (DesignMode)
        return true;
      return false;
    }

    /// <summary>
    /// Support method to load a barcode definition from a remote stream, discarding any barcode definition already stored. For internal use only.
    /// </summary>
    /// <param name="streamIn">The serialized barcode definition string</param>
    [Browsable(true)]
    public void ReadFromStream(string streamIn)
    {
        int nRetVal = WorkerImports.WorkerBarcodeReadFromStream(this.BarcodeId, streamIn);
        if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
            ErrorHandler.HandleBarcodeError(nRetVal);
    }

    /// <summary>
    /// Support method to save a barcode definition to a remote stream. For internal use only.
    /// </summary>
    /// <returns>The serialized barcode definition string</returns>
    [Browsable(true)]
    public string WriteToStream()
    {
        int nRetVal = 0;
        IntPtr pBarcodeStreamOut = IntPtr.Zero;
        nRetVal = WorkerImports.WorkerBarcodeWriteToStream(this.BarcodeId, out pBarcodeStreamOut);
        if (nRetVal != (int)ErrorCode.ERROR_SUCCESS)
            ErrorHandler.HandleBarcodeError(nRetVal);
        // The returned pointer is read as UTF-16 text and is not freed here.
        return Marshal.PtrToStringUni(pBarcodeStreamOut);
    }
  }
}
