using System;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using ZaldeRix.PixCore;


namespace ZaldeRix.PixIp
{
	/// <summary>
	/// Represents a wrapper around another PixIp image object.
	/// </summary>
	internal class PixIpImageWrapper : IPixIpImage
	{
		#region Constructor and Factory Methods
		/// <summary>
		/// Creates a PixIpImage that wraps another PixIpImage.
		/// </summary>
		public PixIpImageWrapper(IPixIpImage image)
		{
			// The wrapper does not own the wrapped image; all members forward to it.
			m_InternalImage = image;
		}

		#endregion

		#region Properties
		/// <summary>
		/// Gets the underlying PixIpImage, or null if there is none.
		/// </summary>
		private IPixIpImage InternalImage
		{
			get { return m_InternalImage; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Load and return the source driver
		/// </summary>
		/// <returns>A BaseIsisDriver which contains the reference to the source image</returns>
		public virtual BaseIsisDriver LoadSourceDriver()
		{
			return m_InternalImage.LoadSourceDriver();
		}

		/// <summary>
		/// Loads and returns the target driver
		/// </summary>
		/// <returns>A BaseIsisDriver which contains the reference to the target image</returns>
		public virtual BaseIsisDriver LoadTargetDriver()
		{
			return m_InternalImage.LoadTargetDriver();
		}

		/// <summary>
		/// Retrieves a PIX image from the PixIpImage object.
		/// </summary>
		/// <returns>A PixImage corresponding to the specified image.</returns>
		public virtual PixImage ToPixImage()
		{
			return m_InternalImage.ToPixImage();
		}
		#endregion

		#region IPixIpImage Members
		/// <summary>
		/// Gets the width of the image in pixels.
		/// </summary>
		public virtual int Width { get { return m_InternalImage.Width; } }

		/// <summary>
		/// Gets the height of the image in pixels.
		/// </summary>
		public virtual int Height { get { return m_InternalImage.Height; } }

		/// <summary>
		/// Gets the samples per pixel of the image.
		/// </summary>
		public virtual int SamplesPerPixel
		{
			get { return m_InternalImage.SamplesPerPixel; }
		}

		/// <summary>
		/// Gets the bits per sample of the image.
		/// </summary>
		public virtual int BitsPerSample
		{
			get { return m_InternalImage.BitsPerSample; }
		}

		/// <summary>
		/// Gets the photometric interpretation of the image.
		/// </summary>
		public virtual PixPhotometric Photometric
		{
			get { return m_InternalImage.Photometric; }
		}

		/// <summary>
		/// Gets the internal color format of the image.
		/// </summary>
		public virtual ColorFormat ColorFormat { get { return m_InternalImage.ColorFormat; } }

		/// <summary>
		/// Gets the horizontal resolution in DPI of the image.
		/// </summary>
		public virtual Rational XResolution { get { return m_InternalImage.XResolution; } }

		/// <summary>
		/// Gets the vertical resolution in DPI of the image.
		/// </summary>
		public virtual Rational YResolution { get { return m_InternalImage.YResolution; } }
		#endregion

		#region IDisposable Members
		/// <summary>
		/// Gets or Sets the underlying PixImage
		/// </summary>
		private IPixIpImage m_InternalImage;

		/// <summary>
		/// Disposes of PixIpImage, spcifying whether to release the underlying PixIpImage
		/// </summary>
		/// <param name="disposing">True to dispose of the underlying image</param>
		[SecurityPermission(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)]bool disposing)
		{
			// Dispose only drops the reference and never disposes the wrapped image; members used
			// afterwards fail on null.
			if (disposing)
			{
				m_InternalImage = null;
			}
		}

		/// <summary>
		/// Disposes of the underlying PixIpImage object 
		/// </summary>
		[SecurityPermission(SecurityAction.InheritanceDemand, UnmanagedCode = true)]
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
