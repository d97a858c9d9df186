using System.Diagnostics;

namespace ZaldeRix.PixScan
{
	/// <summary>
	/// Defaults are no preview signal, source change allowed and blank sides skipped.
	/// </summary>
	public class ProcessConfig
	{
		#region Public Properties
		/// <summary>
		/// Indicates Whether the driver should send a signal to a listener that it is able to preview whenever it has an image to preview.
		/// </summary>
		public bool AlwaysPreview
		{
			// When false, a listener gets no preview signal merely because an image is present.
			get { return m_AlwaysPreview; }
			set { m_AlwaysPreview = value; }
		}

		/// <summary>
		/// Indicates whether a listener is permitted to change the source of the Page Scanner.
		/// </summary>
		public bool AllowToChangeSource
		{
			get { return m_AllowToChangeSource; }
			set { m_AllowToChangeSource = value; }
		}

		/// <summary>
		/// Indicates whether the blank side of an image should be removed.
		/// </summary>
		public bool SkipBlankSide
		{
			// Set by default, so blank sides are removed unless a caller clears this.
			get { return m_SkipBlankSide; }
			set { m_SkipBlankSide = value; }
		}
		public ProcessConfig()
		{
		}
		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		private bool m_AlwaysPreview = false;

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		private bool m_SkipBlankSide = true;

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		private bool m_AllowToChangeSource = true;
		#endregion
	}
}
