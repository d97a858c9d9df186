using System;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// An image in one of the forms the filters work on (PixM, Inlite or DIB).
	/// </summary>
	internal interface IPixIpImage : IDisposable
	{
		/// <summary>
		/// Gets the width of the image in pixels.
		/// </summary>
		int Width { get; }

		/// <summary>
		/// Gets the height of the image in pixels.
		/// </summary>
		int Height { get; }

		/// <summary>
		/// Gets the samples per pixel of the image.
		/// </summary>
		int SamplesPerPixel { get; }

		/// <summary>
		/// Gets the bits per sample of the image.
		/// </summary>
		int BitsPerSample { get; }

		/// <summary>
		/// Gets the photometric interpretation of the image.
		/// </summary>
		PixPhotometric Photometric { get; }

		/// <summary>
		/// Gets the color format of the image.
		/// </summary>
		ColorFormat ColorFormat { get; }

		/// <summary>
		/// Gets the horizontal resolution in DPI.
		/// </summary>
		Rational XResolution { get; }

		/// <summary>
		/// Gets the vertical resolution in DPI.
		/// </summary>
		Rational YResolution { get; }

		/// <summary>
		/// Loads a driver that reads this image into a pipe.
		/// </summary>
		BaseIsisDriver LoadSourceDriver();

		/// <summary>
		/// Loads a driver that receives the output of a pipe into this image.
		/// </summary>
		BaseIsisDriver LoadTargetDriver();

		/// <summary>
		/// Copies the image to a PixImage.
		/// </summary>
		PixImage ToPixImage();
	}

	/// <summary>
	/// The image a filter chain works on. It owns its source image and keeps one copy of it in
	/// the form the last filter asked for.
	/// </summary>
	internal sealed class PixIpImage : IDisposable
	{
		#region Constructors

		/// <summary>
		/// Creates a PixIpImage without an image.
		/// </summary>
		public PixIpImage()
		{
		}

		/// <summary>
		/// Creates a PixIpImage over a PixImage, which stays the caller's.
		/// </summary>
		public PixIpImage(PixImage image)
		{
			m_SourceImage = new PixmImage(image, false);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Gets the source image.
		/// </summary>
		public IPixIpImage GetSourceImage()
		{
			return m_SourceImage;
		}

		/// <summary>
		/// Replaces the source image; the old one and any converted copy are disposed unless
		/// they are the new image.
		/// </summary>
		public void SetSourceImage(IPixIpImage image)
		{
			if (m_ConvertedImage != null && m_ConvertedImage != image)
				m_ConvertedImage.Dispose();
			if (m_SourceImage != null && m_SourceImage != image)
				m_SourceImage.Dispose();
			m_ConvertedImage = null;
			m_SourceImage = image;
		}

		/// <summary>
		/// Gives up the ownership of an image held here (the source or the converted copy)
		/// without disposing it.
		/// </summary>
		public void DetachImage(IPixIpImage image)
		{
			if (m_SourceImage == image)
				m_SourceImage = null;
			if (m_ConvertedImage == image)
				m_ConvertedImage = null;
		}

		/// <summary>
		/// Tells whether the source image is bilevel.
		/// </summary>
		public bool IsImageBinary()
		{
			return m_SourceImage.SamplesPerPixel == 1 && m_SourceImage.BitsPerSample == 1;
		}

		/// <summary>
		/// Returns the image in the form and in a color format the filter works on.
		/// </summary>
		public IPixIpImage GetImageForFilter(PixIpFilter filter)
		{
			ColorFormat colorFormat = m_SourceImage.ColorFormat;
			if (!filter.CanProcessColorFormat(colorFormat))
				colorFormat = filter.GetPreferredColorFormat(colorFormat);
			return GetImageForFilter(filter.UsedImageType, colorFormat);
		}

		/// <summary>
		/// Returns the image in the given form, in the color format of the source.
		/// </summary>
		public IPixIpImage GetImageForFilter(Type imageType)
		{
			return GetImageForFilter(imageType, m_SourceImage.ColorFormat);
		}

		/// <summary>
		/// Returns the image in the given form and color format: the source when it matches, else
		/// a converted copy, which this object keeps until the next conversion.
		/// </summary>
		public IPixIpImage GetImageForFilter(Type imageType, ColorFormat colorFormat)
		{
			if (IsImageOf(m_SourceImage, imageType, colorFormat))
				return m_SourceImage;
			if (IsImageOf(m_ConvertedImage, imageType, colorFormat))
				return m_ConvertedImage;

			IPixIpImage image = (IPixIpImage)Activator.CreateInstance(imageType);
			try
			{
				CopyImage(m_SourceImage, image, colorFormat);
			}
			catch
			{
				image.Dispose();
				throw;
			}

			if (m_ConvertedImage != null)
				m_ConvertedImage.Dispose();
			m_ConvertedImage = image;
			return image;
		}

		/// <summary>
		/// Copies the source image to a new PixImage.
		/// </summary>
		public PixImage ToPixImage()
		{
			return GetImageForFilter(typeof(PixmImage)).ToPixImage();
		}

		/// <summary>
		/// Copies an image into another one, which may be of another form, by running a pipe
		/// from the source's driver to the target's driver. Two PixM images are copied directly.
		/// </summary>
		public static void ImportImage(IPixIpImage sourceImage, IPixIpImage targetImage)
		{
			PixmImage pixmSource = sourceImage as PixmImage;
			PixmImage pixmTarget = targetImage as PixmImage;
			if (pixmSource != null && pixmTarget != null)
			{
				PixmImage.Copy(pixmSource, pixmTarget, pixmSource.ColorFormat, new ClrmapInfo());
				return;
			}

			using (BaseIsisDriver source = sourceImage.LoadSourceDriver())
			using (BaseIsisDriver target = targetImage.LoadTargetDriver())
			{
				source.Link(target.Driver);
				source.Run();
			}
		}

		/// <summary>
		/// Copies an image into another one, converting it to the given color format on the way
		/// (through a PixM image when the source is of another form).
		/// </summary>
		public static void CopyImage(IPixIpImage sourceImage, IPixIpImage targetImage, ColorFormat colorFormat)
		{
			if (colorFormat.IsEmpty || sourceImage.ColorFormat == colorFormat)
			{
				ImportImage(sourceImage, targetImage);
				return;
			}

			PixmImage pixmSource = sourceImage as PixmImage;
			PixmImage imported = null;
			PixmImage pixmTarget = targetImage as PixmImage ?? new PixmImage();
			try
			{
				if (pixmSource == null)
				{
					pixmSource = imported = new PixmImage();
					ImportImage(sourceImage, imported);
				}
				PixmImage.Copy(pixmSource, pixmTarget, colorFormat, new ClrmapInfo());
				if (pixmTarget != targetImage)
					ImportImage(pixmTarget, targetImage);
			}
			finally
			{
				if (pixmTarget != targetImage)
					pixmTarget.Dispose();
				if (imported != null)
					imported.Dispose();
			}
		}

		private static bool IsImageOf(IPixIpImage image, Type imageType, ColorFormat colorFormat)
		{
			return image != null && image.GetType() == imageType && image.ColorFormat == colorFormat;
		}

		#endregion

		#region IDisposable Members

		/// <summary>
		/// Disposes the images this object owns.
		/// </summary>
		public void Dispose()
		{
			SetSourceImage(null);
		}

		#endregion

		#region Private data

		private IPixIpImage m_SourceImage;
		private IPixIpImage m_ConvertedImage;

		#endregion
	}
}
