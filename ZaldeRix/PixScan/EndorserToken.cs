/*
 * An immutable description of one endorser token, holding its type, code, description and example,
 * all fixed at construction. The constructor is internal, so instances are created only inside the
 * assembly, and the properties just return the stored values.
 */
using System.Diagnostics;

namespace ZaldeRix.PixScan
{
    using PixCore;

    public class EndorserToken
    {
        #region interface

        public string Code
        {
            get {
                return m_Code;
            }
        }
        public string Description
        {
            get
            {
                return m_Description;
            }
        }
        public string Example
        {
            get
            {
                return m_Example;
            }
        }
        public EndorserTokenTypes Type
        {
            get
            {
                return m_TokenType;
            }
        }

        #endregion

        #region Implementation

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly EndorserTokenTypes m_TokenType;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string m_Code;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string m_Description;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly string m_Example;


        /// <summary>
        /// Arguments are stored as given, with no null or empty check, so the getters may return
        /// null.
        /// </summary>
        internal EndorserToken(EndorserTokenTypes tokenType, string code, string description, string example)
        {
            m_TokenType = tokenType;
            m_Code = code;
            m_Description = description;
            m_Example = example;
        }

        #endregion
    }
}
