using System;
using System.Collections.ObjectModel;
using ZaldeRix.PixScan;

namespace ZaldeRix.PixDoc
{
	/// <summary>
	/// Class to hold JobSeparator and Colorformat.
	/// If one scanned page has two PixColorFormat image pixels and 
	/// one JobSeparatorCollectionItem contains color format image pixel 
	/// then JobSeparatorCollectionItem will be used only if JobSeparator 
	/// detect the job separator on the page analysing color format image pixel.
	/// </summary>
	[Serializable]
	public class JobSeparatorCollectionItem
	{
		private JobSeparatorCollectionItem()
		{
		}

		/// <summary>
		/// Constructor with initialized JobSeparator only.
		/// PixColorFormat = ColorFormat.Empty
		/// </summary>
		/// <param name="separator">JobSeparator for the image with ColorFormat.Empty</param>
		public JobSeparatorCollectionItem(JobSeparator separator)
		{
			m_Separator = separator;
			// An Empty format means this separator runs on every side whatever its image formats.
			m_ColorFormat = ColorFormat.Empty;
		}

		/// <summary>
		/// Constructor with initialized JobSeparator and PixColorFormat
		/// </summary>
		/// <param name="separator">JobSeparator for images with <paramref name="format"/></param>
		/// <param name="format">ColorFormat when <paramref name="separator"/> is used</param>
		public JobSeparatorCollectionItem(JobSeparator separator, ColorFormat format)
		{
			m_Separator = separator;
			m_ColorFormat = format;
		}

		public JobSeparator Separator
		{
			get
			{
				return m_Separator;
			}
		}

		public ColorFormat Format
		{
			get
			{
				return m_ColorFormat;
			}
		}

		/// <summary>
		/// Pair of JobSeparator and PixColorFormat.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly JobSeparator m_Separator;

		/// <summary>
		/// Pair of JobSeparator and PixColorFormat.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly ColorFormat m_ColorFormat;
	}

	/// <summary>
	/// JobSeparatorCollection keeps with job separator rules
	/// </summary>
	[Serializable]
	public class JobSeparatorCollection : KeyedCollection<JobSeparator, JobSeparatorCollectionItem>
	{
		/// <summary>
		/// Select of jobSeparator from jobSeparatorCollectionItem
		/// </summary>
		/// <param name="item">JobSeparatorCollectionItem containing JobSeparator</param>
		/// <returns>JobSeparator from jobSeparatorCollectionItem</returns>
		protected override JobSeparator GetKeyForItem(JobSeparatorCollectionItem item)
		{
			return item.Separator;
		}

		/// <summary>
		/// Special case of base.Add for dealing only with filters.
		/// </summary>		
		/// <param name="separator">JobSeparator to be added to this collection</param>
		public void Add(JobSeparator separator)
		{
			base.Add(new JobSeparatorCollectionItem(separator));
		}
	}
}
