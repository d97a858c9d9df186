using System;
using System.Security;
using System.Security.Permissions;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// An image processing filter that skeletonizes single-bit images.
	/// </summary>
#if SIGNED
	[StrongNameIdentityPermissionAttribute(SecurityAction.LinkDemand, PublicKey = PixSupport.ZaldeRix.Key.PublicKey)]
#endif // SIGNED
	[Serializable]
	[PixIpFilter("BinarySkeleton", PixIpPermissions.Flags.Standard)]
	public sealed class BinarySkeleton
		: PixIpFilter
	{
		#region Initialization and cleanup

		internal BinarySkeleton(BinarySkeleton other)
			: base(other)
		{
			PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BinarySkeleton"/> class.
		/// </summary>
		public BinarySkeleton()
		{
			PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
		}

		#endregion

		#region Run

		internal override sealed InliteImage Run(InliteImage inliteImage, PixIpResult filterResult, bool allowModify)
		{
			InliteFilter inliteFilter = new InliteFilter(this, new InliteFilter.InliteFilterRun(InliteFilterRun));
			return inliteFilter.Run(inliteImage, filterResult, allowModify);
		}

		#endregion

		#region Clone

		/// <summary>
		/// Creates an exact copy of this object.
		/// </summary>
		/// <returns>the copy</returns>
		public override sealed PixIpFilter Clone()
		{
			Lock();
			PixIpFilter clone;
			try
			{
				clone = new BinarySkeleton(this);
			}
			finally
			{
				Unlock();
			}
			return clone;
		}

		#endregion

		#region Overridden types and members

		internal override sealed bool CanProcessColorFormat(ColorFormat colorFormat)
		{
			return colorFormat.BitsPerSample == 1
				&& colorFormat.SamplesPerPixel == 1
				&& colorFormat.Photometric == PixPhotometric.White0;
		}

		internal override sealed ColorFormat GetPreferredColorFormat(ColorFormat colorFormat)
		{
			ColorFormat preferredColorFormat = new ColorFormat(1, 1, PixPhotometric.White0);
			return preferredColorFormat;
		}

		internal override Type UsedImageType
		{
			get { return typeof(InliteImage); }
		}

		#endregion

		#region Run helper functions

		private void InliteFilterRun(InliteImage sourceImage, int pageHandle, PixIpResult filterResult)
		{
			if (PixIpLib.IRI_ImageMorphology(pageHandle, 4, 1, 3) < 0)
				throw new PixFilterException(Name);
			GC.KeepAlive(this);
		}

		#endregion
	}

}
