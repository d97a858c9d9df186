/*
 * Loads a native worker library and binds its exports to managed code, so callers invoke native
 * functions through the static delegate fields declared here. Loading takes one of three routes:
 * an embedded resource mapped into memory, a file extracted to a given directory, or a DLL opened
 * directly through kernel32 LoadLibrary. After loading, RemapWorkerFunctions uses reflection to
 * fill every delegate field, matching each field name to an export name and to a nested delegate
 * type of the same name with a leading underscore. The loadingMethod value decides the file names,
 * the resource names and how exports are resolved, and it cannot change once something is loaded.
 * Load and unload calls are serialized by a monitor on the WorkerImports type and counted in
 * _Instance, so teardown only runs when the count returns to zero.
 */
using System;
using System.Runtime.InteropServices;
using System.IO;
using System.Threading;
using Drarivan.Loader.Net;

namespace Drarivan.BarcodeXpressSdk
{
    /// <summary>
    /// Holds only static state, so every caller in the process shares one loaded worker, one load
    /// count and one set of delegate fields.
    /// </summary>
    internal class WorkerImports
    {
        /// <summary>
        /// GUID string handed unchanged to both WorkerLoader initialization calls; nothing else in
        /// the loading code reads it.
        /// </summary>
        private const string barcodeGuid = "{BA7125B0-A017-46C5-8BA6-BAA2A459157B}";

        #region DLL imports (and terminations)

        /// <summary>
        /// Used only on the LoadWorkerFromExternalDLL path. Failure is signalled by an IntPtr.Zero
        /// return, which that method turns into an InternalErrorException.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "LoadLibrary")]
        private static extern IntPtr LoadLibrary(string strDllName);

        [DllImport("kernel32.dll", EntryPoint = "FreeLibrary")]
        private static extern IntPtr FreeLibrary(IntPtr hModule);

        /// <summary>
        /// Looks up an export by name in a module handle. RemapWorkerFunctions calls it once per
        /// delegate field while loadingMethod is LoadLibrary, and a zero return leaves that field
        /// as it was.
        /// </summary>
        [DllImport("kernel32.dll", EntryPoint = "GetProcAddress")]
        private static extern IntPtr GetProcAddress(IntPtr hModule,
            string strProcName);

        #endregion

        /// <summary>
        /// Passes a fixed key string to the native license setter for the given barcode handle and
        /// returns the setter's int result unchanged. WorkerSetOEMLicenseKey is null until a load
        /// has resolved it, so calling this earlier throws NullReferenceException.
        /// </summary>
        internal static int SwitchToUnlicensedEvaluationMode(IntPtr barcodeID)
        {
            return WorkerSetOEMLicenseKey.Invoke(barcodeID, "EVALUATION_LICENSE_KEY_PLACEHOLDER");
        }

        #region Members

        /// <summary>
        /// Returns NativeLoader.LoadLibrary until SetLoadingMethod stores something else.
        /// </summary>
        internal static NativeLoader GetLoadingMethod()
        {
            return loadingMethod;
        }

        /// <summary>
        /// Set the method that will be used to locate the native BarcodeXpress
        /// files. An InternalErrorException will be thrown if the loading method
        /// is changed after the native component has already been loaded. 
        /// </summary>
        /// <param name="loader">Enumeration denoting the loading method that
        /// should be used.
        /// </param>
        internal static void SetLoadingMethod(NativeLoader loader)
        {
            // Setting the same mode again after loading is allowed and changes nothing. Only a
            // different mode is refused, because GetWorkerDllName, GetWorkerDllResourceName and
            // RemapWorkerFunctions all read loadingMethod and must agree with how the loaded
            // worker was obtained.
            if (workerDllLoaded && loader != loadingMethod)
            {
                throw new InternalErrorException("LoadingMethod cannot be changed after native component has already been loaded.");
            }

            loadingMethod = loader;
        }

        /// <summary>
        /// Callback shape passed to the native initializer as pfnDR. It receives the workspace
        /// handle and returns a bool. Marshaling gives the native side only a function pointer, so
        /// the delegate instance must stay reachable for as long as native code may call it.
        /// </summary>
        internal delegate bool DesignRunProc(IntPtr workspaceID);

        #region Delegates (exports)


        /// <summary>
        /// Each delegate below is StdCall to match the exports and returns an int that this file
        /// passes through without interpreting. This one analyzes an image given as a DIB handle
        /// and reports the number of results found through pCount.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerAnalyzeBarcode(IntPtr barcodeID, IntPtr hDIB, out int pCount);

        /// <summary>
        /// Analyzes a raw pixel buffer described by height, width and stride. The palette array is
        /// copied in only ([In]) and arrives as a pointer to its first element, which is why
        /// colorsUsed travels with it to tell the native side how many entries to read.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerAnalyzeBarcodeBitmap(IntPtr barcodeID, int height, int width, int stride,
            int color, IntPtr pPixels, out int pCount, int bitsPerPixel, [In] int[] palette, int colorsUsed);

