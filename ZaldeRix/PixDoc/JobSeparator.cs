using System;
using System.Collections.Generic;
using ZaldeRix.PixCore;
using ZaldeRix.PixIp;
using ZaldeRix.PixScan;

namespace ZaldeRix.PixDoc
{
	/// <summary>
	/// Base for all separator rules; SyncRoot guards the per-instance state that subclasses use.
	/// </summary>
	[Serializable]
	public abstract class JobSeparator
	{
		protected JobSeparator()
			: this(JobSeparatorAction.None)
		{
		}

		protected JobSeparator(JobSeparatorAction action)
		{
			Action = action;
		}

		public JobSeparatorAction Action
		{
			get
			{
				return m_Action;
			}
			set
			{
				m_Action = value;
			}
		}

		protected object SyncRoot
		{
			get { return m_SyncRoot; }
		}

		/// <summary>
		/// The method for detecting job separator on the side. Required argument: Image
		/// will be checked.
		/// </summary>
		/// <param name="side">Side to detect job separator</param>
		/// <returns>The value indicates whether job separator is detected.</returns>
		public abstract bool Detect(PageSide side);

		internal virtual void Reset()
		{
		}

		#region Fields

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private JobSeparatorAction m_Action;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly object m_SyncRoot = new object();

		#endregion Fields
	}


	/// <summary>
	/// Wraps one image-processing filter; T must have a parameterless constructor so the default
	/// constructors can create the filter.
	/// </summary>
	[Serializable]
	public abstract class FilterJobSeparator<T> : JobSeparator
		where T : PixIpFilter, new()
	{
		protected FilterJobSeparator()
			: this(new T(), JobSeparatorAction.None)
		{
		}

		protected FilterJobSeparator(JobSeparatorAction action)
			: this(new T(), action)
		{
		}

		protected FilterJobSeparator(T filter)
			: this(filter, JobSeparatorAction.None)
		{
		}

		protected FilterJobSeparator(T filter, JobSeparatorAction action)
			: base(action)
		{
			m_Filter = filter;
		}

		public T Filter
		{
			get
			{
				lock(SyncRoot)
				{
					return m_Filter;
				}
			}
			set
			{
				lock (SyncRoot)
				{
					m_Filter = value;
				}
			}
		}

		/// <summary>
		/// The method returns image with minimum depth.
		/// </summary>
		/// <param name="pageSide">Side to detect job separator</param>
		/// <returns></returns>
		protected static PixImage SelectImageForSeparatorDetection(PageSide pageSide)
		{
			// One stream is returned as is; with several streams the lowest bit depth wins, and on
			// a tie the earlier stream is kept.
			if (pageSide.Streams.Count == 1)
				return pageSide.PrimaryStream;

			var minDepth = 24;
			PixImage imageWithMinDepth = null;

			foreach (var image in pageSide.Streams)
			{
				if (imageWithMinDepth == null)
				{
					imageWithMinDepth = image;
					minDepth = GetImageBitDepth(image);
					continue;
				}

				var depthTemp = GetImageBitDepth(image);
				if (depthTemp < minDepth)
				{
					imageWithMinDepth = image;
					minDepth = depthTemp;
				}
			}
			return imageWithMinDepth;
		}

		private static int GetImageBitDepth(PixImage image)
		{
			// Example: 8 bits per sample times 3 samples gives 24, while a bilevel image gives 1.
			return image.ColorFormat.BitsPerSample * image.ColorFormat.SamplesPerPixel;
		}

		#region Fields

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private T m_Filter;

		#endregion Fields
	}

	/// <summary>
	/// Class to detect blank page.
	/// </summary>
	[Serializable]
	public class BlankPageJobSeparator : FilterJobSeparator<BlankPageDetection>
	{
		public BlankPageJobSeparator()
		{
		}

		public BlankPageJobSeparator(JobSeparatorAction action)
			: base(action)
		{
		}

		public BlankPageJobSeparator(BlankPageDetection filter)
			: base(filter)
		{
		}

		public BlankPageJobSeparator(BlankPageDetection filter, JobSeparatorAction action)
			: base(filter, action)
		{
		}

