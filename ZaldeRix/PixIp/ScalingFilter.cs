using System;
using System.Runtime.InteropServices;
using ZaldeRix.PixCore;
using ZaldeRix.PixImaging;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// The scaling mode.
	/// </summary>
	public enum ScalingMode
	{
		/// <summary>
		/// Image stretches to specified size while aspect ratio is preserved.
		/// </summary>
		ScaleToSize = 0,
		/// <summary>
		/// Scale image to the specified resolution.
		/// </summary>
		ScaleToResolution = 1,
		/// <summary>
		/// Scale image one coefficent.
		/// </summary>
		ScaleWithCoefficient = 2,
		/// <summary>
		/// Make the image alignment X and Y.
		/// </summary>
		ResolutionAlignment = 3,
		/// <summary>
		/// Change resolution without scaling.
		/// </summary>
		ChangeResolution = 4,
		ResAlign = ResolutionAlignment,
		FitPage = ScaleToSize
	}; // ScalingMode

	/// <summary>
	/// The ScalingFilter class defines the attributes of scaling filter.
	/// </summary>
	[Serializable]
	[PixIpFilterAttribute("ScalingFilter", PixIpPermissions.Flags.Standard)]
	public sealed class ScalingFilter : PixIpFilter
	{
		// Member variables
		private ScalingMode m_Mode;
		private PixIpDistance m_PageHeight;
		private PixIpDistance m_PageWidth;
		private float m_ScaleFactor;
		private int m_PageResolution;
		private bool m_Smoothing;
		// Constructor
		internal ScalingFilter(ScalingFilter other)
			: base(other)
		{
			m_Mode = other.m_Mode;
			m_PageHeight = other.m_PageHeight;
			m_PageWidth = other.m_PageWidth;
			m_ScaleFactor = other.m_ScaleFactor;
			m_PageResolution = other.m_PageResolution;
			m_Smoothing = other.m_Smoothing;

			// Cloning also checks the licence, so an unlicensed process cannot get a working copy
			// of a filter.
			PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
		} // ScalingFilter

		/// <summary>
		/// Constructor
		/// </summary>
		public ScalingFilter()
		{
			m_Mode = ScalingMode.ScaleToSize;
			// The default page is 8 1/2 by 11 inches at 300 dpi, with a factor of 1 and smoothing
			// on.
			m_PageHeight = new PixIpDistance(@"11""");
			m_PageWidth = new PixIpDistance(@"8 1/2""");
			m_ScaleFactor = 1.0f;
			m_PageResolution = 300;
			m_Smoothing = true;

			PixIpPermissions.Check(PixIpPermissions.Flags.Standard);
		} // ScalingFilter


		/// <summary>
		/// Gets or sets mode for scaling filter.
		/// </summary>
		public ScalingMode Mode
		{
			get
			{
				Lock();

				ScalingMode mode;
				try
				{
					mode = m_Mode;
				}
				finally
				{
					Unlock();
				} // try-catch

				return mode;
			} // get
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
				} // try-catch
			} // set
		} // Mode

		/// <summary>
		/// The page hieght for 'ScaleToSize' mode.
		/// </summary>
		public PixIpDistance PageHeight
		{
			get
			{
				Lock();

				PixIpDistance pageHeight;
				try
				{
					pageHeight = m_PageHeight;
				}
				finally
				{
					Unlock();
				} // try-catch

				return pageHeight;
			} // get
			set
			{
				Lock();

				try
				{
					// Zero and negative sizes are rejected. Later, in ScaleToSize, these sizes
					// become divisors for the scale coefficients.
					if (value.GetValue() <= 0.0)
					{
						throw new ArgumentOutOfRangeException();
					}

					m_PageHeight = value;
				}
				finally
				{
					Unlock();
				} // try-catch
			} // set
		} // PageHeight

		/// <summary>
		/// The page width for 'ScaleToSize' mode.
		/// </summary>
		public PixIpDistance PageWidth
		{
			get
			{
				Lock();

				PixIpDistance pageWidth;
				try
				{
					pageWidth = m_PageWidth;
				}
				finally
				{
					Unlock();
				} // try-catch

				return pageWidth;
			} // get
			set
			{
				Lock();

				try
				{
					if (value.GetValue() <= 0.0)
					{
						throw new ArgumentOutOfRangeException();
					}

					m_PageWidth = value;
				}
				finally
				{
					Unlock();
				} // try-catch
			} // set
		} // PageWidth

		/// <summary>
		/// The scaling factor in the range from 0 to +Inf.
		/// </summary>
		public float ScaleFactor
		{
			get
			{
				Lock();

				float scaleFactor;
				try
				{
					scaleFactor = m_ScaleFactor;
				}
				finally
				{
					Unlock();
				} // try-catch

				return scaleFactor;
			} // get

			set
			{
				Lock();

				try
				{
					// Zero would collapse the image and a negative factor would flip it, so only
					// positive factors are accepted. NaN compares false and is not caught here.
					if (value <= 0)
					{
						throw new ArgumentOutOfRangeException();
					}

					m_ScaleFactor = value;
				}
				finally
				{
					Unlock();
				} // try-catch
			} // set
		} // ScaleFactor

		/// <summary>
		/// The scaling resolution, e.g. 600 for 'ScalingToResolution' mode.
		/// </summary>
		public int PageResolution
		{
			get
			{
				Lock();

				int scalingResolution;
				try
				{
					scalingResolution = m_PageResolution;
				}
				finally
				{
					Unlock();
				} // try-catch

				return scalingResolution;
			} // get
			set
			{
				Lock();

				try
				{
					// Values of zero or below are rejected, because the resolution is written into
					// the image tags and used as a scale ratio.
					if (value <= 0)
					{
						throw new ArgumentOutOfRangeException();
					}
					m_PageResolution = value;
				}
				finally
				{
					Unlock();
				} // try-catch
			} // set
		} // ScalingResolution

		/// <summary>
		/// Antialiasing for ColorScaldingFilter
		/// </summary>
		public bool Smoothing
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				Lock();

				bool smoothing;
				try
				{
					smoothing = m_Smoothing;
				}
				finally
				{
					Unlock();
				} // try-catch

				return smoothing;
			} // get
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				Lock();

				try
				{
					m_Smoothing = value;
				}
				finally
				{
					Unlock();
				} // try-catch
			} // set
		} // Smoothing

		/// <summary>
		/// Sets the region to use for filtering.
		/// </summary>
		public override PixIpRegion Region
		{
			set
			{
				// Regions cannot be set: scaling always works on the whole page. The getter is
				// still inherited and returns the region that is already stored.
				throw new NotSupportedException(PixIpStrings.String("FilterDoesnotSupportRegions"));
			}
		} // Region

		/// <summary>
		/// Clones the filter.
		/// </summary>
		public sealed override PixIpFilter Clone()
		{
			Lock();

			PixIpFilter filter;
			try
			{
				filter = new ScalingFilter(this);
			}
			finally
			{
				Unlock();
			} // try-catch

			return filter;
		} // Clone

		/// <summary>
		/// Run scaling filter
		/// </summary>
		internal sealed override IPixIpImage RunFilter(PixIpImage srcImage, PixIpResult filterResult)
		{
			// Ignores the base dispatch on UsedImageType and the shared PixM lock; all the work is
			// delegated by mode to the color implementation.
			ScalingImpl scalingImpl = (ScalingImpl)new ColorScalingImpl(this);
			return scalingImpl.RunFilter(srcImage, filterResult);
		} // RunFilter

		/// <summary>
		/// This method defines what PixIpImage, will proceded by ImpFilter
		/// </summary>
		internal override Type UsedImageType
		{
			get { return typeof(PixmImage); }
		} // UsedImageType

		/// <summary>
		/// Check, if filter can prosess image in specific color format.
		/// </summary>
		/// <param name="colorFormat">ColorFormat in which image will be passed to filter</param>
		/// <returns>always true - ColorScalingFilter.</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		internal sealed override bool CanProcessColorFormat(ColorFormat colorFormat)
		{
			return true;
		} // CanProcessColorFormat

		/// <summary>
		/// Depending on defined image color format, describe what
		/// PixIpImage format, filter can process.
		/// </summary>
		/// <param name="colorFormat">ColorFormat in which image will be passed to filter</param>
		/// <returns>ColorFormat in wich filter must recieve image.</returns>
		internal sealed override ColorFormat GetPreferredColorFormat(ColorFormat colorFormat)
		{
			return colorFormat;
		} // GetPreferredColorFormat
	}; // ScalingFilter
} // namespace ZaldeRix.PixIp

