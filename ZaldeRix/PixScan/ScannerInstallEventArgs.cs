using System;
using System.Diagnostics;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixScan
{
    /// <summary>
    /// Class explains break information request.
    /// </summary>
    public class ScannerInstallEventArgs : EventArgs
    {
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly ScannerInstallBreakReason m_BreakReason;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly String m_Title;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly String m_Message;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private String m_RequestedString;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private Boolean m_YesNoAnswer;

        /// <summary>
        /// Initializes a new instance of the class.
        /// </summary>
        /// <param name="reason">Reason of break.</param>
        /// <param name="title">Title for break message.</param>
        /// <param name="message">Message.</param>
        public ScannerInstallEventArgs(ScannerInstallBreakReason reason, String title, String message)
        {
            m_BreakReason = reason;
            m_Title = title;
            m_Message = message;
        }

        /// <summary>
        /// Reason of break.
        /// </summary>
        public ScannerInstallBreakReason BreakReason
        {
            get { return m_BreakReason; }
        }

        /// <summary>
        /// Title for break message.
        /// </summary>
        public String Title
        {
            get { return m_Title; }
        }

        /// <summary>
        /// Message.
        /// </summary>
        public String Message
        {
            get { return m_Message; }
        }

        /// <summary>
        /// Returned required information.
        /// </summary>
        public String RequestedString
        {
            get { return m_RequestedString; }
            set { m_RequestedString = value; }
        }

        /// <summary>
        /// Yes or No boolean answer.
        /// </summary>
        public Boolean YesNoAnswer
        {
            get { return m_YesNoAnswer; }
            set { m_YesNoAnswer = value; }
        }
    }
}
