using System;

namespace ZaldeRix.WinControls
{
    /// <summary>
    /// Defines event to request thumbnail load.
    /// </summary>
    public class NodeThumbnailRequestEventArgs : NodeEventArgs
    {
        /// <summary>
        /// Kept exactly as passed to the constructor and never changed afterwards, so every handler
        /// of one event sees the same exception.
        /// </summary>
        readonly Exception m_LoadException;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="node">Associated thumbnail node.</param>
        /// <param name="loadException">Exception thrown in the process of loading thumbnail.</param>
        public NodeThumbnailRequestEventArgs(PixThumbnailNode node, Exception loadException) : base(node)
        {
            m_LoadException = loadException;
        }

        /// <summary>
        /// Gets description or exception that occured while loading thumbnail.
        /// </summary>
        public Exception LoadException { get { return m_LoadException; } }
    }
}
