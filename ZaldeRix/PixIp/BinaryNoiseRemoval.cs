using System;
using System.Runtime.InteropServices;
using ZaldeRix.Data;
using ZaldeRix;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// \~
	/// <summary>
	/// Removes small objects.
	/// <br></br>
	/// <b>BinaryNoiseRemoval</b>methods and properties:
	/// <dl><dt>
	///		<dl>
			///		<dt></dt>
					///			<dd><i>[ctor]</i><i>[public]</i> <i>BinaryNoiseRemoval()</i></dd>
					///			<dd><i>[ctor]</i><i>[internal]</i> <i>BinaryNoiseRemoval(BinaryNoiseRemoval)</i></dd>
					///			<dd><i>[get]</i><i>[public]</i> <i>property MaxWidth</i></dd>
					///			<dd><i>[set]</i><i>[public]</i> <i>property MaxWidth</i></dd>
					///			<dd><i>[get]</i><i>[public]</i> <i>property MaxHeight</i></dd>
					///			<dd><i>[set]</i><i>[public]</i> <i>property MaxHeight</i></dd>
					///			<dd><i>[get]</i><i>[public]</i> <i>property MinDist</i></dd>
					///			<dd><i>[set]</i><i>[public]</i> <i>property MinDist</i></dd>
					///			<dd><i>[get]</i><i>[public]</i> <i>property MaxAreaPercent</i></dd>
					///			<dd><i>[set]</i><i>[public]</i> <i>property MaxAreaPercent</i></dd>
					///			<dd><i>[meth]</i><i>[internal]</i><i>[sealed]</i> <i>InliteImage Run(InliteImage, PixIpResult, Bool)</i></dd>
					///			<dd><i>[meth]</i><i>[public]</i><i>[sealed]</i> <i>PixIpFilter Clone()</i></dd>
					///			<dd><i>[meth]</i><i>[internal]</i><i>[sealed]</i> <i>Bool CanProcessColorFormat(ColorFormat)</i></dd>
					///			<dd><i>[meth]</i><i>[internal]</i><i>[sealed]</i> <i>ColorFormat GetPreferredColorFormat(ColorFormat)</i></dd>
					///			<dd><i>[get]</i><i>[internal]</i><i>[override]</i> <i>Type UsedImageType</i></dd>
					///		</dl>
				///	</dt>
			///</dl>
	/// </summary>
	/// It is necessary to preliminary binarize the image using the Binarizer class.
	/// <example><code>
	/// //=======================================
	/// // @BinaryNoiseRemoval_Sample()
	/// //=======================================
	/// private void @BinaryNoiseRemoval_Sample()
	/// {	BinaryNoiseRemoval@^ BinaryNoiseRemoval1= new BinaryNoiseRemoval();
	/// 	BinaryNoiseRemoval1.MaxWidth=new PixIpDistance("1");
	/// 	BinaryNoiseRemoval1.MaxHeight=new PixIpDistance("2");
	/// 	BinaryNoiseRemoval1.MinDist=new PixIpDistance("3");
	/// 
	/// 	Filter_1(BinaryNoiseRemoval1);
	/// }
	/// </code></example>
	/// </summary>
	[Serializable]
	[PixIpFilterAttribute("BinaryNoiseRemoval", PixIpPermissions.Flags.Standard)]
	public sealed partial class BinaryNoiseRemoval : PixIpFilter
	{
		//
		// Standard [ctor] taking PixIpFilter
		//

		internal BinaryNoiseRemoval(BinaryNoiseRemoval other)
			: base(other)
		{
			// Copies all four noise settings; the base constructor copies the shared state.
			m_MaxWidth = other.m_MaxWidth;
			m_MaxHeight = other.m_MaxHeight;
			m_MinDist = other.m_MinDist;
			m_MaxAreaPercent = other.m_MaxAreaPercent;

			PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
		}

		//
		// Explicit [ctor] default implementation
		//

		public BinaryNoiseRemoval()
		{
			// The defaults remove specks up to 1/100 inch square and keep objects 1/400 inch
			// apart, with no area-ratio limit (100%).
			m_MaxWidth = new PixIpDistance("1/100\"");
			m_MaxHeight = new PixIpDistance("1/100\"");
			m_MinDist = new PixIpDistance("1/400\"");
			m_MaxAreaPercent = 100;

			PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
		}

		//
		// Settings accessors and mutators
		//

		/// \~
		/// <summary>
		/// Maximum horizontal size of a defect that may be removed.
		/// <summary>Default value: 1/100"
		public PixIpDistance MaxWidth
		{
			get
			{
				Lock();
				try
				{
					return m_MaxWidth;
				}
				finally
				{
					Unlock();
				}
			}
			set
			{
				Lock();
				try
				{
					// A size of zero is accepted; only negative values are rejected.
					if (value.GetValue() < 0)
						throw new ArgumentOutOfRangeException();
					m_MaxWidth = value;
				}
				finally
				{
					Unlock();
				}
			}
		}

		/// \~
		/// <summary>
		/// Maximum vertical size of a defect that may be removed.
		/// <summary>Default value: 1/100"
		public PixIpDistance MaxHeight
		{
			get
			{
				Lock();
				try
				{
					return m_MaxHeight;
				}
				finally
				{
					Unlock();
				}
			}
			set
			{
				Lock();
				try
				{
					// Same rule as MaxWidth, so zero is accepted.
					if (value.GetValue() < 0)
						throw new ArgumentOutOfRangeException();
					m_MaxHeight = value;
				}
				finally
				{
					Unlock();
				}
			}
		}

		/// \~
		/// <summary>
		/// Minimum distance between two objects that may be left in the image.
		/// <summary>Default value: 1/400"
		public PixIpDistance MinDist
		{
			get
			{
				Lock();
				try
				{
					return m_MinDist;
				}
				finally
				{
					Unlock();
				}
			}
			set
			{
				Lock();
				try
				{
					// Zero is accepted as a distance; only negative values are rejected.
					if (value.GetValue() < 0)
						throw new ArgumentOutOfRangeException();
					m_MinDist = value;
				}
				finally
				{
					Unlock();
				}
			}
		}

		/// \~
		/// <summary>
		/// Defines, how much area of an object in proportion to its bounding rectangle may constitute undesired noise. In percents.
		/// <summary>Default value: 100
		public int MaxAreaPercent
		{
			get
			{
				Lock();
				try
				{
					return m_MaxAreaPercent;
				}
				finally
				{
					Unlock();
				}
			}
			set
			{
				Lock();
				try
				{
					// This is a percentage from 0 to 100; 100 lets an object fill its whole
					// bounding box and still count as noise.
					if (value >= 0 && value <= 100)
						m_MaxAreaPercent = value;
					else
						throw new ArgumentOutOfRangeException();
				}
				finally
				{
					Unlock();
				}
			}
		}
		//
		// Overriden PixIpFilter methods
		//

		// Delegate method that will really execute this filter against InliteImage
		internal sealed override InliteImage Run(InliteImage inliteImage, PixIpResult filterResult, [MarshalAs(UnmanagedType.U1)] bool allowModify)
		{
			InliteFilter liteFilter = new InliteFilter(this, new InliteFilter.InliteFilterRun(InliteFilterRun));
			return liteFilter.Run(inliteImage, filterResult, allowModify);
		}

		public sealed override PixIpFilter Clone()
		{
			Lock();
			try
			{
				// The copy is made under the lock so all four settings come from one state.
				return new BinaryNoiseRemoval(this);
			}
			finally
			{
				Unlock();
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal sealed override bool CanProcessColorFormat(ColorFormat colorFormat)
		{
			// Only 1-bit, single-sample Black0 pages are accepted.
			if (colorFormat.BitsPerSample == 1 && colorFormat.SamplesPerPixel == 1 && colorFormat.Photometric == PixPhotometric.Black0)
				return true;
			return false;
		}

		internal sealed override ColorFormat GetPreferredColorFormat(ColorFormat colorFormat)
		{
			// The preferred format is always 1-bit Black0.
			ColorFormat preferred = new ColorFormat(1, 1, PixPhotometric.Black0);
			return preferred;
		}

		internal override Type UsedImageType
		{
			get { return typeof(InliteImage); }
		}

		//
		// Private stuff
		//

		private PixIpDistance m_MaxWidth;
		private PixIpDistance m_MaxHeight;
		private PixIpDistance m_MinDist;
		private int m_MaxAreaPercent;

		private void InliteFilterRun(InliteImage sourceImage, int pageHandle, PixIpResult filterResult)
		{
			// The sizes are turned into pixels of the source image.
			if (PixIpLib.IRI_RemoveNoise(pageHandle, MaxWidth.ToPixels(sourceImage.XResolution),
				MaxHeight.ToPixels(sourceImage.YResolution), MinDist.ToPixels(sourceImage.XResolution),
				MaxAreaPercent) < 0)
				throw new PixFilterException(Name);
		}
	}
}
