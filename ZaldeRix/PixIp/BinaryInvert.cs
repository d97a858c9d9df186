using System;
using System.Runtime.InteropServices;
using ZaldeRix.Data;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// \~
	/// <summary>
	/// Inverts 1-bit images, supporting both foreground and background.
	/// <br></br>
	/// <b>BinaryInvert</b>methods and properties:
	/// <dl><dt>
	///		<dl>
			///		<dt></dt>
					///			<dd><i>[ctor]</i><i>[public]</i> <i>BinaryInvert()</i></dd>
					///			<dd><i>[ctor]</i><i>[internal]</i> <i>BinaryInvert(BinaryInvert)</i></dd>
					///			<dd><i>[meth]</i><i>[internal]</i><i>[sealed]</i> <i>InliteImage Run(InliteImage, PixIpResult, Bool)</i></dd>
					///			<dd><i>[meth]</i><i>[public]</i><i>[sealed]</i> <i>PixIpFilter Clone()</i></dd>
					///			<dd><i>[meth]</i><i>[internal]</i><i>[sealed]</i> <i>Bool CanProcessColorFormat(ColorFormat)</i></dd>
					///			<dd><i>[meth]</i><i>[internal]</i><i>[sealed]</i> <i>ColorFormat GetPreferredColorFormat(ColorFormat)</i></dd>
					///			<dd><i>[get]</i><i>[internal]</i><i>[override]</i> <i>Type UsedImageType</i></dd>
					///		</dl>
				///	</dt>
			///</dl>
	/// </summary>
	/// Bitonal images may have white on black, that is, black background and white foreground, and, vice versa, that is, white background and black foreground. 
	/// Some OCR engine requires the background to be white, therefore, the black on white version will have to be created.
	/// <b>BinaryInvert</b> inverts any legit 1 bit image.
	/// <example><code>
	/// //=======================
	/// // @BinaryInvert_Sample()
	/// //=======================
	/// private void @BinaryInvert_Sample()
	/// {	BinaryInvert@^ BinaryInvert1= new BinaryInvert();
	/// 	Filter_1(BinaryInvert1);
	/// }
	/// </code></example>
	/// </summary>
	[Serializable]
	[PixIpFilterAttribute("BinaryInvert", PixIpPermissions.Flags.Standard)]
	public sealed class BinaryInvert : PixIpFilter
	{
		//
		// Standard [ctor] taking PixIpFilter
		//

		internal BinaryInvert(BinaryInvert other)
			: base(other)
		{
			// No settings to copy; only the base state and the permission check apply.
			PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
		}
		//
		// Explicit [ctor]
		//

		public BinaryInvert()
		{
			// Inversion has no settings, so construction only checks permission.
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
			// Locking here matches the other filters even though this one has no settings of its
			// own.
			Lock();
			try
			{
				return new BinaryInvert(this);
			}
			finally
			{
				Unlock();
			}
		}

		[return: MarshalAs(UnmanagedType.U1)]
		internal sealed override bool CanProcessColorFormat(ColorFormat colorFormat)
		{
			// Only 1-bit, single-sample Black0 pages are accepted; the inversion itself takes no
			// parameters.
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

		private void InliteFilterRun(InliteImage sourceImage, int pageHandle, PixIpResult filterResult)
		{
			// A negative native result is raised as a filter exception named after this filter.
			if (PixIpLib.IRI_ImageInvert(pageHandle) < 0)
				throw new PixFilterException(this.Name);
            // Keeps the filter reachable until the native call has returned.
            GC.KeepAlive(this);

        }
	}
}
