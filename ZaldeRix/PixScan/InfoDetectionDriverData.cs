/*
 * Holds counters and endorser records collected by a scanner info-detection driver: a count of
 * deleted pages and a list that callers append to and reset between uses.
 */
using System.Collections.Generic;
using ZaldeRix;
using System.Collections.ObjectModel;

namespace ZaldeRix.PixScan
{
    class InfoDetectionDriverData
    {
        #region Properties

        public int PagesDeletedCount
        {
            get { return m_PagesDeletedCount; }
            set { m_PagesDeletedCount = value; }
        }

        private int m_PagesDeletedCount = 0;

        public ReadOnlyCollection<EndorserInformation> EndorserInformationList
        {
            // AsReadOnly wraps the live list rather than copying it, so later
            // AddEndorserInformation or ResetEndorsers calls show through an already returned
            // collection.
            get { return m_Endorsers.AsReadOnly(); }
        }

        #endregion

        #region Private data fields

        private readonly List<EndorserInformation> m_Endorsers = new List<EndorserInformation>();

        #endregion

        #region Public methods

        public void AddEndorserInformation(EndorserInformation info)
        {
            m_Endorsers.Add(info);
        }

        public void ResetEndorsers()
        {
            m_Endorsers.Clear();
        }

        #endregion
    }
}
