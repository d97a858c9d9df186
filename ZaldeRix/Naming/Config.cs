/*
 * Carries the values a naming schema reads when it builds a name for one scanned image: a root
 * file name, document, page, sheet and stream numbers, the page side, a timestamp, barcodes and an
 * endorser string. Each value is a plain field behind a get/set property with no checks. Clone
 * gives a caller a separate holder whose fields can be reassigned without touching this one.
 */
using System;
using ZaldeRix.PixScan;

namespace ZaldeRix.Naming
{
	/// <summary>
	/// Configuration structure
	/// </summary>
	[Serializable]
	public class Config
	{
		/// <summary>
		/// Copies all nine fields into a new instance one by one. Nothing here creates a new
		/// barcode list, so the clone's Barcodes refers to whatever object this instance holds. Any
		/// field added later must be added here as well, or the clone leaves it at its default.
		/// </summary>
		public Config Clone()
		{
			return new Config
			       	{
			       		m_Barcodes = m_Barcodes,
			       		m_DateTime = m_DateTime,
			       		m_DocNumber = m_DocNumber,
			       		m_EndorserString = m_EndorserString,
			       		m_PageNumber = m_PageNumber,
			       		m_RootFileName = m_RootFileName,
			       		m_SheetNumber = m_SheetNumber,
			       		m_SideID = m_SideID,
			       		m_StreamID = m_StreamID
			       	};
		}

		#region Fields

		/// <summary>
		/// The fields are hidden from the debugger so that it shows the matching properties
		/// instead. Because the class is marked Serializable, serialization works on these fields,
		/// not on the properties.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private string m_RootFileName;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private int m_DocNumber;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private int m_PageNumber;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private int m_SheetNumber;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private PixPageSide m_SideID;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private int m_StreamID;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private DateTime m_DateTime;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private BarcodeList m_Barcodes;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private string m_EndorserString;

		#endregion Fields

		#region Properties

		public string RootFileName
		{
			get { return m_RootFileName; }
			set { m_RootFileName = value; }
		}

		public int DocumentNo
		{
			get { return m_DocNumber; }
			set { m_DocNumber = value; }
		}

		public int PageNo
		{
			get { return m_PageNumber; }
			set { m_PageNumber = value; }
		}

		public int SheetNo
		{
			get { return m_SheetNumber; }
			set { m_SheetNumber = value; }
		}

		public PixPageSide SideId
		{
			get { return m_SideID; }
			set { m_SideID = value; }
		}

		public int StreamId
		{
			get { return m_StreamID; }
			set { m_StreamID = value; }
		}

		public DateTime DateTime
		{
			get { return m_DateTime; }
			set { m_DateTime = value; }
		}

		public BarcodeList Barcodes
		{
			get { return m_Barcodes; }
			set { m_Barcodes = value; }
		}

		public string EndorserString
		{
			get { return m_EndorserString; }
			set { m_EndorserString = value; }
		}

		#endregion Properties
	}
}
