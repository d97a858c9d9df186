using System;
using System.Runtime.InteropServices;
using ZaldeRix.Data;
using ZaldeRix;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// \~
	/// <summary>
	/// Horizontal and vertical lines reset, Text smoothing.
	/// The filter designed to remove lines, which frame tables on the document image and reconnect text that was crossed by line in the middle.
	/// <br></br>
	/// <b>BinaryLineRemoval</b>methods and properties:
	/// <dl><dt>
	///		<dl>
			///		<dt></dt>
					///			<dd><i>[ctor]</i><i>[public]</i> <i>BinaryLineRemoval()</i></dd>
					///			<dd><i>[ctor]</i><i>[internal]</i> <i>BinaryLineRemoval(BinaryLineRemoval)</i></dd>
					///			<dd><i>[get]</i><i>[public]</i> <i>property Mode</i></dd>
					///			<dd><i>[set]</i><i>[public]</i> <i>property Mode</i></dd>
					///			<dd><i>[get]</i><i>[public]</i> <i>property HorzEnable</i></dd>
					///			<dd><i>[set]</i><i>[public]</i> <i>property HorzEnable</i></dd>
					///			<dd><i>[get]</i><i>[public]</i> <i>property VertEnable</i></dd>
					///			<dd><i>[set]</i><i>[public]</i> <i>property VertEnable</i></dd>
					///			<dd><i>[get]</i><i>[public]</i> <i>property HorzStraightLine</i></dd>
					///			<dd><i>[set]</i><i>[public]</i> <i>property HorzStraightLine</i></dd>
					///			<dd><i>[get]</i><i>[public]</i> <i>property VertStraightLine</i></dd>
					///			<dd><i>[set]</i><i>[public]</i> <i>property VertStraightLine</i></dd>
					///			<dd><i>[get]</i><i>[public]</i> <i>property HorzMinLength</i></dd>
					///			<dd><i>[set]</i><i>[public]</i> <i>property HorzMinLength</i></dd>
					///			<dd><i>[get]</i><i>[public]</i> <i>property VertMinLength</i></dd>
					///			<dd><i>[set]</i><i>[public]</i> <i>property VertMinLength</i></dd>
					///			<dd><i>[get]</i><i>[public]</i> <i>property HorzMaxGap</i></dd>
					///			<dd><i>[set]</i><i>[public]</i> <i>property HorzMaxGap</i></dd>
					///			<dd><i>[get]</i><i>[public]</i> <i>property VertMaxGap</i></dd>
					///			<dd><i>[set]</i><i>[public]</i> <i>property VertMaxGap</i></dd>
					///			<dd><i>[get]</i><i>[public]</i> <i>property HorzCurvature</i></dd>
					///			<dd><i>[set]</i><i>[public]</i> <i>property HorzCurvature</i></dd>
					///			<dd><i>[get]</i><i>[public]</i> <i>property VertCurvature</i></dd>
					///			<dd><i>[set]</i><i>[public]</i> <i>property VertCurvature</i></dd>
					///			<dd><i>[meth]</i><i>[internal]</i><i>[sealed]</i> <i>InliteImage Run(InliteImage, PixIpResult, Bool)</i></dd>
					///			<dd><i>[meth]</i><i>[public]</i><i>[sealed]</i> <i>PixIpFilter Clone()</i></dd>
					///			<dd><i>[meth]</i><i>[internal]</i><i>[sealed]</i> <i>Bool CanProcessColorFormat(ColorFormat)</i></dd>
					///			<dd><i>[meth]</i><i>[internal]</i><i>[sealed]</i> <i>ColorFormat GetPreferredColorFormat(ColorFormat)</i></dd>
					///			<dd><i>[get]</i><i>[internal]</i><i>[override]</i> <i>Type UsedImageType</i></dd>
					///		</dl>
				///	</dt>
			///</dl>
	/// </summary>
	/// The image should be preliminary in binary by use of the Binarizer and processed to remove  "noise" with BinaryNoiseRemoval.
	/// <br></br>
	/// The seetings of this filter set the OCR data for use by other filters.
	/// <example><code>
	/// //==========================
	/// // @BinaryLineRemoval_Sample()
	/// //==========================
	/// private void @BinaryLineRemoval_Sample()
	/// {  	BinaryLineRemoval@^ BinaryLineRemoval1= new BinaryLineRemoval();
	/// 	BinaryLineRemoval1.Mode= ZaldeRix.PixIp.BinaryLineRemovalMode.RemoveLines;
	/// 	BitmapDpi = 300;
    ///
	/// 	PixIpFilter Filter = BinaryLineRemoval1;
	/// 	PixFileStream PixFileStream2 = new PixFileStream("Image.Tif", FileAccess.Read);
	/// 	InliteImage Image2 = new InliteImage();
	/// 	PixColorFormat PixColorFormat1 = new PixColorFormat(1, 1, PixPhotometric.Black0);
	/// 	Image2.LoadImage(PixFileStream2, PixLoadOptions.Recommended, PixColorFormat1);
	/// 	PixIpResult@^ FilterResult = Run(Filter, Image2);
	/// }
	/// </code></example>
	/// </summary>
	[Serializable]
	[PixIpFilterAttribute("BinaryLineRemoval", PixIpPermissions.Flags.Standard)]
	public sealed class BinaryLineRemoval : PixIpFilter
	{
		//
		// Standard [ctor] taking PixIpFilter
		//

		internal BinaryLineRemoval(BinaryLineRemoval other)
			: base(other)
		{
			// All eleven settings are copied; a new setting has to be added both here and in the
			// default constructor.
			m_Mode = other.m_Mode;
			m_HorzEnable = other.m_HorzEnable;
			m_VertEnable = other.m_VertEnable;
			m_HorzStraightLine = other.m_HorzStraightLine;
			m_VertStraightLine = other.m_VertStraightLine;
			m_HorzMinLength = other.m_HorzMinLength;
			m_VertMinLength = other.m_VertMinLength;
			m_HorzMaxGap = other.m_HorzMaxGap;
			m_VertMaxGap = other.m_VertMaxGap;
			m_HorzCurvature = other.m_HorzCurvature;
			m_VertCurvature = other.m_VertCurvature;

			// Copies are permission-checked just like new instances.
			PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
		}

		//
		// Explicit [ctor] setting default values
		//

		public BinaryLineRemoval()
		{
			// The defaults remove both horizontal and vertical straight lines at least half an
			// inch long, with gaps up to 1/100 inch and 33% curvature.
			m_Mode = BinaryLineRemovalMode.RemoveLines;
			m_HorzEnable = true;
			m_VertEnable = true;
			m_HorzStraightLine = true;
			m_VertStraightLine = true;
			m_HorzMinLength = new PixIpDistance("1/2\"");
			m_VertMinLength = new PixIpDistance("1/2\"");
			m_HorzMaxGap = new PixIpDistance("1/100\"");
			m_VertMaxGap = new PixIpDistance("1/100\"");
			m_HorzCurvature = 33;
			m_VertCurvature = 33;

			PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
		}

		//
		// Settings accessors and mutators
		//

		/// \~
		/// <summary>
		/// Specifies, what action the filter is required to perform.
		/// "Remove Lines": Removes lines. Do not reconnect the joints.
		/// "Reconnect and Smooth": Do not remove lines. 
		/// Reconnects the text and smooths edges of letters those cross the lines.
		/// "Reconnect and Remove": Removes the lines and reconnects the text.
		/// "Filter Only": Tunes the settings and view the result. Do not modify the image.
		/// <summary>Default value: [RemoveLines]
		public BinaryLineRemovalMode Mode
		{
			get
			{
				Lock();
				try
				{
					return m_Mode;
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
					// The mode is stored without validation.
					m_Mode = value;
				}
				finally
				{
					Unlock();
				}
			}
		}
		/// \~
		/// <summary>
		/// Enables/disables the processing of horizontal lines.
		/// <summary>Default value: TRUE
		public bool HorzEnable
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				Lock();
				try
				{
					return m_HorzEnable;
				}
				finally
				{
					Unlock();
				}
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				Lock();
				try
				{
					// Only the flag is stored here; how it is passed on is handled by the native
					// run.
					m_HorzEnable = value;
				}
				finally
				{
					Unlock();
				}
			}
		}
		/// \~
		/// <summary>
		/// Enables/disables the processing of vertical lines.
		/// <summary>Default value: TRUE
		public bool VertEnable
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				Lock();
				try
				{
					return m_VertEnable;
				}
				finally
				{
					Unlock();
				}
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				Lock();
				try
				{
					m_VertEnable = value;
				}
				finally
				{
					Unlock();
				}
			}
		}
		/// \~
		/// <summary>
		/// Specifies, whether the line is required to be straight.
		/// <summary>Default value: TRUE
		public bool HorzStraightLine
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				Lock();
				try
				{
					return m_HorzStraightLine;
				}
				finally
				{
					Unlock();
				}
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				Lock();
				try
				{
					m_HorzStraightLine = value;
				}
				finally
				{
					Unlock();
				}
			}
		}
		/// \~
		/// <summary>
		/// Specifies, whether the line is required to be straight.
		/// <summary>Default value: TRUE
		public bool VertStraightLine
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				Lock();
				try
				{
					return m_VertStraightLine;
				}
				finally
				{
					Unlock();
				}
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				Lock();
				try
				{
					m_VertStraightLine = value;
				}
				finally
				{
					Unlock();
				}
			}
		}
		/// \~
		/// <summary>
		/// Shortest horizontal line length.
		/// <summary>Default value: 1/2"
		public PixIpDistance HorzMinLength
		{
			get
			{
				Lock();
				try
				{
					return m_HorzMinLength;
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
					// Minimum lengths must be strictly positive, and the message names the setting
					// that was rejected.
					if (value.GetValue() <= 0)
						throw new ArgumentOutOfRangeException("The minimum length of horizontal lines");
					m_HorzMinLength = value;
				}
				finally
				{
					Unlock();
				}
			}
		}
		/// \~
		/// <summary>
		/// Shortest vertical line length.
		/// <summary>Default value: 1/2"
		public PixIpDistance VertMinLength
		{
			get
			{
				Lock();
				try
				{
					return m_VertMinLength;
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
					// Same strictly positive rule as HorzMinLength.
					if (value.GetValue() <= 0)
						throw new ArgumentOutOfRangeException("The minimum length of vertical lines");
					m_VertMinLength = value;
				}
				finally
				{
					Unlock();
				}
			}
		}
		/// \~
		/// <summary>
		/// Maximum gap between neighbor pixels.
		/// <summary>Default value: 1/100"
		public PixIpDistance HorzMaxGap
		{
			get
			{
				Lock();
				try
				{
					return m_HorzMaxGap;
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
					// A zero gap is allowed; only negative values are rejected.
					if (value.GetValue() < 0)
						throw new ArgumentOutOfRangeException();
					m_HorzMaxGap = value;
				}
				finally
				{
					Unlock();
				}
			}
		}
		/// \~
		/// <summary>
		/// Maximum gap between neighbor pixels.
		/// <summary>Default value: 1/100"
		public PixIpDistance VertMaxGap
		{
			get
			{
				Lock();
				try
				{
					return m_VertMaxGap;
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
					// Same rule as HorzMaxGap, so zero is allowed.
					if (value.GetValue() < 0)
						throw new ArgumentOutOfRangeException();
					m_VertMaxGap = value;
				}
				finally
				{
					Unlock();
				}
			}
		}
		/// \~
		/// <summary>
		/// Amount of deviation fron an arrow-straight line. In percent.
		/// <summary>Default value: 33
		public int HorzCurvature
		{
			get
			{
				Lock();
				try
				{
					return m_HorzCurvature;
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
					// Curvature is a percentage from 0 to 100 inclusive, and values outside that
					// range are rejected without changing the stored value.
					if (value >= 0 && value <= 100)
						m_HorzCurvature = value;
					else
						throw new ArgumentOutOfRangeException();
				}
				finally
				{
					Unlock();
				}
			}
		}
		/// \~
		/// <summary>
		/// Amount of deviation fron an arrow-straight line. In percent.
		/// <summary>Default value: 33
		public int VertCurvature
		{
			get
			{
				Lock();
				try
				{
					return m_VertCurvature;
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
					// Same 0 to 100 range as HorzCurvature.
					if (value >= 0 && value <= 100)
						m_VertCurvature = value;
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
				// The copy is made under the lock so the eleven settings stay consistent.
				return new BinaryLineRemoval(this);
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

		private BinaryLineRemovalMode m_Mode;
		private bool m_HorzEnable;
		private bool m_VertEnable;
		private bool m_HorzStraightLine;
		private bool m_VertStraightLine;
		private PixIpDistance m_HorzMinLength;
		private PixIpDistance m_VertMinLength;
		private PixIpDistance m_HorzMaxGap;
		private PixIpDistance m_VertMaxGap;
		private int m_HorzCurvature;
		private int m_VertCurvature;
		private void InliteFilterRun(InliteImage sourceImage, int pageHandle, PixIpResult filterResult)
		{
			// The helper is created per run and reads this filter's settings.
			BinaryLineRemovalImpl impl = new BinaryLineRemovalImpl(this);
			impl.RunFilter(sourceImage, pageHandle, filterResult);
		}

	}
}
