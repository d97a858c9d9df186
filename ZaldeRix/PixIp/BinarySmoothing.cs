using System;
using System.Security;
using System.Security.Permissions;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// An image processing filter that smooths single bit images.
	/// Smooth the image by removing intersecting lines which make a 45° turn at a corner. 
	/// Remove isolated foreground pixels and fill isolated background pixels.
	/// Remove bumps from diagonal and horizontal lines.
	/// Process flood fill. Process hole detection and fill.
	/// </summary>
#if SIGNED
	[StrongNameIdentityPermissionAttribute(SecurityAction.LinkDemand, PublicKey = PixSupport.ZaldeRix.Key.PublicKey)]
#endif // SIGNED
	[Serializable]
	[PixIpFilter("BinarySmoothing", PixIpPermissions.Flags.Standard)]
	public sealed class BinarySmoothing
		: PixIpFilter
	{
		/// <summary>
		/// Defines possible binary smoothing modes.
		/// </summary>
		[Flags]
		public enum BinarySmoothingMode
		{
			/// <summary>
			/// No smoothing.
			/// </summary>
			None = 0,

			/// <summary>
			/// Default smoothing.
			/// </summary>
			TrimFirst = 1,

			/// <summary>
			/// Wipes intersecting corners in black.
			/// </summary>
			CornerBlack = 2,

			/// <summary>
			/// Wipes intersecting corners in white.
			/// </summary>
			CornerWhite = 4,
		}

		#region Initialization and cleanup

		internal BinarySmoothing(BinarySmoothing other)
			: base(other)
		{
			m_Mode = other.m_Mode;
			PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BinarySmoothing"/> class.
		/// </summary>
		public BinarySmoothing()
		{
			PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
			m_Mode = BinarySmoothingMode.TrimFirst | BinarySmoothingMode.CornerBlack | BinarySmoothingMode.CornerWhite;			
		}

		#endregion

		public BinarySmoothingMode Mode
		{
			get
			{
				Lock();
				BinarySmoothingMode result;
				try
				{
					result = m_Mode;
				}
				finally
				{
					Unlock();
				}
				return result;
			}
			set
			{
				Lock();
				try
				{
					m_Mode = value;
				}
				finally
				{
					Unlock();
				}
			}
		}

		private BinarySmoothingMode m_Mode;

		internal override sealed InliteImage Run(InliteImage inliteImage, PixIpResult filterResult, bool allowModify)
		{
			InliteFilter inliteFilter = new InliteFilter(this, new InliteFilter.InliteFilterRun(InliteFilterRun));
			return inliteFilter.Run(inliteImage, filterResult, allowModify);
		}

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
				clone = new BinarySmoothing(this);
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
			if (PixIpLib.IRI_SmoothChar(pageHandle, (int)Mode) < 0)
				throw new PixFilterException(Name);
			GC.KeepAlive(this);
		}

		#endregion
	}

}
