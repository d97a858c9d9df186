using System;
using System.Runtime.InteropServices;
using ZaldeRix.Data;
using ZaldeRix;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// \~
	/// <summary>
	/// Performs erosion to fill broken areas, reduces horizontal and vertical lines that directly intersect with characters.<br></br>
	/// <b>BinaryErosion</b>methods and properties:
	/// <dl><dt>
	///		<dl>
			///		<dt></dt>
					///			<dd><i>[ctor]</i><i>[public]</i> <i>BinaryErosion()</i></dd>
					///			<dd><i>[ctor]</i><i>[internal]</i> <i>BinaryErosion(BinaryErosion)</i></dd>
					///			<dd><i>[get]</i><i>[public]</i> <i>property Direction</i></dd>
					///			<dd><i>[set]</i><i>[public]</i> <i>property Direction</i></dd>
					///			<dd><i>[get]</i><i>[public]</i> <i>property Amount</i></dd>
					///			<dd><i>[set]</i><i>[public]</i> <i>property Amount</i></dd>
					///			<dd><i>[meth]</i><i>[internal]</i><i>[sealed]</i> <i>InliteImage Run(InliteImage, PixIpResult, Bool)</i></dd>
					///			<dd><i>[meth]</i><i>[public]</i><i>[sealed]</i> <i>PixIpFilter Clone()</i></dd>
					///			<dd><i>[meth]</i><i>[internal]</i><i>[sealed]</i> <i>Bool CanProcessColorFormat(ColorFormat)</i></dd>
					///			<dd><i>[meth]</i><i>[internal]</i><i>[sealed]</i> <i>ColorFormat GetPreferredColorFormat(ColorFormat)</i></dd>
					///			<dd><i>[get]</i><i>[internal]</i><i>[override]</i> <i>Type UsedImageType</i></dd>
					///		</dl>
				///	</dt>
			///</dl>
	/// </summary>
	/// Binary erosion smoothes the letters within captures text, providing a better documents processing, OCR, and archiving.<br></br>
	/// Erosion of the image using the 8-connection rule while preserveing fair amout of such structural elements like serifs, junctions, and halftone lines.
	/// Use <b>BinaryErosion</b> with the following pseudo-code:
	/// <example><code>
	/// //==========================
	/// // @BinaryErosion_Sample()
	/// //==========================
	/// private void @BinaryErosion_Sample()
	/// {	PixFileStream@ PixFileStream1 = new PixFileStream("Image1.Tif", FileAccess.Read, FileShare.Read);
	/// 	InliteImage@^ Image1 = new InliteImage(); 
	/// 	PixColorFormat@^ PixColorFormat1 = new PixColorFormat(1, 1, PixPhotometric.Black0);
	/// 	Image1.LoadImage(PixFileStream1, PixLoadOptions.Recommended, PixColorFormat1);
	/// 	
	/// 	BinaryErosion BinaryErosion1= new BinaryErosion();
	/// 	BinaryErosion1.Amount= 2;
	/// 	BinaryErosion1.Direction= BinaryErosion.EroseDirection.Vertical;
	/// 	RunFilter(BinaryErosion1, Image1);
	/// }
	/// </code></example>
	/// </summary>
	[Serializable]
	[PixIpFilterAttribute("BinaryErosion", PixIpPermissions.Flags.Standard)]
	public sealed class BinaryErosion : PixIpFilter
	{

		//
		// Standard [ctor] taking PixIpFilter
		//

		internal BinaryErosion(BinaryErosion other)
			: base(other)
		{
			// Copies only the settings; the base constructor copies the shared filter state.
			m_Direction = other.m_Direction;
			m_Amount = other.m_Amount;

			// The permission check runs on copies as well, so a clone cannot bypass it.
			PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
		}

		//
		// [ctor] All public fields initialized
		//

		public BinaryErosion()
		{
			PixIpPermissions.Check(PixIpPermissions.Flags.Standard);

			// The default is a flags combination, so erosion runs along both horizontals and
			// verticals.
			m_Direction = EroseDirection.Horizontal | EroseDirection.Vertical;
			m_Amount = 1;
		}

		//
		// Settings accessors and mutators
		//

		/// <summary>
		/// \~
		/// <summary>
		/// Determines to consider horizontal, vertical, and diagonal neighbours of pixel.
		/// <summary>Default value: Horizontal or Vertical
		public EroseDirection Direction
		{
			get
			{
				Lock();
				try
				{
					return m_Direction;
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
					// Any combination of flags is accepted here without validation, including
					// None.
					m_Direction = value;
				}
				finally
				{
					Unlock();
				}
			}
		}
		/// <summary>
		/// \~
		/// <summary>
		/// Defines number of passes through the image.
		/// <summary>Default value: 1
		public int Amount
		{
			get
			{
				Lock();
				try
				{
					return m_Amount;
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
					// Zero is accepted and only negative pass counts are rejected.
					if (value < 0) throw new ArgumentOutOfRangeException();
					m_Amount = value;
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
			// Clone holds the lock so the copied settings form one consistent snapshot.
			Lock();
			try
			{
				return new BinaryErosion(this);
			}
			finally
			{
				Unlock();
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal sealed override bool CanProcessColorFormat(ColorFormat colorFormat)
		{
			// Only 1-bit, single-sample pages with Black0 photometric are accepted.
			if (colorFormat.BitsPerSample == 1 && colorFormat.SamplesPerPixel == 1 && colorFormat.Photometric == PixPhotometric.Black0)
				return true;
			return false;
		}

		internal sealed override ColorFormat GetPreferredColorFormat(ColorFormat colorFormat)
		{
			// The input format is ignored; the filter always asks for a 1-bit Black0 page.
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

		[Flags]
		public enum EroseDirection : int
		{
			/// \~
			/// <summary>No erosion (filter is ignored).
			None = 0x00,

			/// \~
			/// <summary>Erodes along horizontals.
			Horizontal = 0x01,

			/// \~
			/// <summary>Erodes along verticals.
			Vertical = 0x02,

			/// \~
			/// <summary>Erodes along diagonals.
			Diagonal = 0x04,
		}
		private EroseDirection m_Direction;
		private int m_Amount;

		private void InliteFilterRun(InliteImage sourceImage, int pageHandle, PixIpResult filterResult)
		{
			// The property getters take the lock, so the values are read under it; a negative
			// native result is raised as a filter exception.
			if (PixIpLib.IRI_ImageMorphology(pageHandle, 2, Amount, (int)Direction) < 0)
				throw new PixFilterException(this.Name);
            // Keeps this filter reachable until the native call has returned.
            GC.KeepAlive(this);

        }

	}
}