internal abstract class ScalingImpl
{
	private ZaldeRix.PixIp.ScalingFilter m_Filter;

	/// <summary>
	/// Scale image to specified size.
	/// </summary>
	protected abstract ZaldeRix.PixIp.IPixIpImage DoScaleToSize(ZaldeRix.PixIp.PixIpImage srcImage, ZaldeRix.PixIp.PixIpResult filterResult);

	/// <summary>
	/// Scale image to specified resolution.
	/// </summary>
	protected abstract ZaldeRix.PixIp.IPixIpImage DoScaleToResolution(ZaldeRix.PixIp.PixIpImage srcImage, ZaldeRix.PixIp.PixIpResult filterResult);

	/// <summary>
	/// Scale image with specified coefficient.
	/// </summary>
	protected abstract ZaldeRix.PixIp.IPixIpImage DoScaleWithCoefficient(ZaldeRix.PixIp.PixIpImage srcImage, ZaldeRix.PixIp.PixIpResult filterResult);

	/// <summary>
	/// Scale image to max resolution.
	/// </summary>
	protected abstract ZaldeRix.PixIp.IPixIpImage DoResolutionAlignment(ZaldeRix.PixIp.PixIpImage srcImage, ZaldeRix.PixIp.PixIpResult filterResult);

	/// <summary>
	/// Change resolution.
	/// </summary>
	protected abstract ZaldeRix.PixIp.IPixIpImage DoChangeResolution(ZaldeRix.PixIp.PixIpImage srcImage, ZaldeRix.PixIp.PixIpResult filterResult);

