/*
 * Wraps a driver as a scanner and caches two results: whether either page side has more than one
 * stream window (multistream) and whether ACD can be switched on through the PAGETYPE tag. The
 * probe runs in the constructor when the driver is already initialized, and otherwise later
 * through InitializeDriver. Most public members call CheckAndInitDriver before they touch the
 * driver. PIXSIDE holds the window that tag reads and writes apply to. The nested SideStream type
 * sets PIXSIDE to its own window around each access and then puts the earlier value back, so
 * per-window settings reach the right window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixScan
{
    /// <summary>
    /// m_FrontStreams and m_BackStreams stay null when the driver offers no window for that side,
    /// so FrontStream, BackStream and GetSideStreams can return null.
    /// </summary>
    public class ScanDriver : DriverWrapper
    {
        #region Private fields

        /// <summary>
        /// Set once by InitScanDriver: true when either side lists more than one window.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean m_SupportMultistream;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean m_SupportACD;
        /// <summary>
        /// Built only when the PIXSIDE choice contains window 1; m_BackStreams needs window -1.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SideStreams m_FrontStreams;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SideStreams m_BackStreams;
        /// <summary>
        /// Holds the modelName constructor argument, not scannerName; ScannerName returns it.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String m_ScannerName;
        /// <summary>
        /// The Endorsers instance is created on the first read of Value, inside the SyncRoot lock
        /// in the Endorsers getter, and is reused after that.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Lazy<Endorsers> m_Endorsers;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Lazy<Detector> m_BarcodeDetector;

        #endregion

        #region Constructor

        /// <summary>
        /// Passes String.Empty as the model name and ThunkWrapper's default platform.
        /// </summary>
        internal ScanDriver(String scannerName, Boolean delayInitializing)
            : this(scannerName, String.Empty, delayInitializing, ThunkWrapper.DefaultDriverPlatform)
        { }

        internal ScanDriver(String scannerName, String modelName, Boolean delayInitializing)
            : this(scannerName, modelName, delayInitializing, ThunkWrapper.DefaultDriverPlatform)
        { }

        /// <summary>
        /// The base constructor runs before the probe. Both lazy factories capture this, so each
        /// lazily built object is bound to this driver.
        /// </summary>
        internal ScanDriver(String scannerName, String modelName, Boolean delayInitializing, DriverPlatform driverPlatform)
            : base(scannerName, delayInitializing, driverPlatform)
        {
            CreateScanDriver(scannerName, modelName);
            m_Endorsers = new Lazy<Endorsers>(() => new Endorsers(this));
            m_BarcodeDetector = new Lazy<Detector>(() => new Detector(this));
        }

        #endregion

        #region Internal methods

        private void CreateScanDriver(String scannerName, String modelName)
        {
            if (PixScanTracer.Trace.Enabled())
            {
                PixScanTracer.Trace.Info("Initialize scan driver {0} - {1}", scannerName, modelName);
            }

            // If the driver is not initialized yet, the probe is left for InitializeDriver.
            if (IsisDriver.DriverInitialized)
            {
                InitScanDriver();
            }

            m_ScannerName = modelName;
        }

        /// <summary>
        /// The deferred path for the probe that CreateScanDriver skips: it sets the base flag, then
        /// runs the same InitScanDriver.
        /// </summary>
        internal override void InitializeDriver()
        {
            m_DriverStructureInitialized = true;
            InitScanDriver();
        }

        private void InitScanDriver()
        {
            // Without a PIXSIDE tag neither stream list is built; both stay null and
            // m_SupportMultistream ends up false.
            if (TagExists(TagId.PIXSIDE))
            {
                // Window 1 or -1 only gates construction; SideStreams then keeps every positive id
                // for the front and every negative id for the back.
                if (IsChoiceValueAvailable(TagId.PIXSIDE, 1))
                {
                    m_FrontStreams = new SideStreams(this, PixPageSide.Front);
                    if (PixScanTracer.Trace.Enabled())
                    {
                        PixScanTracer.Trace.Info("{0}: Supports {1} streams for front side.", DriverName, m_FrontStreams.SupportedCount);
                    }
                }
                if (IsChoiceValueAvailable(TagId.PIXSIDE, -1))
                {
                    m_BackStreams = new SideStreams(this, PixPageSide.Back);
                    if (PixScanTracer.Trace.Enabled())
                    {
                        PixScanTracer.Trace.Info("{0}: Supports {1} streams for back side.", DriverName, m_BackStreams.SupportedCount);
                    }
                }
            }
            // Example: front windows 1 and 2 give a SupportedCount of 2, so multistream is true
            // even if the back has a single window.
            m_SupportMultistream = (m_FrontStreams != null && m_FrontStreams.SupportedCount > 1) || (m_BackStreams != null && m_BackStreams.SupportedCount > 1);

            if (PixScanTracer.Trace.Enabled())
            {
                PixScanTracer.Trace.Info("{0}: Multistream is {1}supported.", DriverName, (m_SupportMultistream ? "" : "NOT "));
            }

            // This can switch ACD on and off on the driver to test it; see IsACDSupported.
            m_SupportACD = IsACDSupported();
            if (PixScanTracer.Trace.Enabled())
            {
                PixScanTracer.Trace.Info("{0}: ACD is {1}supported.", DriverName, (m_SupportACD ? "" : "NOT "));
            }
        }

        /// <summary>
        /// Reads the configured window count for one side, passing 1 as the default to
        /// SafeGetTagValue. For the one driver name tested below, it returns 1 whenever any active
        /// stream on that side has ACD on.
        /// </summary>
        internal static Int32 ConfiguredStreamsCount(DriverWrapper checkDriver, PixPageSide side)
        {
            TagId streamTag = side == PixPageSide.Front ? TagId.CONFIGUREDFWND : TagId.CONFIGUREDBWND;

            Int32 result = checkDriver.SafeGetTagValue<Int32>(streamTag, 1);

            // Example: that driver with 2 windows configured on the front, and ACD enabled on
            // stream 0, yields 1 instead of 2.
            if (checkDriver.DriverName == "KVS7065" && result > 1)
            {
                //KV-S7065 does not provide ACD for multistream.
                ScanDriver scanner = (ScanDriver)checkDriver;
                Boolean acd = false;
                SideStreams sideStreams = scanner.GetSideStreams(side);
                // Only the first ActiveCount streams are checked, not every supported one.
                for (Int32 streamNo = 0; streamNo < sideStreams.ActiveCount; ++streamNo)
                {
                    acd |= sideStreams[streamNo].EnableACD;
                }
                if (acd)
                {
                    result = 1;
                }
            }

            return result;
        }

        /// <summary>
        /// First accepts any PAGETYPE choice other than None. Only when every listed choice is None
        /// does it probe the driver by switching ACD on and then off.
        /// </summary>
        private Boolean IsACDSupported()
        {
            Boolean result = false;
            if (TagExists(TagId.PAGETYPE))
            {
                //Check through the values that the driver supports.
                foreach (Object value in GetChoice(TagId.PAGETYPE).Values)
                {
                    // One value is enough: choices None and ACD give true without probing.
                    if ((Int32)value != (Int32)PixDetectPageType.None)
                    {
                        result = true;
                        break;
                    }
                }

                //If not found, check directly. We need sometimes to turn ACD on and then off again to get it to work.
                if (!result)
                {
                    // The probe rewrites window and page-type tags, so DETECTPAGETYPEWNDNO and the
                    // configured window counts are saved here and restored in finally. They are
                    // restored even when the driver throws.
                    IsisDriver.SaveTagValue(TagId.CONFIGUREDFWND);
                    IsisDriver.SaveTagValue(TagId.CONFIGUREDBWND);
                    IsisDriver.SaveTagValue(TagId.DETECTPAGETYPEWNDNO);
                    try
                    {
                        // The result comes from the enabling pass. TurnACD(false) then sets
                        // PAGETYPE back to None on every window before the finally block restores
                        // the saved tags.
                        result = TurnACD(true);
                        TurnACD(false);
                    }
                    catch (PixException)
                    {
                        // A PixException leaves result false if it comes from the enabling pass.
                        // If the enabling pass already returned true and only the disabling pass
                        // throws, the result stays true.
                        if (PixScanTracer.Trace.Enabled())
                        {
                            PixScanTracer.Trace.Warning("Scanner {0} does not support ACD.", IsisDriver.DriverInfo.Name);
                        }
                    }
                    finally
                    {
                        IsisDriver.RestoreTagValue(TagId.CONFIGUREDFWND);
                        IsisDriver.RestoreTagValue(TagId.CONFIGUREDBWND);
                        IsisDriver.RestoreTagValue(TagId.DETECTPAGETYPEWNDNO);
                    }
                }
            }

            return result;
        }
        
        /// <summary>
        /// The default threshold parts 10 and 10000 are written as the Rational 10/10000 when the
        /// ACDTHRESHOLD tag exists.
        /// </summary>
        private Boolean TurnACD(Boolean enable) { return TurnACD(enable, 10, 10000); }
        /// <summary>
        /// Sets PAGETYPE on every listed window, then on windows 1 and -1, and reads back whether
        /// each one kept ACD. It returns the PAGETYPE of the window that was selected on entry.
        /// </summary>
        private Boolean TurnACD(Boolean enable, Int32 color, Int32 bw)
        {
            //Save window id
            Int32 origWindowId = (Int32)GetTag(TagId.PIXSIDE).Value;

            //Connect color window when needed
            TurnWindowsDetectPageType(enable, 1);
            // TurnWindowsDetectPageType leaves PIXSIDE at 0. This call selects window 1 again, so
            // the read below comes from window 1.
            TurnWindowACD(enable, 1);
            Boolean colorDetect = (PixDetectPageType)GetTag(TagId.PAGETYPE).Value == PixDetectPageType.ACD;

            //Connect b/w window when needed
            TurnWindowACD(enable, -1);
            Boolean bwDetect = (PixDetectPageType)GetTag(TagId.PAGETYPE).Value == PixDetectPageType.ACD;

            //Enable additional window when needed
            if (enable)
            {
                // If window 1 or window -1 did not keep ACD, two windows per side are configured
                // and every window is set again.
                if (!colorDetect || !bwDetect)
                {
                    TurnWindowsDetectPageType(true, 2);
                }
            }
            // Puts back the window selected on entry, so the final PAGETYPE read reflects that
            // window.
            SetTag(new TagInt(TagId.PIXSIDE, origWindowId));

            if (TagExists(TagId.ACDTHRESHOLD))
            {
                //Set threshold
                SetTag(new Tag<Rational>(TagId.ACDTHRESHOLD, new Rational(color, bw)));
            }

            return (PixDetectPageType)GetTag(TagId.PAGETYPE).Value == PixDetectPageType.ACD;
        }

        /// <summary>
        /// Sets the configured window count for both sides to wndCount and sets PAGETYPE on each
        /// window in the PIXSIDE choice. It then selects window 0 and sets 3 samples per pixel and
        /// 8 bits per sample there.
        /// </summary>
        private void TurnWindowsDetectPageType(Boolean enable, Int32 wndCount)
        {
            SetTag(new TagInt(TagId.CONFIGUREDFWND, wndCount));
            SetTag(new TagInt(TagId.CONFIGUREDBWND, wndCount));
            foreach (Int32 wndNo in GetChoice(TagId.PIXSIDE).Values)
            {
                TurnWindowACD(enable, wndNo);
            }
            SetTag(new TagInt(TagId.PIXSIDE, 0));
            SamplesPerPixel = 3;
            BitsPerSample = 8;
        }

        /// <summary>
        /// Leaves PIXSIDE on wndNo; callers restore the selection themselves.
        /// </summary>
        private void TurnWindowACD(Boolean enable, Int32 wndNo)
        {
            SetTag(new TagInt(TagId.PIXSIDE, wndNo));
            SetTag(new Tag<PixDetectPageType>(TagId.PAGETYPE, enable ? PixDetectPageType.ACD : PixDetectPageType.None));
        }

        /// <summary>
        /// Returns true on the first choice value that equals checkValue, and false when the list
        /// is empty or nothing matches. Equals compares boxed values, so the value must have the
        /// same type as T, as the Int32 calls in InitScanDriver expect.
        /// </summary>
        private Boolean IsChoiceValueAvailable<T>(TagId tag, T checkValue)
        {
            Boolean result = false;

            foreach (T value in GetChoice(tag).Values)
            {
                if (value.Equals(checkValue))
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        #endregion

        #region Properties and methods

        //Scanner resolution.
        public ScanResolution Resolution 
        { 
            // Each read builds a new wrapper over the driver; nothing is cached in this class.
            get 
            { 
                CheckAndInitDriver();
                return new ScanResolution(this); 
            } 
        }

        public EnumerableDriverProperty<String> Dither
        {
            get
            {
                CheckAndInitDriver();
                return new EnumerableDriverProperty<String>(this, (int)TagId.DITHER1);
            }
        }
        public EnumerableDriverProperty<Int32> Contrast
        {
            get
            {
                CheckAndInitDriver();
                return new EnumerableDriverProperty<Int32>(this, (int)TagId.CONTRAST1);
            }
        }
        public EnumerableDriverProperty<Int32> Brightness
        {
            get
            {
                CheckAndInitDriver();
                return new EnumerableDriverProperty<Int32>(this, (int)TagId.BRIGHTNESS1);
            }
        }
        public EnumerableDriverProperty<String> Paper { get { CheckAndInitDriver(); return new EnumerableDriverProperty<String>(this, (int)TagId.PAPERSIZEDIR1); } }

        //Endorser functionality.
        [Obsolete("ScanDriver.Endorsers should be used instead.", true)]
        public Endorser Endorser
        {
            get
            {
                // Returns the first endorser when endorsers are supported, otherwise a standalone
                // Endorser over this driver.
                lock (SyncRoot)
                {
                    CheckAndInitDriver();
                    if (m_Endorsers.Value.Support)
                    {
                        return m_Endorsers.Value[0];
                    }
                    return new Endorser(this);
                }
            }
        }

        public Endorsers Endorsers
        {
            get
            {
                // The lock covers driver initialization and the first creation of the Lazy value
                // together.
                lock (SyncRoot)
                {
                    CheckAndInitDriver();
                    return m_Endorsers.Value;
                }
            }
        }

        //Delete blank page.
        public DeleteBlankPage BlankPageDeletion { get { CheckAndInitDriver(); return new DeleteBlankPage(this); } }

        //Document separators.
        public Boolean IsSupportMultistream() { CheckAndInitDriver(); return m_SupportMultistream; }
        /// <summary>
        /// Returns the value cached by InitScanDriver; the driver is not probed again.
        /// </summary>
        public Boolean IsSupportACD() { CheckAndInitDriver(); return m_SupportACD; }

        public Detector BarcodeDetection
        {
            get
            {
                // Guards the first creation of the detector with a lock on this instance.
                lock (this)
                {
                    CheckAndInitDriver();
                    return m_BarcodeDetector.Value;
                }
            }
        }

        /// <summary>
        /// A new HWJobSeparator is built on each read; ScanAhead below works the same way.
        /// </summary>
        public HWJobSeparator HWJobSeparator { get { CheckAndInitDriver(); return new HWJobSeparator(this); } }

        public ScanAhead ScanAhead { get { CheckAndInitDriver(); return new ScanAhead(this); } }

        public EnumerableDriverProperty<PixScanType> ScanSource { get { CheckAndInitDriver(); return new EnumerableDriverProperty<PixScanType>(this, (int)TagId.SCANSOURCE1); } }

        //Multistream functionality
        internal SideStreams GetSideStreams(PixPageSide side)
        {
            // Returns null when the driver has no window on that side.
            CheckAndInitDriver();
            return side == PixPageSide.Front ? FrontStream : BackStream;
        }

        public SideStreams FrontStream { get { CheckAndInitDriver(); return m_FrontStreams; } }
        public SideStreams BackStream { get { CheckAndInitDriver(); return m_BackStreams; } }

        //Scanned image properties.
        public System.Collections.Generic.List<ColorFormat> AvailableColorFormats
        {
            // Lists every combination of samples per pixel, bits per sample and photometric type
            // that the driver offers, setting the first two on the driver as it goes. Only
            // DETECTPAGETYPEWNDNO is saved and restored, so SamplesPerPixel and BitsPerSample keep
            // the last combination tried.
            get
            {
                CheckAndInitDriver();
                System.Collections.Generic.List<ColorFormat> result = new System.Collections.Generic.List<ColorFormat>();

                //Store window number
                IsisDriver.SaveTagValue(TagId.DETECTPAGETYPEWNDNO);
                try
                {
                    foreach (Int32 samplesPerPixel in GetChoice(TagId.SAMPLEPERPIXEL).Values)
                    {
                        SamplesPerPixel = samplesPerPixel;
                        // RECBPS is read after SamplesPerPixel is set, so the bit depths listed
                        // can depend on the samples value.
                        foreach (Int32 bitsPerSample in GetChoice(TagId.RECBPS).Values)
                        {
                            BitsPerSample = bitsPerSample;
                            // Without a PMTYPE tag each pair gets BlackIsZero. Example: samples
                            // choices 1 and 3 with bits choice 8 give two formats.
                            if (TagExists(TagId.PMTYPE))
                            {
                                foreach (Int32 photometric in GetChoice(TagId.PMTYPE).Values)
                                {
                                    result.Add(new ColorFormat(samplesPerPixel, bitsPerSample, (PixPhotometric)photometric));
                                }
                            }
                            else
                            {
                                result.Add(new ColorFormat(samplesPerPixel, bitsPerSample, PixPhotometric.BlackIsZero));
                            }
                        }
                    }
                }
                finally
                {
                    IsisDriver.RestoreTagValue(TagId.DETECTPAGETYPEWNDNO);
                }

                return result;
            }
        }

        /// <summary>
        /// The dialog runs inside the SyncRoot lock, so the other members that lock SyncRoot wait
        /// until it closes.
        /// </summary>
        public System.Windows.Forms.DialogResult ShowConfigurationDialog(ConfigurationDialogParameter parameter)
        {
            lock (SyncRoot)
            {
                CheckAndInitDriver();
                return IsisDriver.ShowConfigurationDialog(parameter);
            }
        }

        /// <summary>
        /// Returns the model name given to the constructor, which is empty for the two-argument
        /// constructor.
        /// </summary>
        public String ScannerName { get { return m_ScannerName; } }

        #endregion

        #region Nested types

        /// <summary>
        /// One driver window. Its members run with PIXSIDE switched to m_Window and then restore
        /// the previous window.
        /// </summary>
        public class SideStream
        {
            private readonly Int32 m_Window;
            private readonly ScanDriver m_Scanner;

            internal SideStream(ScanDriver scanner, Int32 windowNo)
            {
                m_Window = windowNo;
                m_Scanner = scanner;
            }

            internal ScanDriver Scanner { get { return m_Scanner; } }

            /// <summary>
            /// The using block restores the previous window even when the getter throws.
            /// </summary>
            private ValueType StreamPropertyGetter<ValueType>(StreamPropertyGetterDelegate<ValueType> getter)
            {
                using (new StreamSwitcher(this))
                {
                    return getter();
                }
            }

            private void StreamPropertySetter(StreamPropertySetterDelegate setter)
            {
                using (new StreamSwitcher(this))
                {
                    setter();
                }
            }

            public List<ColorFormat> AvailableColorFormats
            {
                get
                {
                    // Returns null instead of throwing when the driver raises a PixException for
                    // this window. The call also switches to window 0 inside the scanner's own
                    // logic.
                    return StreamPropertyGetter<List<ColorFormat>>(() =>
                    {
                        List<ColorFormat> result = null;
                        try
                        {
                            result = m_Scanner.AvailableColorFormats;
                        }
                        catch (PixException ex)
                        {
                            if (PixScanTracer.Trace.Enabled())
                            {
                                PixScanTracer.Trace.Warning("Scanner {0} does not provide list of color formats for window {1}. Error message: {2}", m_Scanner.IsisDriver.DriverInfo.Name, m_Window, ex.Message);
                            }
                        }
                        return result;
                    });
                }
            }

            public ColorFormat ColorFormat
            {
                get { return StreamPropertyGetter<ColorFormat>(() => m_Scanner.ColorFormat); }
                set { StreamPropertySetter(() => { m_Scanner.ColorFormat = value; }); }
            }

            public EnumerableDriverProperty<PixCompression> Compression
            {
                get
                {
                    m_Scanner.CheckAndInitDriver();
                    // The window is not switched now. The returned property calls the first lambda
                    // to switch and the second to restore, and both lambdas share the captured
                    // window, so the restore puts back what the last switch saved.
                    Int32 window = 0;
                    return new EnumerableDriverProperty<PixCompression>(m_Scanner, (int)TagId.COMPRESSION,
                        () => { window = StreamSwitcher.SwitchToStreamWindow(this); return null; },
                        state => StreamSwitcher.RestoreMainWindow(this, window));
                }
            }

            public ScanResolution Resolution
            {
                get
                {
                    m_Scanner.CheckAndInitDriver();
                    // Follows the same deferred switch pattern as Compression; Dither, Contrast
                    // and Brightness below do too.
                    Int32 window = 0;
                    return new ScanResolution(m_Scanner,
                        () => { window = StreamSwitcher.SwitchToStreamWindow(this); return null; },
                        state => StreamSwitcher.RestoreMainWindow(this, window));
                }
            }

            public EnumerableDriverProperty<String> Dither
            {
                get
                {
                    m_Scanner.CheckAndInitDriver();
                    Int32 window = 0;
                    return new EnumerableDriverProperty<String>(m_Scanner, (int)TagId.DITHER1,
                        () => { window = StreamSwitcher.SwitchToStreamWindow(this); return null; },
                        state => StreamSwitcher.RestoreMainWindow(this, window));
                }
            }

            public EnumerableDriverProperty<Int32> Contrast
            {
                get
                {
                    m_Scanner.CheckAndInitDriver();
                    Int32 window = 0;
                    return new EnumerableDriverProperty<Int32>(m_Scanner, (int)TagId.CONTRAST1,
                        () => { window = StreamSwitcher.SwitchToStreamWindow(this); return null; },
                        state => StreamSwitcher.RestoreMainWindow(this, window));
                }
            }

            public EnumerableDriverProperty<Int32> Brightness
            {
                get
                {
                    m_Scanner.CheckAndInitDriver();
                    Int32 window = 0;
                    return new EnumerableDriverProperty<Int32>(m_Scanner, (int)TagId.BRIGHTNESS1,
                        () => { window = StreamSwitcher.SwitchToStreamWindow(this); return null; },
                        state => StreamSwitcher.RestoreMainWindow(this, window));
                }
            }

            public IChoiceItem GetChoice(TagId tag)
            {
                return StreamPropertyGetter<IChoiceItem>(() => m_Scanner.GetChoice(tag));
            }

            public void SetTag(ITag tag)
            {
                StreamPropertySetter(() => { m_Scanner.SetTag(tag); });
            }

            public ITag GetTag(TagId tagId)
            {
                return StreamPropertyGetter<ITag>(() => m_Scanner.GetTag(tagId));
            }

            public Int32 Id { get { return m_Window; } }

            public Boolean EnableACD
            {
                get
                {
                    // True when PAGETYPE on this window is anything other than None. A missing tag
                    // yields None, and so false.
                    return StreamPropertyGetter<Boolean>(() => m_Scanner.SafeGetTagValue<PixDetectPageType>(TagId.PAGETYPE, PixDetectPageType.None) != PixDetectPageType.None);
                }
                set
                {
                    StreamPropertySetter(() =>
                    {
                        // With no PAGETYPE tag the setter does nothing.
                        if (m_Scanner.TagExists(TagId.PAGETYPE))
                        {
                            // For the driver name tested here, turning ACD on sets 2 active
                            // windows on this window's side and turning it off sets 1. A positive
                            // id picks the front side. The EnableACD read nests a second switch,
                            // which restores to this same window.
                            if (m_Scanner.DriverName == "KVS7065" && value != EnableACD)
                            {
                                m_Scanner.GetSideStreams(m_Window > 0 ? PixPageSide.Front : PixPageSide.Back).ActiveCount = value ? 2 : 1;
                            }
                            // Writes 1 for true and 0 for false.
                            m_Scanner.SetTag(new TagInt(TagId.PAGETYPE, value ? 1 : 0));
                            if (PixScanTracer.Trace.Enabled())
                            {
                                PixScanTracer.Trace.Info("{0}: {1} ACD for window {2}.", m_Scanner.IsisDriver.DriverInfo.Name, value ? "Enable" : "Disable", m_Window);
                            }
                        }
                    });
                }
            }

            /// <summary>
            /// A disposable scope: the constructor saves the current PIXSIDE and selects the
            /// stream's window, and Dispose(true) selects the saved window again.
            /// </summary>
            private class StreamSwitcher : DisposableObject
            {
                private SideStream m_Stream;
                private Int32 m_StoredWindow;

                public StreamSwitcher(SideStream stream)
                {
                    m_Stream = stream;
                    SwitchToStreamWindow();
                }

                protected override void Dispose(Boolean disposing)
                {
                    try
                    {
                        if (disposing)
                        {
                            RestoreMainWindow();
                        }
                        // After disposal m_Stream is null, so a later restore does nothing,
                        // because the static helpers ignore a null stream.
                        m_Stream = null;
                    }
                    finally
                    {
                        base.Dispose(disposing);
                    }
                }

                private void SwitchToStreamWindow()
                {
                    m_StoredWindow = SwitchToStreamWindow(m_Stream);
                }

                private void RestoreMainWindow()
                {
                    RestoreMainWindow(m_Stream, m_StoredWindow);
                }

                public static Int32 SwitchToStreamWindow(SideStream stream)
                {
                    // With a null stream nothing is switched and 0 is returned.
                    Int32 storedWindow = 0;
                    if (stream != null)
                    {
                        storedWindow = (Int32)stream.Scanner.GetTag(TagId.PIXSIDE).Value;
                        stream.Scanner.SetTag(new TagInt(TagId.PIXSIDE, stream.Id));
                    }
                    return storedWindow;
                }

                public static void RestoreMainWindow(SideStream stream, Int32 window)
                {
                    if (stream != null)
                    {
                        stream.Scanner.SetTag(new TagInt(TagId.PIXSIDE, window));
                    }
                }
            }

            private delegate ValueType StreamPropertyGetterDelegate<ValueType>();
            private delegate void StreamPropertySetterDelegate();
        }

        /// <summary>
        /// The windows of one side, sorted by absolute id so that index 0 is the window closest to
        /// zero. Example: back ids -3, -1, -2 sort to -1, -2, -3.
        /// </summary>
        public class SideStreams
        {
            private List<SideStream> m_Streams;
            private readonly PixPageSide m_Side;
            private readonly ScanDriver m_Scanner;

            internal SideStreams(ScanDriver scanner, PixPageSide side)
            {
                m_Side = side;
                m_Scanner = scanner;
                // The cast requires the PIXSIDE choice to be a ChoiceItem<Int32>.
                InitStreams((ChoiceItem<Int32>)scanner.GetChoice(TagId.PIXSIDE));
            }

            /// <summary>
            /// m_Streams stays null when no id has this side's sign. InitScanDriver builds a
            /// SideStreams only after finding window 1 or -1, so that path always fills the list.
            /// </summary>
            internal void InitStreams(ChoiceItem<Int32> windows)
            {
                foreach (Int32 windowNo in windows.Values)
                {
                    // Positive ids belong to the front and negative ids to the back; id 0 joins
                    // neither side.
                    if ((m_Side == PixPageSide.Front && windowNo > 0) || (m_Side == PixPageSide.Back && windowNo < 0))
                    {
                        if (m_Streams == null)
                        {
                            m_Streams = new List<SideStream>();
                        }
                        m_Streams.Add(new SideStream(m_Scanner, windowNo));
                    }
                }
                if (m_Streams != null)
                {
                    m_Streams.Sort(SortSideStreams);
                }
            }

            internal static Int32 SortSideStreams(SideStream left, SideStream right)
            {
                return Math.Abs(left.Id).CompareTo(Math.Abs(right.Id));
            }

            public Int32 SupportedCount { get { return m_Streams.Count; } }

            public Int32 ActiveCount
            {
                get
                {
                    // Read from the driver on every access; the value is not cached.
                    return (Int32)m_Scanner.GetTag(m_Side == PixPageSide.Front ? TagId.CONFIGUREDFWND : TagId.CONFIGUREDBWND).Value;
                }
                set
                {
                    // When the side has one window or fewer, the write is skipped and the driver's
                    // count stays as it was.
                    if (SupportedCount > 1)
                    {
                        m_Scanner.SetTag(new TagInt(m_Side == PixPageSide.Front ? TagId.CONFIGUREDFWND : TagId.CONFIGUREDBWND, value));
                    }
                }
            }

            /// <summary>
            /// The index is the sorted position, not the window id.
            /// </summary>
            public SideStream this[Int32 no] { get { return m_Streams[no]; } }
        }

        #endregion
    }
}
