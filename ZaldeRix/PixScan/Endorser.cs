/*
 * Models the scanner's endorsers on top of driver tags. Endorsers reads the endorser spec version
 * and builds one Endorser for version 1, or one per MINOR_ENDORSER_ID choice value for versions 2
 * and 2_3. Each Endorser wraps its string, print type, font and other settings as driver
 * properties. For versions other than 1, every access selects the endorser's id in
 * MINOR_ENDORSER_ID first and resets it to 0 afterwards. Token codes and counters are derived from
 * the driver and the endorser string, cached, and rebuilt when the string changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics;
using Diag = System.Diagnostics;
using System.Collections.ObjectModel;
using ZaldeRix.PixCore;
using pixcore = ZaldeRix.PixCore;
using ZaldeRix.PixScan;

namespace ZaldeRix.PixScan {
    public class Endorser {
        /// <summary>
        /// Version 1 default: a single endorser at index 0, with no id selection around property
        /// access.
        /// </summary>
        internal Endorser(DriverWrapper driver) : this(driver, EndorserSpecification.Version1, 0) { }
        internal Endorser(DriverWrapper driver, EndorserSpecification version, int endorserIndex) {
            m_Driver = driver;
            this.m_EndorserVersion = version;
            m_EndorserIndex = endorserIndex;

            // For versions other than 1 these become the pre- and post-access actions of every
            // property below. Because all endorsers share the same tag ids, each access first
            // selects this endorser in MINOR_ENDORSER_ID and then puts it back to 0.
            Func<object> preAccessAction     = null;
            Action<object> postAccessAction  = null;
            if (m_EndorserVersion != EndorserSpecification.Version1) {
                preAccessAction  = () => { m_Driver.SetTag(new TagInt(TagId.MINOR_ENDORSER_ID, m_EndorserIndex)); return null; };
                postAccessAction = (e) => { m_Driver.SetTag(new TagInt(TagId.MINOR_ENDORSER_ID, 0)); };
            };

            m_EndorserString                 = new DriverProperty<string>(driver, (int)TagId.MAJOR_ENDORSER_STRING, preAccessAction, postAccessAction);
            m_EndorserPrintType              = new EnumerableDriverProperty<PixEndorserPrintTypes>(driver, (int)TagId.MAJOR_ENDORSER_PRINT_TYPE, preAccessAction, postAccessAction);
            m_ImprintTime                    = new EnumerableDriverProperty<EndorserMode>(driver, (int)TagId.MAJOR_ENDORSER_MODE, preAccessAction, postAccessAction);
            m_EndorserSide                   = new EnumerableDriverProperty<EndorserSides>(driver, (int)TagId.MAJOR_ENDORSER_SIDE, preAccessAction, postAccessAction);
            m_EndorserStringExample          = new DriverProperty<string>(driver, (int)TagId.MAJOR_ENDORSER_STRING_EXAMPLE, preAccessAction, postAccessAction);
            m_EndorserYOffset                = new EnumerableDriverProperty<int>(driver, (int)TagId.MAJOR_ENDORSER_Y_OFFSET, preAccessAction, postAccessAction);
            m_EndorserOrientation            = new EnumerableDriverProperty<EndorserOrientation>(driver, (int)TagId.MAJOR_ENDORSER_ORIENTATION, preAccessAction, postAccessAction);
            m_EndorserFont                   = new EnumerableDriverProperty<string>(driver, (int)TagId.MAJOR_ENDORSER_FONT, preAccessAction, postAccessAction);
            m_EndorserTimeSeparator          = new DriverProperty<string>(driver, (int)TagId.MINOR_ENDORSER_TIME_SEPARATOR, preAccessAction, postAccessAction);
            m_EndorserDateSeparator          = new DriverProperty<string>(driver, (int)TagId.MINOR_ENDORSER_DATE_SEPARATOR, preAccessAction, postAccessAction);

            // While tokens, counters and the string are read, the print type is switched to
            // ePrintOnDouble if the driver offers it. The finally block restores the earlier value
            // even when reading throws. If ePrintOnDouble is not offered, the print type is never
            // written and the default of 0 is unused.
            PixEndorserPrintTypes previousEndorserPrint = 0;
            if (m_EndorserPrintType.Support && m_EndorserPrintType.SupportedValues.Values.Contains((int)PixEndorserPrintTypes.ePrintOnDouble)) {
                previousEndorserPrint = m_EndorserPrintType.Value;
                m_EndorserPrintType.Value = PixEndorserPrintTypes.ePrintOnDouble;
            }
            // The same sequence UpdateIfNeeded repeats; InitEndorserString runs last and records
            // the string for later change checks.
            try {
                InitEndorserTokens();
                InitEndorserCounters();
                InitEndorserString();
            }
            finally {
                if (m_EndorserPrintType.Support && m_EndorserPrintType.SupportedValues.Values.Contains((int)PixEndorserPrintTypes.ePrintOnDouble)) {
                    m_EndorserPrintType.Value = previousEndorserPrint;
                }
            }
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DriverWrapper m_Driver;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly int m_EndorserIndex;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly EndorserSpecification          m_EndorserVersion       = EndorserSpecification.Version1;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DriverProperty<string>         m_EndorserString;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly EnumerableDriverProperty<PixEndorserPrintTypes> m_EndorserPrintType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly EnumerableDriverProperty<EndorserMode>          m_ImprintTime;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly EnumerableDriverProperty<EndorserSides>         m_EndorserSide;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly EnumerableDriverProperty<int>                   m_EndorserYOffset;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly EnumerableDriverProperty<EndorserOrientation>   m_EndorserOrientation;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly EnumerableDriverProperty<string>                m_EndorserFont;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DriverProperty<string>         m_EndorserTimeSeparator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DriverProperty<string>         m_EndorserDateSeparator;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly DriverProperty<string>         m_EndorserStringExample;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly List<EndorserToken> m_EndorserTokens           = new List<EndorserToken>();
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly List<EndorserCounter> m_EndorserCounters       = new List<EndorserCounter>();

        /// <summary>
        /// Endorser string seen at the last rebuild. It is null until InitEndorserString runs, and
        /// stays null if the driver has no string tag.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_PreviousEndorserString;

        /// <summary>
        /// Lazy refresh behind AvailableTokenCodes and Counters: when the driver's endorser string
        /// differs by value from the cached copy, both lists are rebuilt.
        /// </summary>
        private void UpdateIfNeeded() {
            if (!m_Driver.TagExists(TagId.MAJOR_ENDORSER_STRING)) { return; }
            
            if (!m_EndorserString.Value.Equals(m_PreviousEndorserString)) {
                InitEndorserTokens();
                InitEndorserCounters();
                InitEndorserString();
            }
        }

        private void InitEndorserString() {
            if (!m_Driver.TagExists(TagId.MAJOR_ENDORSER_STRING)) { return; }

            m_PreviousEndorserString = m_EndorserString.Value;
        }


        /// <summary>
        /// Counters come from %...% segments of the endorser string. A segment qualifies when it is
        /// longer than one character, starts with 'C', and the rest parses as an integer.
        /// </summary>
        private void InitEndorserCounters() {
            if (!m_Driver.TagExists(TagId.MAJOR_ENDORSER_COUNTER_INFO_LIST)) { return; }

            if (m_EndorserVersion != EndorserSpecification.Version1) {
                m_Driver.SetTag(new TagInt(TagId.MINOR_ENDORSER_ID, m_EndorserIndex));
            }

            string endorserString = string.Empty;
            if (m_Driver.TagExists(TagId.MAJOR_ENDORSER_STRING)) {
                endorserString = m_EndorserString.Value;
            }

            List<string> stringCounters = new List<string>();
            // Finds '%' pairs from left to right; after each pair the search resumes past the
            // closing '%', and an unpaired final '%' ends the scan. For example, "No.%C1%-%C2%"
            // yields "C1" and "C2", while "%C1%-%C" yields only "C1".
            Int32 startIndex = 0, endIndex = 0, endStrLength = endorserString.Length;
            while (startIndex < endStrLength &&
                   (startIndex = endorserString.IndexOf('%', startIndex)) != -1) {
                if (startIndex + 1 >= endStrLength ||
                    (endIndex = endorserString.IndexOf('%', startIndex + 1)) == -1) {
                    break;
                }
                stringCounters.Add(endorserString.Substring(startIndex + 1, endIndex - startIndex - 1));
                startIndex = endIndex + 1;
            }

            m_EndorserCounters.Clear();
            Int32 counterId;
            int counterCount = 0;
            // The parsed number only decides whether a segment qualifies. Counters get consecutive
            // indices in the order they are found, so "%C5%%C2%" gives indices 0 and 1.
            foreach (string cs in stringCounters) {
                if (cs.Length > 1) {
                    if (cs[0].Equals('C') && Int32.TryParse(cs.Substring(1), out counterId)) {
                        m_EndorserCounters.Add(new EndorserCounter(m_Driver, m_EndorserVersion, m_EndorserIndex, counterCount++));
                    }
                }
            }
            // With no qualifying segment, including an empty string, one counter at index 0 is
            // still created, so a rebuild always leaves at least one counter.
            if (counterCount == 0) {
                m_EndorserCounters.Add(new EndorserCounter(m_Driver, m_EndorserVersion, m_EndorserIndex, 0));
            }

            if (m_EndorserVersion != EndorserSpecification.Version1) {
                m_Driver.SetTag(new TagInt(TagId.MINOR_ENDORSER_ID, 0));
            }
        }

        /// <summary>
        /// Rebuilds the token list from the driver's supported token codes, selecting this
        /// endorser's id around the work for versions other than 1.
        /// </summary>
        private void InitEndorserTokens() {
            if (!m_Driver.TagExists(TagId.MINOR_ENDORSER_SUPPORTED_TOKENS)) { return; }

            if (m_EndorserVersion != EndorserSpecification.Version1) {
                m_Driver.SetTag(new TagInt(TagId.MINOR_ENDORSER_ID, m_EndorserIndex));
            }

            Func<EndorserTokenTypes, EndorserTokenTypes>  preAction   = null;
            Action<EndorserTokenTypes> postAction                     = null;

            // MINOR_ENDORSER_TOKEN_MASKS tag allow further API simplifications, masking out tokens will also allow to
            // skip driver tokens translation for tokens that will be ignored at this place. Prefer this API if possible.
            if (m_Driver.TagExists(TagId.MINOR_ENDORSER_TOKENS_MASK)) {
                // Writes the requested mask and returns the one it replaced. postAction writes
                // that saved mask back, so each pass leaves the driver's mask as it found it.
                preAction = (tokensMask) => {
                    var tokensMaskBefore = (EndorserTokenTypes)m_Driver.GetTag(TagId.MINOR_ENDORSER_TOKENS_MASK).Value;
                    m_Driver.SetTag(new Tag<EndorserTokenTypes>(TagId.MINOR_ENDORSER_TOKENS_MASK, tokensMask));
                    return tokensMaskBefore;
                };
                postAction = (restoreMask) => {
                    m_Driver.SetTag(new Tag<EndorserTokenTypes>(TagId.MINOR_ENDORSER_TOKENS_MASK, restoreMask));
                };
            }

            
            // Each pair holds the category label for the tokens collected and the mask written
            // while collecting them; the mask is eCommon plus the two other categories. Without
            // the mask tag, a single unmasked pass labels every token eNone.
            List<Tuple<EndorserTokenTypes, EndorserTokenTypes>> tokensMasks = new List<Tuple<EndorserTokenTypes, EndorserTokenTypes>>();
            if (m_Driver.TagExists(TagId.MINOR_ENDORSER_TOKENS_MASK)) {
                tokensMasks.Add(new Tuple<EndorserTokenTypes, EndorserTokenTypes>(EndorserTokenTypes.eDigit        , EndorserTokenTypes.eCommon | EndorserTokenTypes.eLetter | EndorserTokenTypes.eMonth));
                tokensMasks.Add(new Tuple<EndorserTokenTypes, EndorserTokenTypes>(EndorserTokenTypes.eLetter       , EndorserTokenTypes.eCommon | EndorserTokenTypes.eDigit  | EndorserTokenTypes.eMonth));
                tokensMasks.Add(new Tuple<EndorserTokenTypes, EndorserTokenTypes>(EndorserTokenTypes.eMonth        , EndorserTokenTypes.eCommon | EndorserTokenTypes.eDigit  | EndorserTokenTypes.eLetter));
            }
            else {
                tokensMasks.Add(new Tuple<EndorserTokenTypes, EndorserTokenTypes>(EndorserTokenTypes.eNone, EndorserTokenTypes.eNone));
            }

            m_EndorserTokens.Clear();
            foreach(var tokensPair in tokensMasks) {
                AddMaskedEndorserTokens(tokensPair.First, tokensPair.Second, preAction, postAction);
            }

            if (m_EndorserVersion != EndorserSpecification.Version1) {
                m_Driver.SetTag(new TagInt(TagId.MINOR_ENDORSER_ID, 0));
            }
        }

        /// <summary>
        /// Each supported token code is written to MINOR_ENDORSER_SUPPORTED_TOKENS before the
        /// keyboard and display tags are read, so those reads refer to that code. Single-character
        /// codes are kept only for eCommon, which none of the passes in InitEndorserTokens uses, so
        /// such codes are dropped here.
        /// </summary>
        private void AddMaskedEndorserTokens(EndorserTokenTypes typeToAdd, EndorserTokenTypes tokenMask, Func<EndorserTokenTypes, EndorserTokenTypes> preAction, Action<EndorserTokenTypes> postAction) {
            // In the calls from InitEndorserTokens, preAction and postAction are either both set
            // or both null; with neither, the saved mask is 0 and nothing is restored.
            EndorserTokenTypes tokenMaskBefore = preAction == null ? 0 : preAction(tokenMask);

            try {
                foreach (string tokenCodeString in m_Driver.GetChoice(TagId.MINOR_ENDORSER_SUPPORTED_TOKENS).Values) {
                    // skip common tokens from next tag MINOR_ENDORSER_TOKEN_KEYBOARD that also produce strings of len 1
                    // eg: eCommonLineFeed, eCommonCarretReturn...
                    if ((tokenCodeString.Length > 1) || (typeToAdd == EndorserTokenTypes.eCommon)) {
                        m_Driver.SetTag(new TagString(TagId.MINOR_ENDORSER_SUPPORTED_TOKENS, tokenCodeString));
                        string userString       = (string)m_Driver.GetTag(TagId.MINOR_ENDORSER_TOKEN_KEYBOARD).Value;
                        string displayString    = (string)m_Driver.GetTag(TagId.MINOR_ENDORSER_TOKEN_DISPLAY).Value;

                        m_EndorserTokens.Add(new EndorserToken(typeToAdd, tokenCodeString, userString, displayString));
                    }
                }
            }
            finally {
                if (postAction != null) {
                    postAction(tokenMaskBefore);
                }
            }
        }

        public DriverProperty<string> TimeSeparator {
            get { return m_EndorserTimeSeparator; }
        }

        public DriverProperty<string> DateSeparator {
            get { return m_EndorserDateSeparator; }
        }

        public EnumerableDriverProperty<string> Font {
            get { return m_EndorserFont; }
        }

        public EnumerableDriverProperty<EndorserOrientation> Orientation {
            get { return m_EndorserOrientation; }
        }

        public DriverProperty<int> YOffset {
            get { return m_EndorserYOffset; }
        }

        public ReadOnlyCollection<EndorserToken> AvailableTokenCodes {
            get { UpdateIfNeeded(); return m_EndorserTokens.AsReadOnly(); }
        }

        public ReadOnlyCollection<EndorserCounter> Counters {
            get { UpdateIfNeeded(); return m_EndorserCounters.AsReadOnly(); }
        }

        public Int32 Id {
            get { return m_EndorserIndex; }
        }

        /// <summary>
        /// When the driver supports a print type, that alone decides: anything but ePrintDisabled
        /// counts as enabled, whatever the string holds. Otherwise a supported, non-empty endorser
        /// string means enabled.
        /// </summary>
        public bool Enable {
            get { 
                bool isEndorserEnabled = m_EndorserString.Support && m_EndorserString.Value.Length > 0;
                if(m_EndorserPrintType.Support) {
                    isEndorserEnabled = m_EndorserPrintType.Value != PixEndorserPrintTypes.ePrintDisabled;
                }
                return isEndorserEnabled;
            }
        }

        public DriverProperty<string> String {
            get { return m_EndorserString;}
        }

        public DriverProperty<string> ExampleString {
            get { return m_EndorserStringExample; }
        }

        public EnumerableDriverProperty<PixEndorserPrintTypes> Type {
            get { return m_EndorserPrintType; }
        }
        public EnumerableDriverProperty<EndorserMode> ImprintTime {
            get { return m_ImprintTime; }
        }

        public EnumerableDriverProperty<EndorserSides> Side {
            get { return m_EndorserSide; }
        }

        [Obsolete("Use EndorserInformationList of the PageSide", true)]
        public string LastPageEndorser {
            get { return (string)m_Driver.GetTag(TagId.MAJOR_ENDORSER_LAST_PAGE_STRING).Value; }
        }
    }

    public class Endorsers : System.Collections.ReadOnlyCollectionBase {
        private readonly DriverWrapper m_Driver;
        private readonly EndorserSpecification m_Version = EndorserSpecification.Version1;

        /// <summary>
        /// The version tag is read with Version1 as the fallback. Versions other than 1, 2 and 2_3
        /// leave the collection empty, so Support is false for them.
        /// </summary>
        internal Endorsers(DriverWrapper driver) {
            m_Driver = driver;
            m_Version = m_Driver.SafeGetTagValue(TagId.MINOR_ENDORSER_VERSION, EndorserSpecification.Version1);

            InitializeEdorsers();
        }

        internal void InitializeEdorsers() {
            switch (m_Version) {
                case EndorserSpecification.Version1:
                    InitializeEdorsersV1();
                    break;
                case EndorserSpecification.Version2:
                case EndorserSpecification.Version2_3:
                    InitializeEdorsersV2(m_Version);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Version 1 has at most one endorser, created only when the print type tag or the string
        /// tag exists.
        /// </summary>
        internal void InitializeEdorsersV1() {
            if (m_Driver.TagExists(TagId.MAJOR_ENDORSER_PRINT_TYPE) || m_Driver.TagExists(TagId.MAJOR_ENDORSER_STRING)) {
                InnerList.Add(new Endorser(m_Driver));
            }
        }

        /// <summary>
        /// Each value offered by the MINOR_ENDORSER_ID choice becomes an endorser whose index is
        /// that value. Endorser.Id therefore follows the driver's ids, while this[] uses list
        /// positions.
        /// </summary>
        internal void InitializeEdorsersV2(EndorserSpecification version) {
            foreach (int indx in m_Driver.GetChoice(TagId.MINOR_ENDORSER_ID).Values) {
                InnerList.Add(new Endorser(m_Driver, version, indx));
            }
        }

        public override Int32 Count {
            get { return InnerList.Count; }
        }
        public Endorser this[int index] {
            get { return InnerList[index] as Endorser; }
        }

        public EndorserSpecification Version {
            get { return m_Version; }
        }

        public bool Support {
            get { return InnerList.Count > 0; }
        }

        /// <summary>
        /// True as soon as any endorser reports Enable; false for an empty collection.
        /// </summary>
        public bool Enable {
            get {
                foreach(Endorser endorser in this) {
                    if(endorser.Enable) { return true; }
                };
                return false;
            }
        }
    }
}