	public ScalingImpl(ZaldeRix.PixIp.ScalingFilter filter)
	{
		m_Filter = filter;
	} // ScalingImpl

	/// <summary>
	/// Filter of ScalingImpl
	/// </summary>
	public ZaldeRix.PixIp.ScalingFilter GetFilter()
	{
		return m_Filter;
	} // GetFilter

	/// <summary>
	/// Run scaling of PixIpImage
	/// </summary>
	/// <param name="srcImage">Image to process</param>
	/// <param name="filterResult">Filter results</param>
	/// <returns>Scaling result</returns>
	/// <exception cref="ZaldeRix.PixIp.PixFilterException">if filter cant process given image</exception>
	public ZaldeRix.PixIp.IPixIpImage RunFilter(ZaldeRix.PixIp.PixIpImage srcImage, ZaldeRix.PixIp.PixIpResult filterResult)
	{
		ZaldeRix.PixIp.IPixIpImage resultImage;

		switch (m_Filter.Mode)
		{
			case ZaldeRix.PixIp.ScalingMode.ScaleToSize:
				resultImage = DoScaleToSize(srcImage, filterResult);
				break;
			case ZaldeRix.PixIp.ScalingMode.ScaleToResolution:
				resultImage = DoScaleToResolution(srcImage, filterResult);
				break;
			case ZaldeRix.PixIp.ScalingMode.ScaleWithCoefficient:
				resultImage = DoScaleWithCoefficient(srcImage, filterResult);
				break;
			case ZaldeRix.PixIp.ScalingMode.ResolutionAlignment:
				resultImage = DoResolutionAlignment(srcImage, filterResult);
				break;
			case ZaldeRix.PixIp.ScalingMode.ChangeResolution:
				resultImage = DoChangeResolution(srcImage, filterResult);
				break;

			// Reached only if Mode holds a value that is not declared in ScalingMode, for example
			// one set by a cast.
			default:
				throw new ZaldeRix.PixIp.PixFilterException(m_Filter.Name);
		};

		return resultImage;
	} // RunFilter
	#region Protected functionality
	/// <summary>
	/// Get PixmImage from PixIpImage
	/// </summary>
	/// <param name="srcImage">Image to process</param>
	protected static ZaldeRix.PixIp.PixmImage GetPixmImage(ZaldeRix.PixIp.PixIpImage srcImage)
	{
		return srcImage.GetImageForFilter(typeof(ZaldeRix.PixIp.PixmImage)) as ZaldeRix.PixIp.PixmImage;
	} // GetPixmImage

