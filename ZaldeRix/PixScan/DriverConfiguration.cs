/*
 * Serializes a driver's tag settings to and from one comma-separated "name=value" string, and
 * computes the driver's default settings string. The StateString getter seeds a StringBuilder with
 * three header entries. It then hands SaveScanState to the driver's save routine as the per-tag
 * callback. The setter gives the string to the driver's restore routine with LoadScanState as the
 * callback, which finds each tag with FindTagValue and unescapes its value. Backslashes and commas
 * in names and values are escaped so that an embedded comma is not read as a separator. When an
 * x86 driver runs in a 64-bit process, both directions use different driver calls instead.
 */
using System;
using System.Collections.Generic;
using System.Text;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixScan
{
    public class DriverConfiguration
    {
        private readonly BaseIsisDriver m_BaseDriver;

        // Constants - DO NOT CHANGE!
        private const string TagsSeparator = ",";
        private const string ValueSeparator = "=";

        /// <summary>
        /// The three header entries are written ahead of the driver's own tags in StateString.
        /// </summary>
        private const string StateVer = "_StateVer";
        private const string DriverName = "_DriverName";
        private const string DriverVer = "_DriverVersion";

        private const string Escape = "\\";
        private const string EscapedSlash = "\\\\";
        private const string EscapedSeparator = "\\,";

        private const int k_IntegratedDriverId = -8454144;
        private const int k_IntegratedDriverVersion = -8388608;
        private const TagId k_AllTags = 0;

        /// <summary>
        /// Cache for DefaultStateString. Empty means not yet computed, so an empty result is
        /// computed again on every read.
        /// </summary>
        private string m_DefaultStateString = "";

        internal DriverConfiguration(BaseIsisDriver baseDriver)
        {
            m_BaseDriver = baseDriver;
        }

        public IList<ITag> Tags
        {
            get { return (IList<ITag>)m_BaseDriver.SupportedTags; }
        }

        private static string EscapeSpecialChars(string str)
        {
            // The backslash is doubled first, then each comma becomes backslash-comma, so a\b,c
            // becomes a\\b\,c. In the other order, the backslash just added before each comma
            // would be doubled as well.
            return str.Replace(Escape, EscapedSlash).Replace(TagsSeparator, EscapedSeparator);
        }

        /// <summary>
        /// Save callback that appends one entry to the StringBuilder passed as saveParams, with a
        /// leading comma unless it is the first entry. Any other saveParams type is ignored, and
        /// section is not written.
        /// </summary>
        private static void SaveScanState(string section, string tag, string tagValue, object saveParams)
        {
            var saveString = saveParams as StringBuilder;
            if (null != saveString)
            {
                if (saveString.Length > 0)
                {
                    saveString.AppendFormat(TagsSeparator);
                }
                saveString.AppendFormat("{0}{1}{2}", EscapeSpecialChars(tag), ValueSeparator, EscapeSpecialChars(tagValue));
            }
        }

        /// <summary>
        /// Save a list of tags.
        /// </summary>
        /// <param name="saveParams">Fucntion parameters</param>
        /// <param name="saveFunc">Callback fucntion for consuming a tag and saving it</param>
        public void Save(Object saveParams, SaveTagParameters.Save saveFunc)
        {
            m_BaseDriver.TagSaveFileEx(saveParams, saveFunc);
        }

        /// <summary>
        /// Returns the index just past tagName, or -1 if it is absent. For example, with state
        /// "x=1,ab=2,b=3" and "b=", the match at 5 is rejected because state[4] is 'a'. The search
        /// resumes at 6, matches at 9 after the comma at 8, and returns 11, where "3" starts.
        /// </summary>
        private static int FindTagValue(string stateStr, string tagName)
        {
            int index = 0;
            int tagStartPos = 0;
            bool nameFound = false;
            while ((!nameFound) && (tagStartPos != -1))
            {
                tagStartPos = stateStr.IndexOf(tagName, index);
                // A match counts only at the start of the string or directly after a comma, so
                // that a search for b= skips the tail of ab=.
                if ((tagStartPos > 0) && (stateStr[tagStartPos - 1] != TagsSeparator[0]))
                {
                    index = tagStartPos + 1;
                }
                else
                {
                    if (tagStartPos != -1) nameFound = true;
                }
            }

            if (!nameFound) 
                tagStartPos = -1;
            else
                tagStartPos += tagName.Length;
            return tagStartPos;
        }

        /// <summary>
        /// Load callback that sets tagValue to the unescaped value of the tag's entry in the state
        /// string passed as loadParams, or to defaultValue when no entry matches. A loadParams that
        /// is not a string throws.
        /// </summary>
        private static void LoadScanState(string section, string tag, string defaultValue, ref string tagValue, object loadParams)
        {
            var state = loadParams as string;
            if (null == state)
            {
                throw new PixAlgorithmException(resources.InternalInvalidArguments);
            }

            var tagName = EscapeSpecialChars(tag);

            // The exact name= is tried first, then name(0)=, then name(1)=, and the first match
            // wins.
            var tagStartPos = FindTagValue(state, tagName + ValueSeparator);
            if (tagStartPos == -1)
            {
                tagStartPos = FindTagValue(state, tagName + "(0)=");
                if (tagStartPos == -1)
                {
                    tagStartPos = FindTagValue(state, tagName + "(1)=");
                }
            }

            bool badTag;
            int tagEndPos;
            if (tagStartPos != -1)
            {
                // Starts one before the value so the first pass searches from tagStartPos; each
                // later pass resumes one past the previous comma.
                tagEndPos = tagStartPos - 1;
                do
                {
                    tagEndPos++;
                    tagEndPos = state.IndexOf(TagsSeparator, tagEndPos);

                    badTag = false;
                    if (tagEndPos == -1)
                    {
                        tagEndPos = state.Length;
                    }
                    else
                    {
                        // A comma preceded by an odd run of backslashes is escaped and belongs to
                        // the value, while an even run means the backslashes are themselves
                        // escaped. For example, a\,b keeps searching past the first comma, but
                        // x\\, stops there.
                        if (state[tagEndPos - 1] == Escape[0])
                        {
                            int backSlash = 1;
                            int idx = tagEndPos - 2;
                            while (idx > tagStartPos && state[idx] == Escape[0])
                            {
                                idx--;
                                backSlash++;
                            }

                            badTag = (backSlash % 2) != 0;
                        }
                    }
                } while ((tagEndPos != state.Length) && badTag);

                // With no unescaped comma left, the value runs to the end of the string.
                tagValue = state.Substring(tagStartPos, tagEndPos - tagStartPos);
                tagValue = tagValue.Replace(EscapedSeparator, TagsSeparator);
                tagValue = tagValue.Replace(EscapedSlash, Escape);
            }
            else
            {
                tagValue = defaultValue;
            }
        }

        /// <summary>
        /// Load a list of tags.
        /// </summary>
        /// <param name="loadParams">Fucntion parameters</param>
        /// <param name="loadFunc">Callback fucntion for consuming a tag which was loaded</param>
        public void Load(object loadParams, LoadTagParameters.Load loadFunc)
        {
            // A PixException from the driver's restore is swallowed, so a bad state string leaves
            // whatever tags were already applied; other exception types still propagate.
            try
            {
                m_BaseDriver.TagRestoreFileEx(loadParams, loadFunc);
            }
            catch (PixException)
            {
                //we try to ignore driver's problems when we failed to load the config 
            }
        }

        /// <summary>
        /// Get and set the state 
        /// </summary>
        public string StateString
        {
            get
            {
                // For an x86 driver in a 64-bit process, the string comes straight from
                // GetDriverString(0), without the header entries or the per-tag callback.
                if (m_BaseDriver.DriverInfo.DriverPlatform == DriverPlatform.X86 && Environment.Is64BitProcess)
                {
                    return m_BaseDriver.GetDriverString(0);
                }

                var saveString = new StringBuilder();

                // Header entries are written first, so they precede every driver tag in the
                // string.
                SaveScanState("", StateVer, "1.0", saveString);
                SaveScanState("", DriverName, m_BaseDriver.GetDriverString(k_IntegratedDriverId), saveString);
                SaveScanState("", DriverVer, m_BaseDriver.GetDriverString(k_IntegratedDriverVersion), saveString);

                Save(saveString, SaveScanState);

                return saveString.ToString();
            }
            set
            {
                if (m_BaseDriver.DriverInfo.DriverPlatform == DriverPlatform.X86 && Environment.Is64BitProcess)
                {
                    // The same x86-in-64-bit case sends the string to the driver as a
                    // TagRestoreMemEx command. LoadScanState is still the per-tag callback, but no
                    // PixException is swallowed on this path.
                    m_BaseDriver.Driver.PixMain(
                        CommandId.TagRestoreMemEx,
                        new LoadTagParameters(
                            value, 
                            LoadScanState));
                    return;
                }

                Load(value, LoadScanState);
            }
        }

        public string DefaultStateString
        {
            get
            {
                if (m_DefaultStateString.Length == 0)
                {
                    // Current values are saved, the driver is reset to defaults and serialized,
                    // and the finally block restores the saved values. This keeps the driver's
                    // live settings unchanged even if the reset or the capture throws. The cache
                    // belongs to this instance, and DriverWrapper.Configuration creates a new
                    // instance on every read.
                    m_BaseDriver.SaveTagValue(k_AllTags);
                    try
                    {
                        m_BaseDriver.Driver.PixMain(CommandId.TrRestoreDefaults, k_AllTags);
                        m_DefaultStateString = StateString;
                    }
                    finally
                    {
                        m_BaseDriver.RestoreTagValue(k_AllTags);
                    }
                }
                return m_DefaultStateString;
            }
        }
    }
}