        /// <summary>
        /// Same buffer arguments as the general bitmap analyzer, but without bit depth, palette or
        /// palette count, so the export itself fixes the pixel layout.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerAnalyzeBarcodeBitmap1bpp(IntPtr barcodeID, int height, int width, int stride,
            int color, IntPtr pPixels, out int pCount);

        /// <summary>
        /// The string crosses as a null-terminated UTF-16 pointer (LPWStr) that is valid only for
        /// the duration of the call.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerBarcodeReadFromStream(IntPtr barcodeID,
            [MarshalAs(UnmanagedType.LPWStr)] String Stream);

        /// <summary>
        /// The result comes back as a raw pointer. This file neither converts it to a string nor
        /// releases it, so both jobs fall to the caller.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerBarcodeWriteToStream(IntPtr barcodeID, out IntPtr Stream);

        /// <summary>
        /// Takes no handle. Its bool return is read with default marshaling, which means a 4-byte
        /// Win32 BOOL.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate bool _WorkerCanDestroy();

        /// <summary>
        /// Hands back a DIB handle through hDIB. The HBitmap variant below has the same shape but
        /// returns a GDI bitmap handle instead.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerCreateBarcode(IntPtr barcodeID, out IntPtr hDIB);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerCreateBarcodeHBitmap(IntPtr barcodeID, out IntPtr hBitmap);

        /// <summary>
        /// Destroy functions exist for both handle kinds. A barcode handle comes from
        /// WorkerInitializeBarcode, and a workspace handle comes from WorkerInitialize.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerDestroyBarcode(IntPtr barcodeID);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerDestroyWorkspace(IntPtr workspaceID);

        /// <summary>
        /// The Get delegates share one shape: a barcode handle goes in, the value comes back
        /// through an out int, and the int return is left for the native status.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetAdditionalReadingPass(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetAdjustBarWidth(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetAppendCheckSum(IntPtr barcodeID, out int pVal);

        /// <summary>
        /// Returns a rectangle as four separate out ints. _WorkerSetArea takes the same four values
        /// by value in the same order.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetArea(IntPtr barcodeID, out int pX, out int pY, out int pWidth, out int pHeight);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetAustralianPostCustomDecodeMode(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetAutoSize(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetBarWidth(IntPtr barcodeID, out int pVal);

        /// <summary>
        /// Barcode types cross as C# long, which is always 64 bits, so the native parameter must be
        /// 64 bits wide in both 32-bit and 64-bit processes.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetBarcodeType(IntPtr barcodeID, out long pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetBarcodeTypes(IntPtr barcodeID, out long pVal);

        /// <summary>
        /// Comes back as a raw IntPtr rather than a marshaled string, like the debug log file,
        /// result name and result value getters. Converting the value and deciding who releases it
        /// is left to the caller.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetBarcodeValue(IntPtr barcodeID, out IntPtr pVal);


        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetCheckSum(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetCode39StartStopPatternsAreMandatory(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetDebug(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetDebugLogFile(IntPtr barcodeID, out IntPtr pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetErrorLevel(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetEvalMode(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetGrayscaleProcessing(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetHeight(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetHorizontalTextGap(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetHorizontalWhiteSpace(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetIncludeControlCharacters(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetInkColor(IntPtr barcodeID, out int pVal);

        /// <summary>
        /// The creation getters read 2D row and column counts, data length and error correction
        /// level. Rows and RowsCreated are separate exports with identical signatures, so the
        /// correct field must be chosen by name.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetMakeBarcode2DColumnsCreated(IntPtr barcodeID, out int pColumns);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetMakeBarcode2DRows(IntPtr barcodeID, out int Rows);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetMakeBarcode2DRowsCreated(IntPtr barcodeID, out int pRows);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetMakeBarcodeDataValueLength(IntPtr barcodeID, out int pDataValueLength);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetMakeBarcodeErrorCorrectionLevel(IntPtr barcodeID, out int pErrorCorrectionLevel);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetMakeBarcodeErrorCorrectionLevelUsed(IntPtr barcodeID, out int pErrorCorrectionLevel);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetMaximumBarcodes(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetMinimumBarHeight(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetMinimumBarWidth(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetMinimumBarcodeSize(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetOrientation(IntPtr barcodeID, out int pVal);

        /// <summary>
        /// Font values cross as opaque IntPtr values in both directions, matching
        /// _WorkerSetOutsideTextFont and _WorkerSetTextFont.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetOutsideTextFont(IntPtr barcodeID, out IntPtr pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetOutsideVerticalTextOffset(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetRequiredHeight(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetRequiredWidth(IntPtr barcodeID, out int pVal);

        /// <summary>
        /// Result accessors take a resultIndex right after the barcode handle, which picks one of
        /// the results produced by the last analysis.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetResult2DColumns(IntPtr barcodeID, int resultIndex, out int pColumns);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetResult2DColumnsDetected(IntPtr barcodeID, int resultIndex, out int pCount);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetResult2DErrorCorrectionLevel(IntPtr barcodeID, int resultIndex, out int pECL);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetResult2DRows(IntPtr barcodeID, int resultIndex, out int pRows);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetResult2DRowsDetected(IntPtr barcodeID, int resultIndex, out int pCount);

        /// <summary>
        /// Same four-value rectangle layout as _WorkerGetArea, selected per result.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetResultArea(IntPtr barcodeID, int resultIndex, out int pX, out int pY,
            out int pWidth, out int pHeight);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetResultConfidence(IntPtr barcodeID, int resultIndex, out int pConfidence);

        /// <summary>
        /// Returns one element per call, chosen by resultIndex and charIndex, so reading a whole
        /// result value this way takes one native call per position. The AsByte variant below
        /// returns the same selection as a byte.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetResultData(IntPtr barcodeID, int resultIndex, int charIndex, out Char pValue);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetResultDataAsByte(IntPtr barcodeID, int resultIndex, int charIndex, out byte pValue);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetResultLength(IntPtr barcodeID, int resultIndex, out int pLength);

        /// <summary>
        /// Each call returns two values for one transitionIndex.
        /// _WorkerGetResultModeTransitionLength supplies the count to iterate over.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetResultModeTransition(IntPtr barcodeID, int resultIndex, int transitionIndex,
            out int modeTransitionIndex, out int modeTransitionType);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetResultModeTransitionLength(IntPtr barcodeID, int resultIndex, out int pLength);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetResultName(IntPtr barcodeID, int resultIndex, out IntPtr pName);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetResultNumberCheckSumChars(IntPtr barcodeID, int resultIndex, out int pValue);

        /// <summary>
        /// The four point accessors differ only in export name. Each returns one x/y pair for the
        /// chosen result.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetResultPoint1(IntPtr barcodeID, int resultIndex, out int pX, out int pY);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetResultPoint2(IntPtr barcodeID, int resultIndex, out int pX, out int pY);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetResultPoint3(IntPtr barcodeID, int resultIndex, out int pX, out int pY);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetResultPoint4(IntPtr barcodeID, int resultIndex, out int pX, out int pY);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetResultSkew(IntPtr barcodeID, int resultIndex, out int pSkew);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetResultType(IntPtr barcodeID, int resultIndex, out long pType);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetResultValidCheckSum(IntPtr barcodeID, int resultIndex, out int pValue);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetResultValue(IntPtr barcodeID, int resultIndex, out IntPtr pValue);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetReturnPossibleBarcodes(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetRoyalMailVariableLengthDecoding(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetShowText(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetTextFont(IntPtr barcodeID, out IntPtr pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetTextNotchPercent(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetTraceDistance(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetVerticalTextGap(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetVerticalWhiteSpace(IntPtr barcodeID, out int pVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerGetWidth(IntPtr barcodeID, out int pVal);

        /// <summary>
        /// Creates the workspace whose handle WorkerInitializeBarcode takes. componentName crosses
        /// as UTF-16, pfnDR crosses as a native function pointer built from a DesignRunProc, and
        /// pUser is an opaque pointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerInitialize(out IntPtr workspaceID, [MarshalAs(UnmanagedType.LPWStr)] string componentName,
            int controlType, DesignRunProc pfnDR, IntPtr pUser);

        /// <summary>
        /// Turns a workspace handle into the barcode handle that the Get, Set, Analyze, Create and
        /// Result exports take as their first argument.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerInitializeBarcode(IntPtr workspaceID, out IntPtr barcodeID);

        /// <summary>
        /// The Set delegates mirror the getters and pass the new value by value instead of through
        /// an out parameter.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetAdditionalReadingPass(IntPtr barcodeID, int newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetAdjustBarWidth(IntPtr barcodeID, int newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetAppendCheckSum(IntPtr barcodeID, int newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetArea(IntPtr barcodeID, int newX, int newY, int newWidth, int newHeight);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetAustralianPostCustomDecodeMode(IntPtr barcodeID, int newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetAutoSize(IntPtr barcodeID, int newVal);

        /// <summary>
        /// Uses a 64-bit long, like the matching getter, so values round-trip at full width.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetBarcodeType(IntPtr barcodeID, long newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetBarcodeTypes(IntPtr barcodeID, long newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetBarcodeValue(IntPtr barcodeID, [MarshalAs(UnmanagedType.LPWStr)] string newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetCheckSum(IntPtr barcodeID, int newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetCode39StartStopPatternsAreMandatory(IntPtr barcodeID, int newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetDebug(IntPtr barcodeID, int newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetDebugLogFile(IntPtr barcodeID, [MarshalAs(UnmanagedType.LPWStr)] string newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetErrorLevel(IntPtr barcodeID, int newVal);

        /// <summary>
        /// EvaluationMode is marshaled as its underlying integer type, so its member values must
        /// match what the native side expects.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetEvalMode(IntPtr barcodeID, EvaluationMode mode);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetGrayscaleProcessing(IntPtr barcodeID, int newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetHeight(IntPtr barcodeID, int newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetHorizontalTextGap(IntPtr barcodeID, int newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetHorizontalWhiteSpace(IntPtr barcodeID, int newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetIncludeControlCharacters(IntPtr barcodeID, int newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetInkColor(IntPtr barcodeID, int newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetMakeBarcode2DColumns(IntPtr barcodeID, int aColumns);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetMakeBarcode2DRows(IntPtr barcodeID, int Rows);

        /// <summary>
        /// The byte array reaches the native side as a bare pointer to its first element, with no
        /// length, which is why an int travels alongside it. For example, a three-byte array is
        /// passed together with the value 3.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetMakeBarcodeDataValue(IntPtr barcodeID, byte[] pDataValue, int aDataValue);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetMakeBarcodeErrorCorrectionLevel(IntPtr barcodeID, int aErrorCorrectionLevel);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetMaximumBarcodes(IntPtr barcodeID, int newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetMinimumBarHeight(IntPtr barcodeID, int newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetMinimumBarWidth(IntPtr barcodeID, int newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetMinimumBarcodeSize(IntPtr barcodeID, int newVal);

        /// <summary>
        /// Takes the license string as UTF-16. SwitchToUnlicensedEvaluationMode is the only caller
        /// in this file.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetOEMLicenseKey(IntPtr barcodeID, [MarshalAs(UnmanagedType.LPWStr)] string unlockString);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetOrientation(IntPtr barcodeID, int newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetOutsideTextFont(IntPtr barcodeID, IntPtr newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetOutsideVerticalTextOffset(IntPtr barcodeID, int newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetReturnPossibleBarcodes(IntPtr barcodeID, int newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetRoyalMailVariableLengthDecoding(IntPtr barcodeID, int newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetShowText(IntPtr barcodeID, int newVal);

        /// <summary>
        /// Passes four unsigned 32-bit words by value. This file only declares the signature.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetSolutionKey(IntPtr barcodeID, uint dw1, uint dw2, uint dw3, uint dw4);

        /// <summary>
        /// The name crosses as UTF-16, like every other string argument in these delegates.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetSolutionName(IntPtr barcodeID,
        [MarshalAs(UnmanagedType.LPWStr)] String solutionName);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetTextFont(IntPtr barcodeID, IntPtr newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetTextNotchPercent(IntPtr barcodeID, int newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetTraceDistance(IntPtr barcodeID, int newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetVerticalTextGap(IntPtr barcodeID, int newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetVerticalWhiteSpace(IntPtr barcodeID, int newVal);

        [UnmanagedFunctionPointer(CallingConvention.StdCall)]
        internal delegate int _WorkerSetWidth(IntPtr barcodeID, int newVal);
        #endregion

        // The function pointers to the functions exported by the worker
        #region Pointers
       

        internal static _WorkerAnalyzeBarcode WorkerAnalyzeBarcode = null;
        /// <summary>
        /// Every field here starts null and is filled only by RemapWorkerFunctions. A field's name
        /// must equal both its export name and its nested delegate type name without the leading
        /// underscore. If only the field is renamed, no export is found and the field stays null.
        /// If only the type is renamed, the type lookup returns null and delegate creation throws.
        /// </summary>
        internal static _WorkerAnalyzeBarcodeBitmap WorkerAnalyzeBarcodeBitmap = null;
        internal static _WorkerAnalyzeBarcodeBitmap1bpp WorkerAnalyzeBarcodeBitmap1bpp = null;
        internal static _WorkerBarcodeReadFromStream WorkerBarcodeReadFromStream = null;
        internal static _WorkerBarcodeWriteToStream WorkerBarcodeWriteToStream = null;
        internal static _WorkerCanDestroy WorkerCanDestroy = null;
        internal static _WorkerCreateBarcode WorkerCreateBarcode = null;
        internal static _WorkerCreateBarcodeHBitmap WorkerCreateBarcodeHBitmap = null;
        internal static _WorkerDestroyBarcode WorkerDestroyBarcode = null;
        internal static _WorkerDestroyWorkspace WorkerDestroyWorkspace = null;
        internal static _WorkerGetAdditionalReadingPass WorkerGetAdditionalReadingPass = null;
        internal static _WorkerGetAdjustBarWidth WorkerGetAdjustBarWidth = null;
        internal static _WorkerGetAppendCheckSum WorkerGetAppendCheckSum = null;
        internal static _WorkerGetArea WorkerGetArea = null;
        internal static _WorkerGetAustralianPostCustomDecodeMode WorkerGetAustralianPostCustomDecodeMode = null;
        internal static _WorkerGetAutoSize WorkerGetAutoSize = null;
        internal static _WorkerGetBarcodeType WorkerGetBarcodeType = null;
        internal static _WorkerGetBarcodeTypes WorkerGetBarcodeTypes = null;
        internal static _WorkerGetBarcodeValue WorkerGetBarcodeValue = null;
        internal static _WorkerGetBarWidth WorkerGetBarWidth = null;
        internal static _WorkerGetCheckSum WorkerGetCheckSum = null;
        internal static _WorkerGetDebug WorkerGetDebug = null;
        internal static _WorkerGetDebugLogFile WorkerGetDebugLogFile = null;
        internal static _WorkerGetErrorLevel WorkerGetErrorLevel = null;
        internal static _WorkerGetEvalMode WorkerGetEvalMode = null;
        internal static _WorkerGetGrayscaleProcessing WorkerGetGrayscaleProcessing = null;
        internal static _WorkerGetHeight WorkerGetHeight = null;
        internal static _WorkerGetHorizontalTextGap WorkerGetHorizontalTextGap = null;
        internal static _WorkerGetHorizontalWhiteSpace WorkerGetHorizontalWhiteSpace = null;
        internal static _WorkerGetIncludeControlCharacters WorkerGetIncludeControlCharacters = null;
        internal static _WorkerGetInkColor WorkerGetInkColor = null;
        internal static _WorkerGetMakeBarcode2DColumnsCreated WorkerGetMakeBarcode2DColumnsCreated = null;
        internal static _WorkerGetMakeBarcode2DRows WorkerGetMakeBarcode2DRows = null;
        internal static _WorkerGetMakeBarcode2DRowsCreated WorkerGetMakeBarcode2DRowsCreated = null;
        internal static _WorkerGetMakeBarcodeDataValueLength WorkerGetMakeBarcodeDataValueLength = null;
        internal static _WorkerGetMakeBarcodeErrorCorrectionLevel WorkerGetMakeBarcodeErrorCorrectionLevel = null;
        internal static _WorkerGetMakeBarcodeErrorCorrectionLevelUsed WorkerGetMakeBarcodeErrorCorrectionLevelUsed = null;
        internal static _WorkerGetMaximumBarcodes WorkerGetMaximumBarcodes = null;
        internal static _WorkerGetMinimumBarcodeSize WorkerGetMinimumBarcodeSize = null;
        internal static _WorkerGetMinimumBarHeight WorkerGetMinimumBarHeight = null;
        internal static _WorkerGetMinimumBarWidth WorkerGetMinimumBarWidth = null;
        internal static _WorkerGetOrientation WorkerGetOrientation = null;
        internal static _WorkerGetOutsideTextFont WorkerGetOutsideTextFont = null;
        internal static _WorkerGetOutsideVerticalTextOffset WorkerGetOutsideVerticalTextOffset = null;
        internal static _WorkerGetRequiredHeight WorkerGetRequiredHeight = null;
        internal static _WorkerGetRequiredWidth WorkerGetRequiredWidth = null;
        internal static _WorkerGetResult2DColumns WorkerGetResult2DColumns = null;
        internal static _WorkerGetResult2DColumnsDetected WorkerGetResult2DColumnsDetected = null;
        internal static _WorkerGetResult2DErrorCorrectionLevel WorkerGetResult2DErrorCorrectionLevel = null;
        internal static _WorkerGetResult2DRows WorkerGetResult2DRows = null;
        internal static _WorkerGetResult2DRowsDetected WorkerGetResult2DRowsDetected = null;
        internal static _WorkerGetResultArea WorkerGetResultArea = null;
        internal static _WorkerGetResultConfidence WorkerGetResultConfidence = null;
        internal static _WorkerGetResultData WorkerGetResultData = null;
        internal static _WorkerGetResultDataAsByte WorkerGetResultDataAsByte = null;
        internal static _WorkerGetResultLength WorkerGetResultLength = null;
        internal static _WorkerGetResultModeTransition WorkerGetResultModeTransition = null;
        internal static _WorkerGetResultModeTransitionLength WorkerGetResultModeTransitionLength = null;
        internal static _WorkerGetResultName WorkerGetResultName = null;
        internal static _WorkerGetResultNumberCheckSumChars WorkerGetResultNumberCheckSumChars = null;
        internal static _WorkerGetResultPoint1 WorkerGetResultPoint1 = null;
        internal static _WorkerGetResultPoint2 WorkerGetResultPoint2 = null;
        internal static _WorkerGetResultPoint3 WorkerGetResultPoint3 = null;
        internal static _WorkerGetResultPoint4 WorkerGetResultPoint4 = null;
        internal static _WorkerGetResultSkew WorkerGetResultSkew = null;
        internal static _WorkerGetResultType WorkerGetResultType = null;
        internal static _WorkerGetResultValidCheckSum WorkerGetResultValidCheckSum = null;
        internal static _WorkerGetResultValue WorkerGetResultValue = null;
        internal static _WorkerGetReturnPossibleBarcodes WorkerGetReturnPossibleBarcodes = null;
        internal static _WorkerGetRoyalMailVariableLengthDecoding WorkerGetRoyalMailVariableLengthDecoding = null;
        internal static _WorkerGetCode39StartStopPatternsAreMandatory WorkerGetCode39StartStopPatternsAreMandatory = null;
        internal static _WorkerGetShowText WorkerGetShowText = null;
        internal static _WorkerGetTextFont WorkerGetTextFont = null;
        internal static _WorkerGetTextNotchPercent WorkerGetTextNotchPercent = null;
        internal static _WorkerGetTraceDistance WorkerGetTraceDistance = null;
        internal static _WorkerGetVerticalTextGap WorkerGetVerticalTextGap = null;
        internal static _WorkerGetVerticalWhiteSpace WorkerGetVerticalWhiteSpace = null;
        internal static _WorkerGetWidth WorkerGetWidth = null;
        /// <summary>
        /// Invoking any of these fields before a successful load throws NullReferenceException,
        /// because nothing else assigns them.
        /// </summary>
        internal static _WorkerInitialize WorkerInitialize = null;
        internal static _WorkerInitializeBarcode WorkerInitializeBarcode = null;
        internal static _WorkerSetAdditionalReadingPass WorkerSetAdditionalReadingPass = null;
        internal static _WorkerSetAdjustBarWidth WorkerSetAdjustBarWidth = null;
        internal static _WorkerSetAppendCheckSum WorkerSetAppendCheckSum = null;
        internal static _WorkerSetArea WorkerSetArea = null;
        internal static _WorkerSetAustralianPostCustomDecodeMode WorkerSetAustralianPostCustomDecodeMode = null;
        internal static _WorkerSetAutoSize WorkerSetAutoSize = null;
        internal static _WorkerSetBarcodeType WorkerSetBarcodeType = null;
        internal static _WorkerSetBarcodeTypes WorkerSetBarcodeTypes = null;
        internal static _WorkerSetBarcodeValue WorkerSetBarcodeValue = null;
        internal static _WorkerSetCheckSum WorkerSetCheckSum = null;
        internal static _WorkerSetDebug WorkerSetDebug = null;
        internal static _WorkerSetDebugLogFile WorkerSetDebugLogFile = null;
        internal static _WorkerSetErrorLevel WorkerSetErrorLevel = null;
        internal static _WorkerSetEvalMode WorkerSetEvalMode = null;
        internal static _WorkerSetGrayscaleProcessing WorkerSetGrayscaleProcessing = null;
        internal static _WorkerSetHeight WorkerSetHeight = null;
        internal static _WorkerSetHorizontalTextGap WorkerSetHorizontalTextGap = null;
        internal static _WorkerSetHorizontalWhiteSpace WorkerSetHorizontalWhiteSpace = null;
        internal static _WorkerSetIncludeControlCharacters WorkerSetIncludeControlCharacters = null;
        internal static _WorkerSetInkColor WorkerSetInkColor = null;
        internal static _WorkerSetMakeBarcode2DColumns WorkerSetMakeBarcode2DColumns = null;
        internal static _WorkerSetMakeBarcode2DRows WorkerSetMakeBarcode2DRows = null;
        internal static _WorkerSetMakeBarcodeDataValue WorkerSetMakeBarcodeDataValue = null;
        internal static _WorkerSetMakeBarcodeErrorCorrectionLevel WorkerSetMakeBarcodeErrorCorrectionLevel = null;
        internal static _WorkerSetMaximumBarcodes WorkerSetMaximumBarcodes = null;
        internal static _WorkerSetMinimumBarcodeSize WorkerSetMinimumBarcodeSize = null;
        internal static _WorkerSetMinimumBarHeight WorkerSetMinimumBarHeight = null;
        internal static _WorkerSetMinimumBarWidth WorkerSetMinimumBarWidth = null;
        /// <summary>
        /// Read by SwitchToUnlicensedEvaluationMode, so that method depends on this export being
        /// present in the loaded worker.
        /// </summary>
        internal static _WorkerSetOEMLicenseKey WorkerSetOEMLicenseKey = null;
        internal static _WorkerSetOrientation WorkerSetOrientation = null;
        internal static _WorkerSetOutsideTextFont WorkerSetOutsideTextFont = null;
        internal static _WorkerSetOutsideVerticalTextOffset WorkerSetOutsideVerticalTextOffset = null;
        internal static _WorkerSetReturnPossibleBarcodes WorkerSetReturnPossibleBarcodes = null;
        internal static _WorkerSetRoyalMailVariableLengthDecoding WorkerSetRoyalMailVariableLengthDecoding = null;
        internal static _WorkerSetCode39StartStopPatternsAreMandatory WorkerSetCode39StartStopPatternsAreMandatory = null;
        internal static _WorkerSetShowText WorkerSetShowText = null;
        internal static _WorkerSetSolutionKey WorkerSetSolutionKey = null;
        internal static _WorkerSetSolutionName WorkerSetSolutionName = null;
        internal static _WorkerSetTextFont WorkerSetTextFont = null;
        internal static _WorkerSetTextNotchPercent WorkerSetTextNotchPercent = null;
        internal static _WorkerSetTraceDistance WorkerSetTraceDistance = null;
        internal static _WorkerSetVerticalTextGap WorkerSetVerticalTextGap = null;
        internal static _WorkerSetVerticalWhiteSpace WorkerSetVerticalWhiteSpace = null;
        internal static _WorkerSetWidth WorkerSetWidth = null;
        #endregion
        #endregion

        #region Variables
        //The following param. is used by the worker dll loader to determine whether
        //worker must be unloaded and loaded or if it is safe to get the exported
        //function address from an already loaded native component.
        private static Drarivan.Loader.Net.WorkerLoader workerLoader;
        /// <summary>
        /// Module handle from the most recent LoadWorkerFromExternalDLL call. Only that method sets
        /// it and passes it to RemapWorkerFunctions.
        /// </summary>
        private static IntPtr hModule;
        /// <summary>
        /// Counts load calls not yet matched by UnloadWorkerDll. Each load increments it first and
        /// decrements it again if it fails, so a failed load leaves it unchanged. Example: two
        /// successful loads followed by one unload leave it at 1 with the worker still loaded.
        /// </summary>
        private static int _Instance = 0;

        /// <summary>
        /// Set only after remapping succeeds, so a load that throws partway leaves it false.
        /// UnloadWorkerDll clears it when the count reaches zero.
        /// </summary>
        private static bool workerDllLoaded = false;
        /// <summary>
        /// Defaults to LoadLibrary, so GetWorkerDllName returns the bitness-specific .dll names
        /// until SetLoadingMethod changes this.
        /// </summary>
        private static NativeLoader loadingMethod = NativeLoader.LoadLibrary;
        #endregion

        /// <summary>
        /// Picks the file name given to WorkerLoader. In LoadLibrary mode it follows process
        /// bitness; in every other mode it is the same .ssm name whatever the bitness.
        /// </summary>
        private static string GetWorkerDllName()
        {
            string dll;

            if (loadingMethod == NativeLoader.LoadLibrary)
            {
                // An 8-byte IntPtr means a 64-bit process, which needs the 64-bit build of the
                // worker.
                if (IntPtr.Size == 8) dll = "Drarivan.BarcodeXpress13.WorkerExports64.dll";
                else dll = "Drarivan.BarcodeXpress13.WorkerExports.dll";
            }
            else
            {
                dll = "Drarivan.BarcodeXpress13.WorkerExports.ssm";
            }

            return dll;
        }

        /// <summary>
        /// Unlike GetWorkerDllName, the resource name follows bitness in both modes. Each name is
        /// the file name prefixed with the assembly's namespace, as embedded resource names are
        /// built.
        /// </summary>
        private static string GetWorkerDllResourceName()
        {
            if (loadingMethod == NativeLoader.LoadLibrary)
            {
                if (IntPtr.Size == 8) return "Drarivan.BarcodeXpressSdk.Drarivan.BarcodeXpress13.WorkerExports64.dll";
                else return "Drarivan.BarcodeXpressSdk.Drarivan.BarcodeXpress13.WorkerExports.dll";
            }
            else
            {
                if (IntPtr.Size == 8) return "Drarivan.BarcodeXpressSdk.Drarivan.BarcodeXpress13.WorkerExports64.ssm";
                else return "Drarivan.BarcodeXpressSdk.Drarivan.BarcodeXpress13.WorkerExports.ssm";
            }
        }

        //Instantiate the worker in memory
        internal static void LoadWorkerFromResourceIntoMemory()
        {
            // Every load method and UnloadWorkerDll lock this same Type object. That stops two
            // threads from both seeing workerDllLoaded as false and creating two loaders.
            Type t = typeof(WorkerImports);

            Monitor.Enter(t);
            try
            {
                // Counted before any work so the catch below can undo it. A repeat call while
                // already loaded still counts and needs its own UnloadWorkerDll.
                Interlocked.Increment(ref _Instance);

                try
                {
                    // Only the first load builds a loader. Later calls reuse the one already
                    // stored in workerLoader.
                    if (!workerDllLoaded)
                    {
                        workerLoader = new WorkerLoader();
                        workerLoader.WorkerLoaderInitializeMemory(
                            GetWorkerDllName(), barcodeGuid, GetWorkerDllResourceName());
                    }
                    
                    // Runs on every call, whether or not the worker was already loaded, and
                    // re-resolves all delegate fields. The zero handle is consulted only when
                    // loadingMethod is LoadLibrary; in other modes RemapWorkerFunctions asks
                    // workerLoader instead.
                    RemapWorkerFunctions(IntPtr.Zero);
                    workerDllLoaded = true;
                }
                catch (Exception ex)
                {
                    // Undoes the increment, so a failed attempt is not counted as a live load.
                    Interlocked.Decrement(ref _Instance);
                    throw ex;
                }
            }
            finally
            {
                // Released in finally so that an exception from loading or remapping cannot leave
                // the lock held.
                Monitor.Exit(t);
            }
        }
        
        
        internal static void LoadWorkerFromExtractedSSM(string ssmDirectory)
        {
            // Checked before the lock is taken or the count is changed, so a null directory throws
            // with _Instance untouched.
            if (ssmDirectory == null)
            {
                throw new InternalErrorException("A location for extracting files must be provided in order to use the SSMLoader.");
            }
            
            Type t = typeof(WorkerImports);

            Monitor.Enter(t);
            try
            {
                // Same counting rule as the in-memory path: each call counts, and each failure
                // undoes its own increment.
                Interlocked.Increment(ref _Instance);

                try
                {
                    // Unlike LoadWorkerFromResourceIntoMemory, remapping happens only on the first
                    // load here. A repeat call raises the count and keeps the existing delegates.
                    if (!workerDllLoaded)
                    {
                        workerLoader = new WorkerLoader();
                        // Must be set before WorkerLoaderInitialize runs, since that call receives
                        // only the file and resource names, not the directory.
                        workerLoader.DefaultSSMPath = ssmDirectory;

                        workerLoader.WorkerLoaderInitialize(
                            GetWorkerDllName(), barcodeGuid, GetWorkerDllResourceName());

                        RemapWorkerFunctions(IntPtr.Zero);
                        workerDllLoaded = true;
                    }
                }
                catch (WorkerLoaderException ex)
                {
                    Interlocked.Decrement(ref _Instance);
                    // If the extraction target already exists on disk, the failure is reported as
                    // a general InternalErrorException. Otherwise the loader's own
                    // WorkerLoaderException propagates.
                    if (File.Exists(workerLoader.GetExtractionNameAndPath()))
                    {
                        // The worker dll has already been extracted, and thus is available in
                        //  some native directory, but could not be accessed for some other reason.
                        throw new InternalErrorException("Could not initialize BarcodeXpress, are all of the correct files on this PC?");
                    }
                    throw ex;
                }
                catch (Exception ex)
                {
                    // Any other failure, including one thrown by RemapWorkerFunctions, also undoes
                    // the count before being rethrown.
                    Interlocked.Decrement(ref _Instance);
                    throw ex;
                }
            }
            finally
            {
                Monitor.Exit(t);
            }
        }

        /// <summary>
        /// Opens the bitness-specific .dll directly through kernel32, without WorkerLoader and
        /// without the names from GetWorkerDllName. There is no workerDllLoaded check here, so each
        /// call loads and remaps again. Windows returns the same handle for a module that is
        /// already loaded and raises its reference count.
        /// </summary>
        internal static void LoadWorkerFromExternalDLL(string dllPath)
        {
            Type t = typeof(WorkerImports);

            Monitor.Enter(t);
            try
            {
                // Counted before the platform check, so a CheckSupportedPlatform failure is undone
                // by the catch below like any other error.
                Interlocked.Increment(ref _Instance);
                WorkerLoader.CheckSupportedPlatform();

                string workerDLL;
                // Chosen from IntPtr.Size as elsewhere: 8 bytes selects the 64-bit file name, any
                // other size selects the 32-bit one.
                if (IntPtr.Size == 8)
                {
                    workerDLL = "Drarivan.BarcodeXpress13.WorkerExports64.dll";
                }
                else
                {
                    workerDLL = "Drarivan.BarcodeXpress13.WorkerExports.dll";
                }

                // With no directory, the bare file name goes to LoadLibrary, which then searches
                // the standard Windows DLL locations. With a directory, the name is joined to it;
                // for example, a directory D in a 64-bit process gives D followed by the 64-bit
                // file name.
                if (dllPath != null)
                { // use a path to the directory provided by user
                    workerDLL = Path.Combine(dllPath, workerDLL);
                }

                // Load the native library
                hModule = LoadLibrary(workerDLL);
                
                // LoadLibrary reports failure only through a zero handle, so the error is raised
                // here. The message depends on whether a directory was supplied.
                if (hModule == IntPtr.Zero)
                {
                    throw new InternalErrorException(dllPath == null ? "Could not locate native BarcodeXpress dll." : "Could not locate native BarcodeXpress dll at the provided location.");
                }

                // GetProcAddress receives this handle only while loadingMethod is LoadLibrary.
                RemapWorkerFunctions(hModule);
                workerDllLoaded = true;
            }
            catch (Exception)
            {
                // Also catches the InternalErrorException thrown above, so every failure after the
                // increment is undone. The bare throw keeps the original stack trace.
                Interlocked.Decrement(ref _Instance);
                throw;
            }
            finally
            {
                Monitor.Exit(t);
            }
        }

        /// <summary>
        /// Fills the delegate fields for whichever route loaded the worker. manualHandle is read
        /// only in LoadLibrary mode.
        /// </summary>
        private static void RemapWorkerFunctions(IntPtr manualHandle)
        {
            Type t = typeof(WorkerImports);

            //Use reflection to get function pointer exports from the loaded
            //worker library.
            foreach (System.Reflection.FieldInfo fieldinfo in t.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic))
            { //Grab all of the non-public fields declared in WorkerImports
                // StartsWith is case-sensitive, so private fields such as workerLoader and
                // workerDllLoaded, which begin with a lowercase letter, are skipped. Only the
                // delegate fields begin with an uppercase Worker.
                if (fieldinfo.Name.StartsWith("Worker")) //Only look at the function pointer fields
                {
                    // The '+' is reflection's separator for nested types, so the field
                    // WorkerGetWidth leads to the nested type WorkerImports+_WorkerGetWidth.
                    // Type.GetType finds it without an assembly name because it lives in the
                    // calling assembly.
                    Type t2 = Type.GetType(t.FullName + "+_" + fieldinfo.Name); //Get the worker function type- we substitute the _ because all worker function pointers begin with a single underscore
                    
                    IntPtr funcaddr;

                    // The resolver is chosen by loadingMethod, not by which load method called
                    // this.
                    if (loadingMethod != NativeLoader.LoadLibrary)
                    {
                        funcaddr = workerLoader.WorkerLoaderGetProcAddress(
                            fieldinfo.Name);
                    }
                    else
                    {
                        funcaddr = GetProcAddress(manualHandle,
                            fieldinfo.Name);
                    }

                    // Don't throw an exception if the function isn't found. Assume that right now
                    // we are loading an older/incompatible version of the worker dll.
                    if (funcaddr != IntPtr.Zero)
                    {
                        // A field whose export is missing keeps its previous value: null on a
                        // first load, or the delegate from an earlier load.
                        fieldinfo.SetValue(null, Marshal.GetDelegateForFunctionPointer(funcaddr, t2)); //Assign the function pointer from the export to the field in our class using the type we retrieved earlier.
                    }
                }
            }
        }


        internal static void UnloadWorkerDll()
        {
            Type t = typeof(WorkerImports);

            Monitor.Enter(t);
            try
            {
                // Short-circuit evaluation means the count is decremented only while something is
                // loaded, so an unload with nothing loaded changes nothing. Example: after two
                // loads, the first unload takes _Instance from 2 to 1 and returns; the second
                // takes it to 0 and runs the teardown below.
                if (workerDllLoaded && 0 == Interlocked.Decrement(ref _Instance))
                {
                    // Only WorkerLoader-based loads are terminated here. In LoadLibrary mode, this
                    // block changes only the flag.
                    if (loadingMethod != NativeLoader.LoadLibrary)
                    {
                        workerLoader.WorkerLoaderTerminate();
                    }

                    // Clearing the flag makes the next load build a new WorkerLoader. The delegate
                    // fields are not reset and keep their values until a later remap replaces
                    // them.
                    workerDllLoaded = false;
                }
            }
            finally
            {
                // Released in finally, so an exception from WorkerLoaderTerminate cannot leave the
                // lock held.
                Monitor.Exit(t);
            }
        }
    }
}