	/// <summary>
	/// Scale image with given filter parameters
	/// </summary>
	protected ZaldeRix.PixIp.PixmImage ScaleImage(
		ZaldeRix.PixIp.PixmImage pixmImage, float xScaleFactor, float yScaleFactor)
	{
		ZaldeRix.PixImaging.PixImageTransformer pixImageTransformer = new ZaldeRix.PixImaging.PixImageTransformer();
		ZaldeRix.PixImaging.Scaling scale = new ZaldeRix.PixImaging.Scaling(
			(Rational)xScaleFactor, (Rational)yScaleFactor, (m_Filter.Smoothing));
		pixImageTransformer.Scale = scale;

		// The transformer is applied to a clone, so the source image stays unchanged whatever
		// allowModify would say.
		ZaldeRix.PixIp.PixmImage retImage = new ZaldeRix.PixIp.PixmImage(pixmImage.InternalImage.Clone(pixImageTransformer), true);
		return retImage;
	} // ScaleImage
	/// <summary>
	/// Set resolution dpi information for the specified image.
	/// </summary>
	/// <param name="pixmImage">The image which will be updated by new information about
	/// resolution.</param>
	/// <param name="xResolution">The horizontal resolution, in dots per inch.</param>
	/// <param name="yResolution">The vertical resolution, in dots per inch.</param>
	protected void SetImageResolution(ZaldeRix.PixIp.PixmImage pixmImage, int xResolution, int yResolution)
	{
		ZaldeRix.PixCore.TagId horizontalTagId = ZaldeRix.PixCore.TagId.XResolution;
		ZaldeRix.PixCore.TagId verticalTagId = ZaldeRix.PixCore.TagId.YResolution;

		// Resolutions are stored as rational tag values packed into an int, and the horizontal and
		// vertical tags are written separately.
		Rational x = (Rational)xResolution;
		pixmImage.InternalImage.SetTag(new TagInt(horizontalTagId, Rational.RationalToPackInt(x)));
		Rational y = (Rational)yResolution;
		pixmImage.InternalImage.SetTag(new TagInt(verticalTagId, Rational.RationalToPackInt(y)));
	} // SetImageResolution

	#endregion Protected functionality
} // class ScalingImpl

internal class ColorScalingImpl : ScalingImpl
{
	public ColorScalingImpl(ZaldeRix.PixIp.ScalingFilter filter)
		: base(filter)
	{
	}

	#region Virtual impl functionality

	/// <summary>
	/// Scale image to specified size.
	/// </summary>
	protected override ZaldeRix.PixIp.IPixIpImage DoScaleToSize(ZaldeRix.PixIp.PixIpImage srcImage, ZaldeRix.PixIp.PixIpResult filterResult)
	{


		// The resolution is truncated to a whole dpi, so 299.7 becomes 299, both for the pixel
		// target and for the tag written afterwards.
		int hResolution = (int)(srcImage.GetSourceImage().XResolution);
		int vResolution = (int)(srcImage.GetSourceImage().YResolution);

		int w, h;
		{
			ZaldeRix.PixCore.Rational xResDpi = (ZaldeRix.PixCore.Rational)hResolution;
			w = GetFilter().PageWidth.ToPixels(xResDpi);
			ZaldeRix.PixCore.Rational yResDpi = (ZaldeRix.PixCore.Rational)vResolution;
			h = GetFilter().PageHeight.ToPixels(yResDpi);
		}

		float coefficientWidth = (float)w / (float)(srcImage.GetSourceImage().Width);
		float coefficientHeigth = (float)h / (float)(srcImage.GetSourceImage().Height);

		// The smaller ratio is used so the page fits inside the box with its proportions kept. A
		// 2550x3300 source aimed at 1275x3300 pixels gives min(0.5, 1.0) = 0.5 on both axes.
		float coefficent = Math.Min(coefficientWidth, coefficientHeigth);

		ZaldeRix.PixIp.PixmImage retImage = ScaleImage(ScalingImpl.GetPixmImage(srcImage), coefficent, coefficent);

		// The pixel count changes but the dpi stays the same, so the physical size of the page is
		// reduced.
		SetImageResolution(retImage, hResolution, vResolution);

		return retImage;
	} // DoScaleToSize

