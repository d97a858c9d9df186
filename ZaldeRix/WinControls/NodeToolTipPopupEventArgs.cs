namespace ZaldeRix.WinControls
{
    /// <summary>
    /// Defines node tooltip data.
    /// </summary>
    public class NodeToolTipPopupEventArgs : NodeEventArgs
    {
        /// <summary>
        /// Both fields can be set through properties, so a handler can suppress the tooltip or
        /// replace the default text.
        /// </summary>
        bool m_CancelPopup;
        string m_TooltipText;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="node">Thumbnail node.</param>
        /// <param name="text">Default tooltip text.</param>
        public NodeToolTipPopupEventArgs(PixThumbnailNode node, string text) : base(node)
        {
            // CancelPopup starts false, so the tooltip shows unless a handler sets it.
            m_TooltipText = text;
        }

        /// <summary>
        /// Gets or sets if tooltip should not be shown.
        /// </summary>
        public bool CancelPopup { get { return m_CancelPopup; } set { m_CancelPopup = value; } }

        /// <summary>
        /// Gets or sets tooltip text.
        /// </summary>
        public string TooltipText { get { return m_TooltipText; } set { m_TooltipText = value; } }
    }
}