		/// <summary>
		/// The method for detecting job separator on the side. Required argument: Image
		/// will be checked.
		/// </summary>
		/// <param name="side">Side to detect job separator</param>
		/// <returns>The value indicates whether job separator is detected.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when one or more required arguments are null.</exception>
		public override bool Detect(PageSide side)
		{
			PixIpFilterProcessor filterProc;
			Boolean retVal;

			if (side == null)
			{
				throw new ArgumentNullException("side");
			}

			if (PixDocTracer.Trace.Enabled())
			{
			    PixDocTracer.Trace.Info("Blank page detection");
			}

			retVal = false;
			var image = SelectImageForSeparatorDetection(side);

			// A blank flag already set on the image is reused and the filter is not run again.
			if (image.Features.BlankPage)
			{
				retVal = true;
			}
			else
			{
				// The lock keeps the filter from being run or replaced by another thread during
				// detection.
				lock (SyncRoot)
				{
					filterProc = new PixIpFilterProcessor();
					filterProc.FilterList.Add(Filter);
					try
					{
						var filterResults = filterProc.Run(image);
						var blank = (Boolean)((Dictionary<string, object>)filterResults[Filter])["Blank"];
						// The result is cached on the image so later blank-page checks on the same
						// image skip the filter.
						retVal = image.Features.BlankPage = blank;
					}
					catch (PixException pixException)
					{
						if (PixDocTracer.Trace.Enabled())
						{
							PixDocTracer.Trace.Warning("Blank page detection failed: {0}", pixException.Message);
						}

						retVal = false;
					}
					finally
					{
						// The filter is removed again even when the run throws, so the processor
						// does not hold it.
						filterProc.FilterList.Remove(Filter);
					}
				}
			}
			return retVal;
		}
	}

	/// <summary>
	/// Class to detect barcode.
	/// </summary>
	[Serializable]
	public class BarcodeJobSeparator : FilterJobSeparator<BarcodeDetection>
	{
		public BarcodeJobSeparator()
		{
		}

		public BarcodeJobSeparator(JobSeparatorAction action)
			: base(action)
		{
		}

		public BarcodeJobSeparator(BarcodeDetection filter)
			: base(filter)
		{
		}

		public BarcodeJobSeparator(BarcodeDetection filter, JobSeparatorAction action)
			: base(filter, action)
		{
		}

		/// <summary>
		/// The method for detecting job separator on the side. Required argument: Image
		/// will be checked.
		/// </summary>
		/// <param name="side">Side to detect job separator</param>
		/// <returns>The value indicates whether job separator is detected.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when one or more required arguments are null.</exception>
		public override bool Detect(PageSide side)
		{
			PixIpFilterProcessor filterProc;
			Boolean retVal;

			if (side == null)
			{
				throw new ArgumentNullException("side");
			}

			if (PixDocTracer.Trace.Enabled())
			{
				PixDocTracer.Trace.Info("Barcode detection");
			}

			retVal = false;
			var image = SelectImageForSeparatorDetection(side);

			lock (SyncRoot)
			{
				filterProc = new PixIpFilterProcessor();
				filterProc.FilterList.Add(Filter);
				try
				{
					var filterResults = filterProc.Run(image);
					var barcodeList = (BarcodeList)((Dictionary<string, object>)filterResults[Filter])["BarcodeList"];
					// Only a non-empty result is stored on the image; an empty list leaves its
					// earlier barcodes unchanged.
					if (barcodeList.Count != 0)
					{
						image.Features.BarcodeList = barcodeList;
						retVal = true;
					}
				}
				catch (PixException pixException)
				{
					if (PixDocTracer.Trace.Enabled())
					{
						PixDocTracer.Trace.Warning("barcode detection failed: {0}", pixException.Message);
					}

					retVal = false;
				}
				finally
				{
					filterProc.FilterList.Remove(Filter);
				}
			}

			return retVal;
		}
	}

	/// <summary>
	/// Class to detect patchcode.
	/// </summary>
	[Serializable]
	public class PatchcodeJobSeparator : FilterJobSeparator<BinaryPatchcodeDetection>
	{
		public PatchcodeJobSeparator()
		{
		}

		public PatchcodeJobSeparator(JobSeparatorAction action)
			: base(action)
		{
		}

