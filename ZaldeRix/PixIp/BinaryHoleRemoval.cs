using System;
using System.Runtime.InteropServices;
using ZaldeRix.Data;
using ZaldeRix;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// \~
	/// <summary>
	/// Remove small holes and gaps.
	/// <br></br>
	/// <b>BinaryHoleRemoval</b>methods and properties:
	/// <dl><dt>
	///		<dl>
			///		<dt></dt>
					///			<dd><i>[ctor]</i><i>[public]</i> <i>BinaryHoleRemoval()</i></dd>
					///			<dd><i>[ctor]</i><i>[internal]</i> <i>BinaryHoleRemoval(BinaryHoleRemoval)</i></dd>
					///			<dd><i>[get]</i><i>[public]</i> <i>property Top</i></dd>
					///			<dd><i>[set]</i><i>[public]</i> <i>property Top</i></dd>
					///			<dd><i>[get]</i><i>[public]</i> <i>property Bottom</i></dd>
					///			<dd><i>[set]</i><i>[public]</i> <i>property Bottom</i></dd>
					///			<dd><i>[get]</i><i>[public]</i> <i>property Left</i></dd>
					///			<dd><i>[set]</i><i>[public]</i> <i>property Left</i></dd>
					///			<dd><i>[get]</i><i>[public]</i> <i>property Right</i></dd>
					///			<dd><i>[set]</i><i>[public]</i> <i>property Right</i></dd>
					///			<dd><i>[get]</i><i>[public]</i> <i>property MinHoleSize</i></dd>
					///			<dd><i>[set]</i><i>[public]</i> <i>property MinHoleSize</i></dd>
					///			<dd><i>[get]</i><i>[public]</i> <i>property MaxHoleSize</i></dd>
					///			<dd><i>[set]</i><i>[public]</i> <i>property MaxHoleSize</i></dd>
					///			<dd><i>[meth]</i><i>[internal]</i><i>[sealed]</i> <i>InliteImage Run(InliteImage, PixIpResult, Bool)</i></dd>
					///			<dd><i>[meth]</i><i>[public]</i><i>[sealed]</i> <i>PixIpFilter Clone()</i></dd>
					///			<dd><i>[meth]</i><i>[internal]</i><i>[sealed]</i> <i>Bool CanProcessColorFormat(ColorFormat)</i></dd>
					///			<dd><i>[meth]</i><i>[internal]</i><i>[sealed]</i> <i>ColorFormat GetPreferredColorFormat(ColorFormat)</i></dd>
					///			<dd><i>[get]</i><i>[internal]</i><i>[override]</i> <i>Type UsedImageType</i></dd>
					///		</dl>
				///	</dt>
			///</dl>
	/// </summary>
	/// 
	/// <b>BinaryHoleRemoval Setup</b>:
	/// <table class="TblSpb_JVxLink"   border="1"  cellspacing="0" cellpadding="0"><thead>
		/// <tr>
		/// <th>Property/Incoming Type </th><th>XML tag and description</th>
		/// </tr>
	/// </thead>
			/// <tbody>
				///		<tr>
				///		<td>Top / Double</td>
				///		<td>
				///		<b>Hole Removal Top</b> Specify how far from the top in % to remove punch hole edges from the image.<br></br>
				///		0&lt;=Values&lt;=1.0<br></br>
				///		<b>Default value: 0.0</b>
				///		</td>
				///	</tr>
				///	<tr>
				///		<td>Bottom / Double</td>
				///		<td>
				///		<b>Hole Removal Bottom</b> Specify how far from the bottom in % to remove punch hole edges from the image.<br></br>
				///		0&lt;=Values&lt;=1.0<br></br>
				///		<b>Default value: 0.0</b>
				///		</td>
				///	</tr>
				///	<tr>
				///		<td>Left / Double</td>
				///		<td>
				///		<b>Hole Removal Left</b> Specify how far from the left in % to remove punch hole edges from the image.<br></br>
				///		0&lt;=Values&lt;=1.0<br></br>
				///		<b>Default value: 0.0</b>
				///		</td>
				///	</tr>
				///	<tr>
				///		<td>Right / Double</td>
				///		<td>
				///		<b>Hole Removal Right</b> Specify how far from the right in % to remove punch hole edges from the image.<br></br>
				///		0&lt;=Values&lt;=1.0<br></br>
				///		<b>Default value: 0.0</b>
				///		</td>
				///	</tr>
				///	<tr>
				///		<td>MinHoleSize / PixIpDistance</td>
				///		<td>
				///		<b>Hole Removal Minimal Hole Size</b>  the minimum hole size.<br></br>
				///		Value: String &gt;with units.<br></br>
				///		<b>Default value: "1/10\"".</b>
				///		</td>
				///	</tr>
				///	<tr>
				///		<td>MaxHoleSize / PixIpDistance</td>
				///		<td>
				///		<b>Hole Removal Maximum Hole Size</b> the Maximum hole size</br>
				///		<b>Default value: "1\"".</b>
				///		</td>
				///	</tr>
		/// </tbody>
	/// </table>
	/// <example><code>
	/// //===========================
	/// // @BinaryHoleRemoval_Sample()
	///	//===========================
	///	private void @BinaryHoleRemoval_Sample()
	/// {	
	/// 	PixIpResult@^ PixIpResult2 = new PixIpResult();
	/// 	PixFileStream@ PixFileStream1= new PixFileStream("c:/images/Image.tif", FileAccess.Read, FileShare.Read);
	/// 	InliteImage@^ Image1 = new InliteImage();
	/// 	PixColorFormat@^ PixColorFormat1= new PixColorFormat(1, 1, PixPhotometric.Black0);
	/// 	Image1.LoadImage(PixFileStream1, PixLoadOptions.Recommended, PixColorFormat1);
	/// 
	/// 	PixIpResult Run(PixIpFilter@ Filter, InliteImage@^ Image, InliteImage@ ParentImage);
    ///
	/// 	BinaryHoleRemoval@^ BinaryHoleRemoval1= new BinaryHoleRemoval();
	/// 	BinaryHoleRemoval1.MaxHoleSize=new PixIpDistance("4");
	/// 	FilteredImage1 = Run(BinaryHoleRemoval1, Image1, Image1);
	/// }
	/// </code></example>
	[Serializable]
	[PixIpFilterAttribute("BinaryHoleRemoval", PixIpPermissions.Flags.Standard)]
	public sealed class BinaryHoleRemoval : PixIpFilter
	{
		//
		// Standard [ctor] taking PixIpFilter
		//

		internal BinaryHoleRemoval(BinaryHoleRemoval other)
			: base(other)
		{
			// Both the distance objects and the edge fractions are copied straight from the other
			// filter.
			m_Top = other.m_Top;
			m_Bottom = other.m_Bottom;
			m_Left = other.m_Left;
			m_Right = other.m_Right;
			m_MinHoleSize = other.m_MinHoleSize;
			m_MaxHoleSize = other.m_MaxHoleSize;

			// Copies are permission-checked in the same way as new instances.
			PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
		}

		//
		// Explicit [ctor] setting default values
		//

		public BinaryHoleRemoval()
		{
			// The defaults look for holes from 1/10" to 1" anywhere on the page.
			m_Top = 0.0;
			m_Bottom = 0.0;
			m_Left = 0.0;
			m_Right = 0.0;
			m_MinHoleSize = new PixIpDistance("1/10\"");
			m_MaxHoleSize = new PixIpDistance("1\"");

			PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
		}

		//
		// Settings accessors and mutators
		//

		/// <summary>
		/// \~
		/// <summary>
		/// Ignore this percentage of the rectangle from the top.
		/// <summary>Default value: 0.0
		public double Top
		{
			get
			{
				Lock();
				try
				{
					return m_Top;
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
					// Edge values are fractions from 0 to 1; for example 0.05 means 5% of the page
					// from that edge.
					if (value < 0 || value > 1) throw new ArgumentOutOfRangeException();
					m_Top = value;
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
		/// Ignore this percentage of the rectangle from the bottom.
		/// <summary>Default value: 0.0
		public double Bottom
		{
			get
			{
				Lock();
				try
				{
					return m_Bottom;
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
					// Same 0 to 1 fraction range as Top.
					if (value < 0 || value > 1) throw new ArgumentOutOfRangeException();
					m_Bottom = value;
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
		/// Ignore this percentage of the rectangle from the left.
		/// <summary>Default value: 0.0
		public double Left
		{
			get
			{
				Lock();
				try
				{
					return m_Left;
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
					// Same 0 to 1 fraction range as Top.
					if (value < 0 || value > 1) throw new ArgumentOutOfRangeException();
					m_Left = value;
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
		/// Ignore this percentage of the rectangle from the right.
		/// <summary>Default value: 0.0
		public double Right
		{
			get
			{
				Lock();
				try
				{
					return m_Right;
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
					// Same 0 to 1 fraction range as Top.
					if (value < 0 || value > 1) throw new ArgumentOutOfRangeException();
					m_Right = value;
				}
				finally
				{
					Unlock();
				}
			}
		}
		/// \~
		/// <summary>
		/// Defines the mimimum hole size. 
		/// <summary>Default value: 1/10"
		public PixIpDistance MinHoleSize
		{
			get
			{
				Lock();
				try
				{
					return m_MinHoleSize;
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
					// A minimum of zero is allowed; only negative values are rejected.
					if (value.GetValue() < 0) throw new ArgumentOutOfRangeException();
					m_MinHoleSize = value;
				}
				finally
				{
					Unlock();
				}
			}
		}
		/// \~
		/// <summary>
		/// Defines the maximum hole size.
		/// <summary>Default value: 1"
		public PixIpDistance MaxHoleSize
		{
			get
			{
				Lock();
				try
				{
					return m_MaxHoleSize;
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
					// The maximum must be strictly positive, unlike the minimum; nothing checks it
					// against MinHoleSize.
					if (value.GetValue() <= 0) throw new ArgumentOutOfRangeException();
					m_MaxHoleSize = value;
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
				// The copy is made under the lock so all six settings come from the same state.
				return new BinaryHoleRemoval(this);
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

		private double m_Top;
		private double m_Bottom;
		private double m_Left;
		private double m_Right;
		private PixIpDistance m_MinHoleSize;
		private PixIpDistance m_MaxHoleSize;
		private void InliteFilterRun(InliteImage sourceImage, int pageHandle, PixIpResult filterResult)
		{
			// A new helper is created for each run and holds this filter for its settings and
			// name.
			BinaryHoleRemovalImpl impl = new BinaryHoleRemovalImpl(this);
			impl.RunFilter(sourceImage, pageHandle, filterResult);
		}

	}
}
