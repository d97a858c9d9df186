using System;
using System.Runtime.InteropServices;
using ZaldeRix.Data;
using ZaldeRix;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// \~
	/// <summary>
	/// Performs halftone background removal.
	/// <br></br>
	/// <b>BinaryHalftoneRemoval</b>methods and properties:
	/// <dl><dt>
	///		<dl>
			///		<dt></dt>
					///			<dd><i>[ctor]</i><i>[public]</i> <i>BinaryHalftoneRemoval()</i></dd>
					///			<dd><i>[ctor]</i><i>[internal]</i> <i>BinaryHalftoneRemoval(BinaryHalftoneRemoval)</i></dd>
					///			<dd><i>[meth]</i><i>[internal]</i><i>[sealed]</i> <i>InliteImage Run(InliteImage, PixIpResult, Bool)</i></dd>
					///			<dd><i>[meth]</i><i>[public]</i><i>[sealed]</i> <i>PixIpFilter Clone()</i></dd>
					///			<dd><i>[meth]</i><i>[internal]</i><i>[sealed]</i> <i>Bool CanProcessColorFormat(ColorFormat)</i></dd>
					///			<dd><i>[meth]</i><i>[internal]</i><i>[sealed]</i> <i>ColorFormat GetPreferredColorFormat(ColorFormat)</i></dd>
					///			<dd><i>[get]</i><i>[internal]</i><i>[override]</i> <i>Type UsedImageType</i></dd>
					///		</dl>
				///	</dt>
			///</dl>
	/// </summary>
	/// Halftone is a pattern of characteristic dots scattered over an area. 
	/// Binarizing with adaptive or global threshold does not remove halftoning.<br></br>
	/// The filter determines the dominant frequency and distinctive features and then removes pattern resides on the image <b>background</b>.<br></br>
	/// <b>BinaryHalftoneRemovall</b> uses the following limitations: 
	/// satisfactory results may be expected for the documents containing less than a half-tone background area.
	/// <example><code>
	/// //======================
	/// // @Filter_Sample()
	/// //======================
	/// private void Filter_Sample()
	/// {
	/// 	BinaryHalftoneRemoval@^ BinaryHalftoneRemoval1 = new BinaryHalftoneRemoval();
	/// 
	/// 	PixColor@^ Color1= new PixColor(0, PixPhotometric.White0);
	/// 	BinaryBorderRemoval@^ BinaryBorderRemoval1 = new BinaryBorderRemoval();
	/// 	BinaryBorderRemoval1.Top= 0.0;
	/// 	BinaryBorderRemoval1.Bottom= 0.0;
	/// 	BinaryBorderRemoval1.Left= 0.0;
	/// 	BinaryBorderRemoval1.Right= 0.05;
	/// 	BinaryBorderRemoval1.NoisePercent= 90;
	/// 	BinaryBorderRemoval1.BackColor= Color1;
	/// 	
	/// 	Filter_1(BinaryBorderRemoval1);
	/// 	
	/// 	//Binary halftone removal
	/// 	BinaryHalftoneRemoval1 = new BinaryHalftoneRemoval();
	/// 	Filter_1(BinaryHalftoneRemoval1);
	/// }
	/// </code></example>
	/// </summary>
	[Serializable]
	[PixIpFilterAttribute("BinaryHalftoneRemoval", PixIpPermissions.Flags.Standard)]
	public sealed class BinaryHalftoneRemoval : PixIpFilter
	{
		//
		// Standard [ctor] taking PixIpFilter
		//

		internal BinaryHalftoneRemoval(BinaryHalftoneRemoval other)
			: base(other)
		{
			// No settings to copy; only the base state and the permission check apply.
			PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
		}
		//
		// Explicit [ctor]
		//

		public BinaryHalftoneRemoval()
		{
			// This filter has no settings, so construction only checks permission.
			PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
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
			// Unlike the other filters, Clone does not lock, as there are no settings of its own
			// to snapshot.
			return new BinaryHalftoneRemoval(this);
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
			// The preferred format is always 1-bit Black0, whatever the input format.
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

		private unsafe void InliteFilterRun(InliteImage sourceImage, int pageHandle, PixIpResult filterResult)
		{
			// The final argument is always zero; a negative return means the native call failed.
			if (PixIpLib.IRI_RemoveHalftone(pageHandle, 0L) < 0)
				throw new PixFilterException(this.Name);
            // Keeps this filter alive until the native call has completed.
            GC.KeepAlive(this);

        }
	}
}