		public PatchcodeJobSeparator(BinaryPatchcodeDetection filter)
			: base(filter)
		{
		}

		public PatchcodeJobSeparator(BinaryPatchcodeDetection filter, JobSeparatorAction action)
			: base(filter, action)
		{
		}

		/// <summary>
		/// The method for detecting job separator on the side. Required argument: Image
		/// will be checked.
		/// </summary>
		/// <param name="side">Side to detect job separator</param>
		/// <returns>The value indicates whether job separator is detected.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when one or more required arguments are null.</exception>
		public override bool Detect(PageSide side)
		{
			PixIpFilterProcessor filterProc;
			Boolean retVal;

			if (side == null)
			{
				throw new ArgumentNullException("side");
			}

			if (PixDocTracer.Trace.Enabled())
			{
				PixDocTracer.Trace.Info("Patch code detection");
			}

			retVal = false;
			var image = SelectImageForSeparatorDetection(side);
			lock (SyncRoot)
			{
				filterProc = new PixIpFilterProcessor();
				filterProc.FilterList.Add(Filter);
				try
				{
					var filterResults = filterProc.Run(image);
					var patchcodeString = (String)((Dictionary<string, object>)filterResults[Filter])["Patchcode"];
					var type = MapPatchcodeStringToType(patchcodeString);
					// Matches only when the code maps to a known type and that type is listed in
					// Types; an empty Types list never matches.
					if (type != PixBarcodeType.None && m_Types.Contains(type))
					{
						image.Features.Patchcode = patchcodeString;
						retVal = true;
					}
				}
				catch (PixException pixException)
				{
					if (PixDocTracer.Trace.Enabled())
					{
						PixDocTracer.Trace.Warning("Patchcode detection failed: {0}", pixException.Message);
					}

					retVal = false;
				}
				finally
				{
					filterProc.FilterList.Remove(Filter);
				}
			}
			return retVal;
		}

		public System.Collections.ObjectModel.Collection<PixBarcodeType> Types
		{
			get
			{
				lock (SyncRoot)
				{
					return m_Types;
				}
			}
			set
			{
				lock (SyncRoot)
				{
					m_Types = value;
				}
			}
		}

		/// <summary>
		/// Case-insensitive; any unknown string gives None. A null string throws here, outside the
		/// PixException handler.
		/// </summary>
		private static PixBarcodeType MapPatchcodeStringToType(String patchcodeStr)
		{
			switch (patchcodeStr.ToUpper())
			{
				case "T":
					return PixBarcodeType.PatchCodeT;
				case "1":
					return PixBarcodeType.PatchCode1;
				case "2":
					return PixBarcodeType.PatchCode2;
				case "3":
					return PixBarcodeType.PatchCode3;
				case "4":
					return PixBarcodeType.PatchCode4;
				case "6":
					return PixBarcodeType.PatchCode6;
			}
			return PixBarcodeType.None;
		}

		#region Fields

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private System.Collections.ObjectModel.Collection<PixBarcodeType> m_Types = new System.Collections.ObjectModel.Collection<PixBarcodeType>();

		#endregion Fields
	}

	/// <summary>
	/// Class to detect hardware barcode.
	/// </summary>
	[Serializable]
	public class HardwareBarcodeJobSeparator : JobSeparator
	{
		public HardwareBarcodeJobSeparator()
		{
		}

		public HardwareBarcodeJobSeparator(JobSeparatorAction action)
			: base(action)
		{
		}

		public System.Collections.ObjectModel.Collection<PixBarcodeType> Types
		{
			get
			{
				lock (SyncRoot)
				{
					return m_Types;
				}
			}
			set
			{
				lock (SyncRoot)
				{
					m_Types = value;
				}
			}
		}

