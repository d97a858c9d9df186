using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using ZaldeRix.PixCore;
using ZaldeRix.PixImaging;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// Options for the color map of an image copied by PixmImage.Copy. The default keeps the
	/// color map that the conversion produces.
	/// </summary>
	internal class ClrmapInfo
	{
	}

	/// <summary>
	/// Implements the PixM image data representation: a PixImage.
	/// </summary>
	internal class PixmImage : IPixIpImage
	{
		#region Public constructors

		/// <summary>
		/// Creates an image without pixels; Copy or a pipe fills it.
		/// </summary>
		public PixmImage()
		{
			m_OwnsImage = true;
		}

		/// <summary>
		/// Wraps a PixImage; when ownsImage is set, disposing this object disposes the PixImage.
		/// </summary>
		public PixmImage(PixImage image, bool ownsImage)
		{
			m_Image = image;
			m_OwnsImage = ownsImage;
		}

		#endregion

		#region Properties

		/// <summary>
		/// Gets the PixImage this object wraps.
		/// </summary>
		public PixImage InternalImage
		{
			get
			{
				CheckDisposed();
				return m_Image;
			}
		}

		public virtual int Width { get { return InternalImage.Width; } }

		public virtual int Height { get { return InternalImage.Height; } }

		public virtual int SamplesPerPixel { get { return InternalImage.ColorFormat.SamplesPerPixel; } }

		public virtual int BitsPerSample { get { return InternalImage.ColorFormat.BitsPerSample; } }

		public virtual PixPhotometric Photometric { get { return InternalImage.ColorFormat.Photometric; } }

		public virtual ColorFormat ColorFormat { get { return InternalImage.ColorFormat; } }

		public virtual Rational XResolution { get { return InternalImage.XResolution; } }

		public virtual Rational YResolution { get { return InternalImage.YResolution; } }

		#endregion

		#region Methods

		/// <summary>
		/// Returns a copy of this image.
		/// </summary>
		public PixmImage Clone()
		{
			return new PixmImage(InternalImage.Clone(), true);
		}

		/// <summary>
		/// Returns a copy of this image made through the transformer.
		/// </summary>
		public PixmImage Clone(PixImageTransformer transformer)
		{
			return new PixmImage(InternalImage.Clone(transformer), true);
		}

		public Bitmap GetBitmap()
		{
			return InternalImage.GetBitmap();
		}

		public Bitmap GetBitmap(ColorFormat colorFormat)
		{
			return InternalImage.GetBitmap(colorFormat);
		}

		/// <summary>
		/// Returns the rectangle of this image as a new image; the parts of the rectangle outside
		/// this image are filled with the given color.
		/// </summary>
		public PixmImage GetImageRegion(Rectangle rect, Color fillColor)
		{
			PixImage region = new PixImage();
			region.PixmPage = InternalImage.PixmPage.Crop(rect, fillColor);
			return new PixmImage(region, true);
		}

		/// <summary>
		/// Returns the pixels of this image as B,G,R bytes, three a pixel, the rows one after
		/// another from the top.
		/// </summary>
		public byte[] GetBgrPixels()
		{
			ColorFormat colorFormat = ColorFormat.Bgr;
			PixPalette palette;
			return InternalImage.GetRegionData(new Rectangle(0, 0, Width, Height), ref colorFormat, out palette);
		}

		/// <summary>
		/// Returns a new image of this image's size and resolution made of the given pixels, laid
		/// out as GetBgrPixels returns them.
		/// </summary>
		public PixmImage CreateBgrImage(byte[] pixels)
		{
			using (Bitmap bitmap = new Bitmap(Width, Height, PixelFormat.Format24bppRgb))
			{
				bitmap.SetResolution((float)XResolution, (float)YResolution);
				BitmapData data = bitmap.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, PixelFormat.Format24bppRgb);
				for (int y = 0; y < Height; y++)
					Marshal.Copy(pixels, y * Width * 3, data.Scan0 + y * data.Stride, Width * 3);
				bitmap.UnlockBits(data);
				PixImage image = new PixImage();
				image.Import(bitmap);
				return new PixmImage(image, true);
			}
		}

		/// <summary>
		/// The most frequent color of B,G,R pixels, such as the paper of a page: the pixels are
		/// counted in steps of 8 a channel, and those of the most frequent step are averaged.
		/// </summary>
		public static Color GetMainColor(byte[] pixels)
		{
			int[] counts = new int[32768];
			int main = 0;
			for (int i = 0; i < pixels.Length; i += 3)
			{
				int step = GetColorStep(pixels, i);
				if (++counts[step] > counts[main])
					main = step;
			}

			long b = 0, g = 0, r = 0;
			for (int i = 0; i < pixels.Length; i += 3)
			{
				if (GetColorStep(pixels, i) == main)
				{
					b += pixels[i];
					g += pixels[i + 1];
					r += pixels[i + 2];
				}
			}
			return Color.FromArgb((int)(r / counts[main]), (int)(g / counts[main]), (int)(b / counts[main]));
		}

		/// <summary>
		/// The square of the distance between the B,G,R pixel at index i and the color.
		/// </summary>
		public static int GetSquaredDistance(byte[] pixels, int i, Color color)
		{
			int b = pixels[i] - color.B, g = pixels[i + 1] - color.G, r = pixels[i + 2] - color.R;
			return b * b + g * g + r * r;
		}

		private static int GetColorStep(byte[] pixels, int i)
		{
			return pixels[i] >> 3 << 10 | pixels[i + 1] >> 3 << 5 | pixels[i + 2] >> 3;
		}

		/// <summary>
		/// Copies the source image into the target image, in the given color format.
		/// </summary>
		public static void Copy(PixmImage source, PixmImage target, ColorFormat colorFormat, ClrmapInfo clrmapInfo)
		{
			PixImage image = source.InternalImage;
			target.SetImage(image.GetRegion(new Rectangle(0, 0, image.Width, image.Height), colorFormat));
		}

		/// <summary>
		/// Loads a driver that reads this image into a pipe.
		/// </summary>
		public virtual BaseIsisDriver LoadSourceDriver()
		{
			BaseIsisDriver isis = new BaseIsisDriver(new Drivers.NativeDriver("FROMPIXM"), true);
			isis.Initialize(InternalImage.PixmPage.PixmPageHandle);
			return isis;
		}

		/// <summary>
		/// Loads a driver that receives the output of a pipe into a new page of this image.
		/// </summary>
		public virtual BaseIsisDriver LoadTargetDriver()
		{
			PixImage image = new PixImage();
			image.PixmPage = new PixmPageWrapper();
			SetImage(image);
			BaseIsisDriver isis = new BaseIsisDriver(new Drivers.NativeDriver("PIXMISIS"), true);
			isis.Initialize(image.PixmPage.PixmPageHandle);
			return isis;
		}

		/// <summary>
		/// Copies the image to a new PixImage.
		/// </summary>
		public virtual PixImage ToPixImage()
		{
			return InternalImage.Clone();
		}

		private void SetImage(PixImage image)
		{
			CheckDisposed();
			if (m_OwnsImage && m_Image != null && m_Image != image)
				m_Image.Dispose();
			m_Image = image;
			m_OwnsImage = true;
		}

		private void CheckDisposed()
		{
			if (m_Disposed)
				throw new PixException(PixIpStrings.String("ObjectWasDisposed"));
		}

		#endregion

		#region Dispose

		public void Dispose()
		{
			if (!m_Disposed && m_OwnsImage && m_Image != null)
				m_Image.Dispose();
			m_Image = null;
			m_Disposed = true;
		}

		#endregion

		#region Private data

		private PixImage m_Image;
		private bool m_OwnsImage;
		private bool m_Disposed;

		#endregion
	}
}