	/// <summary>
	/// Scale image to specified resolution.
	/// </summary>
	protected override ZaldeRix.PixIp.IPixIpImage DoScaleToResolution(ZaldeRix.PixIp.PixIpImage srcImage, ZaldeRix.PixIp.PixIpResult filterResult)
	{
		int newResolution = GetFilter().PageResolution;


		ZaldeRix.PixCore.Rational hRes = srcImage.GetSourceImage().XResolution;
		ZaldeRix.PixCore.Rational vRes = srcImage.GetSourceImage().YResolution;

		// Doubling 300 dpi to 600 gives a factor of 2.0, which keeps the physical size; a source
		// resolution of zero makes the factor infinite.
		float coefficientWidth = (float)newResolution / (float)((int)hRes);
		float coefficientHeigth = (float)newResolution / (float)((int)vRes);

		ZaldeRix.PixIp.PixmImage retImage = ScaleImage(ScalingImpl.GetPixmImage(srcImage), coefficientWidth, coefficientHeigth);

		SetImageResolution(retImage, newResolution, newResolution);

		return retImage;
	} // DoScaleToResolution

	/// <summary>
	/// Scale image with specified coefficient.
	/// </summary>
	protected override ZaldeRix.PixIp.IPixIpImage DoScaleWithCoefficient(ZaldeRix.PixIp.PixIpImage srcImage, ZaldeRix.PixIp.PixIpResult filterResult)
	{
		int hResolution = (int)(srcImage.GetSourceImage().XResolution);
		int vResolution = (int)(srcImage.GetSourceImage().YResolution);

		float factor = GetFilter().ScaleFactor;

		ZaldeRix.PixIp.PixmImage retImage = ScaleImage(ScalingImpl.GetPixmImage(srcImage), factor, factor);

		
        // The dpi is scaled by the same factor so the physical size stays the same: 300 dpi at 1.5
        // becomes 450 dpi.
        SetImageResolution(retImage, (int)Math.Round(hResolution * factor), (int)Math.Round(vResolution * factor));

		return retImage;
	} // DoScaleWithCoefficient

	/// <summary>
	/// Scale image to max resolution.
	/// </summary>
	protected override ZaldeRix.PixIp.IPixIpImage DoResolutionAlignment(ZaldeRix.PixIp.PixIpImage srcImage, ZaldeRix.PixIp.PixIpResult filterResult)
	{
		int hResolution = (int)(srcImage.GetSourceImage().XResolution);
		int vResolution = (int)(srcImage.GetSourceImage().YResolution);

		// Square pixels are left alone and give null, which callers have to read as "no change".
		if (hResolution != vResolution)
		{

			// The lower-resolution axis is upsampled to match the higher one, so 200x100 dpi
			// becomes 200x200 with a vertical factor of 2.
			int newResolution = Math.Max(hResolution, vResolution);


			float coefficientWidth = (float)newResolution / (float)(hResolution);
			float coefficientHeigth = (float)newResolution / (float)(vResolution);


			ZaldeRix.PixIp.PixmImage retImage = ScaleImage(ScalingImpl.GetPixmImage(srcImage), coefficientWidth, coefficientHeigth);

			SetImageResolution(retImage, newResolution, newResolution);

			return retImage;

		}

		return null;
	} // DoResolutionAlignment

	/// <summary>
	/// Change resolution.
	/// </summary>
	protected override ZaldeRix.PixIp.IPixIpImage DoChangeResolution(ZaldeRix.PixIp.PixIpImage srcImage, ZaldeRix.PixIp.PixIpResult filterResult)
	{
		int hResolution = (int)(srcImage.GetSourceImage().XResolution);
		int vResolution = (int)(srcImage.GetSourceImage().YResolution);

		int newResolution = GetFilter().PageResolution;

		// Null is returned when the image already has the target resolution on both axes.
		if (hResolution == newResolution && vResolution == newResolution)
			return null;

		// Only the tags change on the cloned copy. Pixel data is not resampled, so the physical
		// size changes.
		ZaldeRix.PixIp.PixmImage retImage = ScalingImpl.GetPixmImage(srcImage).Clone();

		SetImageResolution(retImage, newResolution, newResolution);

		return retImage;
	} // DoChangeResolution

	#endregion Virtual impl functionality

} //class ColorScalingImpl