		/// <summary>
		/// The method for detecting job separator on the side. The detection is on hardware barcode and types.
		/// </summary>
		/// <param name="side">Side to detect job separator</param>
		/// <returns>The value indicates whether job separator is detected.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when one or more required arguments are null.</exception>
		public override bool Detect(PageSide side)
		{
			if (side == null)
			{
				throw new ArgumentNullException("side");
			}

			if (PixDocTracer.Trace.Enabled())
			{
				PixDocTracer.Trace.Info("Hardware Barcode detection");
			}

			// Uses barcodes reported with the side, not image analysis; no barcodes means no
			// match.
			if (side.Barcodes != null)
			{
				lock (SyncRoot)
				{
					foreach (var barcode in side.Barcodes)
					{
						if (m_Types.Contains(barcode.Type))
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		#region Fields

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private System.Collections.ObjectModel.Collection<PixBarcodeType> m_Types = new System.Collections.ObjectModel.Collection<PixBarcodeType>();

		#endregion Fields
	}

	/// <summary>
	/// Class to detect hardware patchcode.
	/// </summary>
	[Serializable]
	public class HardwarePatchcodeJobSeparator : HardwareBarcodeJobSeparator
	{
		public HardwarePatchcodeJobSeparator()
		{
		}

		public HardwarePatchcodeJobSeparator(JobSeparatorAction action)
			: base(action)
		{
		}
	}

	/// <summary>
	/// Class to detect hardware job separator.
	/// </summary>
	[Serializable]
	public class HardwareJobSeparator : JobSeparator
	{
		public HardwareJobSeparator()
		{
		}

		public HardwareJobSeparator(JobSeparatorAction action)
			: base(action)
		{
		}

		/// <summary>
		/// The method for detecting job separator on the side. The detection is on hardware job separator.
		/// </summary>
		/// <param name="side">Side to detect job separator</param>
		/// <returns>The value indicates whether job separator is detected.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when one or more required arguments are null.</exception>
		public override bool Detect(PageSide side)
		{
			if (side == null)
			{
				throw new ArgumentNullException("side");
			}

			if (PixDocTracer.Trace.Enabled())
			{
				PixDocTracer.Trace.Info("Hardware job separator detection");
			}

			// Returns the flag reported with the side; no image is examined.
			return side.HWSeparator;
		}
	}

	/// <summary>
	/// Class to detect job separator on page count. Job separator detection depends on number of images received.
	/// </summary>
	[Serializable]
	public class PageCountJobSeparator : JobSeparator
	{
		private PageCountJobSeparator()
		{
		}

		/// <summary>
		/// Constructor with initialized page count number
		/// </summary>
		/// <param name="pageCount"></param>
		public PageCountJobSeparator(Int32 pageCount)
		{
			m_SeparatePageCount = pageCount;
		}

		/// <summary>
		/// Constructor with initialized page count number and action
		/// </summary>
		/// <param name="pageCount"></param>
		/// <param name="action"></param>
		public PageCountJobSeparator(Int32 pageCount, JobSeparatorAction action)
			: base(action)
		{
			m_SeparatePageCount = pageCount;
		}

		public Int32 PageCount
		{
			get
			{
				lock (SyncRoot)
				{
					return m_SeparatePageCount;
				}
			}
			set
			{
				lock (SyncRoot)
				{
					m_SeparatePageCount = value;
				}
			}
		}

		/// <summary>
		/// The method for detecting job separator on the side. The detection depends on number of images.
		/// Every PageCount image of element will be job separator.
		/// </summary>
		/// <param name="side">Side to detect job separator</param>
		/// <returns>The value indicates whether job separator is detected.</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when one or more required arguments are null.</exception>
		public override bool Detect(PageSide side)
		{
			if (side == null)
			{
				throw new ArgumentNullException("side");
			}

			if (PixDocTracer.Trace.Enabled())
			{
				PixDocTracer.Trace.Info("Page count job separator detection");
			}

			Boolean retVal = false;
			lock (SyncRoot)
			{
				// Counts every call; every PageCount-th call returns true and restarts the count.
				// Example: with PageCount 3, calls 3, 6, 9 match. A PageCount of zero throws
				// DivideByZeroException.
				if (0 == (++m_TotalPageCount % m_SeparatePageCount))
				{
					m_TotalPageCount = 0;
					retVal = true;
				}
				return retVal;
			}
		}

		/// <summary>
		/// Written without the lock, unlike Detect.
		/// </summary>
		internal override void Reset()
		{
			m_TotalPageCount = 0;
		}

		#region Fields

		private Int32 m_TotalPageCount;

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private Int32 m_SeparatePageCount;

		#endregion Fields
	}
}
