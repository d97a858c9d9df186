using System;
using System.Diagnostics;
using System.Collections.Generic;
using ZaldeRix.PixCore;
using System.Collections.ObjectModel;

namespace ZaldeRix.PixScan
{
    /// <summary>
    /// This class describes endorser information
    /// </summary>
    [Serializable]
    public class EndorserInformation
    {
        /// <summary>
        /// Create new instance
        /// </summary>
        /// <param name="id">Endorser id</param>
        internal EndorserInformation(int id)
        {
            // Only this assembly can create instances; the caller supplies the id.
            m_EndorserId = id;
        }

        /// <summary>
        /// Endorser id
        /// </summary>
        public int Id
        {
            get
            {
                return m_EndorserId;
            }
            internal set
            {
                m_EndorserId = value;
            }
        }

        /// <summary>
        /// Gets or sets endorser string from 
        /// </summary>
        public string LastEndorserString
        {
            get
            {
                return m_LastEndorserString;
            }
            internal set
            {
                m_LastEndorserString = value;
            }
        }

        /// <summary>
        /// Gets list of endorser tags
        /// </summary>
        public ReadOnlyCollection<ITag> EndorserTags
        {
            get
            {
                // Returns a read-only view of the live list, so tags added later appear in it.
                return m_EndorserTags.AsReadOnly();
            }
        }

        /// <summary>
        /// Add endorser tag to list
        /// </summary>
        /// <param name="tag">Tag information</param>
        internal void AddEndorserTag(ITag tag)
        {
            // Duplicates and null are not rejected.
            m_EndorserTags.Add(tag);
        }

        #region Member data

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private int m_EndorserId;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string m_LastEndorserString;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private List<ITag> m_EndorserTags = new List<ITag>();

        #endregion
    }
}
