using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using ZaldeRix.PixCore;
using ZaldeRix.PixIp;
using InliteLib = ZaldeRix.PixIp.InlitePageWrapper.InliteLib;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// Implements Inlite image data representation.
	/// </summary>
	internal partial class InliteImage : IPixIpImage
	{

		#region Public constructors

		/// <summary>
		/// The wrapper is created empty here; a page is assigned later through InlitePage.
		/// </summary>
		public InliteImage()
		{
			m_Disposed = false;
			m_delegateHandle = null;
			m_inlitePage = new InlitePageWrapper();
		}

		/// <summary>
		/// Takes the handle of a page that already exists; the new wrapper is then responsible for
		/// that page.
		/// </summary>
		public InliteImage(int pageHandle)
		{
			m_Disposed = false;
			m_delegateHandle = null;
			m_inlitePage = new InlitePageWrapper(pageHandle);
		}

		#endregion

		private void DisposeUnmanagedResources()
		{
		}

		/// <summary>
		/// Every public accessor calls this first, so any use after disposal throws PixException
		/// instead of reaching a freed native page.
		/// </summary>
		private void CheckDisposed()
		{
			if (m_Disposed)
			{
				throw new PixCore.PixException(PixIp.PixIpStrings.String("ObjectWasDisposed"));
			}
		}

		#region Inlite image properties

		/// <summary>
		/// Gets Inlite page object.
		/// </summary>
		public InlitePageWrapper InlitePage
		{
			get
			{
				CheckDisposed();
				Debug.Assert(m_inlitePage != null);
				return m_inlitePage;
			}
			// Assigning the same wrapper again keeps it alive; assigning a different one disposes
			// the old page first, so this object owns only one page at a time.
			set
			{
				Debug.Assert(value != null);
				InlitePageWrapper oldPage = m_inlitePage;

				// A disposed object with no page becomes usable again when a new page is assigned,
				// and nothing is disposed.
				if (oldPage == null && m_Disposed == true)
				{
					m_Disposed = false;
				}
				else if (oldPage != value)
				{
					// Dispose of the old page
					if (oldPage != null)
					{
						oldPage.Dispose();
					}

					// Discard the old page
					m_inlitePage = null;
				}

				// This line runs on every path, including when the same wrapper is assigned again.
				m_inlitePage = value;
			}
		}

		/// <summary>
		/// Gets Inlite page handle.
		/// </summary>
		public int InlitePageHandle
		{
			get
			{
				CheckDisposed();
				Debug.Assert(m_inlitePage != null);

				return InlitePage.PageHandle;
			}
		}

		#endregion

		#region Instatiation methods

		/// <summary>
		/// The region is turned into pixels using this image's own resolution before it is clipped.
		/// </summary>
		public InliteImageROI CreateROI(PixIpRegion region)
		{
			Rectangle rect = region.GetRectangle(XResolution, YResolution);
			return CreateROI(rect);
		}

		/// <summary>
		/// Returns null rather than throwing when the rectangle lies fully outside the image or
		/// when an ApplicationException is raised.
		/// </summary>
		public InliteImageROI CreateROI(Rectangle rect)
		{
			InliteImageROI result = null;

			try
			{
				if (ValidateRegion(ref rect))
				{
					result = new InliteImageROI(this, rect);
				}
			}
			catch(System.ApplicationException)
			{
				result = null;
			}

			return result;
		}

		public InliteImage ExtractArea(PixIpRegion region)
		{
			Rectangle rect = region.GetRectangle(XResolution, YResolution);
			return ExtractArea(rect);
		}

		/// <summary>
		/// The native call returns a new page handle, and the returned InliteImage owns it. The
		/// result is null when there is no overlap with the image or when an ApplicationException
		/// is raised.
		/// </summary>
		public InliteImage ExtractArea(Rectangle rect)
		{
			InliteImage result = null;

			try
			{
				if (ValidateRegion(ref rect))
				{
					result = new InliteImage(InliteLib.ExtractArea(InlitePageHandle, rect));
				}
			}
			catch(System.ApplicationException)
			{
				result = null;
			}

			return result;
		}

		/// <summary>
		/// The offsets are converted using the pasted image's resolution, not this page's
		/// resolution, so the two pages should share a DPI.
		/// </summary>
		public void PasteArea(InliteImage image, PixIpDistance posX, PixIpDistance posY)
		{
			Point point = new Point(posX.ToPixels(image.XResolution), posY.ToPixels(image.YResolution));
			InliteLib.PasteArea(InlitePageHandle, image.InlitePageHandle, point);
		}

		/// <summary>
		/// The offsets are already in pixels and are passed on without any clipping.
		/// </summary>
		public void PasteArea(InliteImage image, int posX, int posY)
		{
			Point point = new Point(posX, posY);
			InliteLib.PasteArea(InlitePageHandle, image.InlitePageHandle, point);
		}

		#endregion

		#region Private methods

        /// <summary>
        /// On success, rect is narrowed to its overlap with the image. If there is no overlap, rect
        /// is left unchanged and false is returned.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        private bool ValidateRegion(ref Rectangle rect)
		{
			// Check whether region could be intersected with the image boundaries
			Rectangle imageBounds = new Rectangle(0, 0, this.Width - 1, this.Height - 1);
			// The bounds are built with Width - 1 and Height - 1, so a 100x50 page gives the box
			// (0, 0, 99, 49).
			Rectangle intersection = PixIpRegion.Intersect(imageBounds, rect);

			// If region does not intersect the image at all then that region is illegal
			if (intersection != Rectangle.Empty)
			{
				rect = intersection;
				return true ;
			}

			return false ;
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Loads a cloned copy of the original image for transformation and sets the clip rectangle if applicable.
		/// </summary>
		/// <returns>Source driver.</returns>
		public virtual unsafe BaseIsisDriver LoadSourceDriver()
		{
			// This driver reads this page as its source, so it is initialised with the page
			// handle.
			IntPtr* pXformDriver = (IntPtr*)PixIpLib.RAS2INLITE_DRIVER;
			BaseIsisDriver isis = new BaseIsisDriver(new Drivers.NativeDriver((IntPtr)pXformDriver), true) ;
			isis.Initialize(InlitePageHandle);
			return isis;
		}

		/// <summary>
		/// Loads a copy of the image for receiving the results of the transformation.
		/// </summary>
		/// <returns>Target driver.</returns>
		public virtual unsafe BaseIsisDriver LoadTargetDriver()
		{
			IntPtr* pXformDriver = (IntPtr*)PixIpLib.INLITE2RAS_DRIVER;
			BaseIsisDriver isis = new BaseIsisDriver(new Drivers.NativeDriver((IntPtr)pXformDriver), true) ;
			// The target driver starts without a page and receives the transformation output
			// through the callback registered below.
			isis.Initialize(null);

            EZoneCallback callback = new EZoneCallback(EZoneCallbackInlite);
			// The GCHandle keeps the delegate from being collected while native code still holds
			// its function pointer. Each call replaces the handle stored in this field.
			m_delegateHandle = GCHandle.Alloc(callback);
			IntPtr funcptr = Marshal.GetFunctionPointerForDelegate(callback);

			isis.SetTag(new PixCore.TagIntPtr(PixIpTag.IP_TAG_ECALLBACK, funcptr));

			return isis;
		}

		/// <summary>
		/// Imports another image.
		/// </summary>
		/// <param name="sourceImage">Source image.</param>
		public virtual void ImportImage(IPixIpImage sourceImage)
		{
			CheckDisposed();
			PixIpImage.ImportImage(sourceImage, this);
		}

		/// <summary>
		/// Copies image to PixImage.
		/// </summary>
		/// <returns>The result image.</returns>
		public virtual PixImage ToPixImage()
		{
			// Conversion to PixImage is not offered for this image type, so every call throws.
			throw new System.NotSupportedException();
		}

		#endregion

		#region Base image properties

		/// <summary>
		/// Gets image width.
		/// </summary>
		public virtual int Width
		{
			get
			{
				CheckDisposed();
				return InlitePage.Width;
			}
		}

		/// <summary>
		/// Gets image height.
		/// </summary>
		public virtual int Height
		{
			get
			{
				CheckDisposed();
				return InlitePage.Height;
			}
		}

		/// <summary>
		/// Gets image samples per pixel.
		/// </summary>
		public virtual int SamplesPerPixel
		{
			get
			{
				CheckDisposed();
				return InlitePage.SamplesPerPixel;
			}
		}

		/// <summary>
		/// Gets image bits per sample.
		/// </summary>
		public virtual int BitsPerSample
		{
			get
			{
				CheckDisposed();
				return InlitePage.BitsPerSample;
			}
		}

		/// <summary>
		/// Gets image photometric interpretation.
		/// </summary>
		public virtual PixPhotometric Photometric
		{
			get
			{
				CheckDisposed();
				return InlitePage.Photometric;
			}
		}

		/// <summary>
		/// Gets image color format.
		/// </summary>
		public virtual ColorFormat ColorFormat
		{
			get
			{
				CheckDisposed();
				ColorFormat colorFormat = new ColorFormat(SamplesPerPixel, BitsPerSample, Photometric);
				return colorFormat;
			}
		}

		/// <summary>
		/// Gets image X resolution.
		/// </summary>
		public virtual Rational XResolution
		{
			get
			{
				CheckDisposed();
				return InlitePage.XResolution;
			}
		}

		/// <summary>
		/// Gets image Y resolution.
		/// </summary>
		public virtual Rational YResolution
		{
			get
			{
				CheckDisposed();
				return InlitePage.YResolution;
			}
		}

		#endregion

		#region Object overrides

		/// <summary>
		/// Clone this object
		/// </summary>
		/// <returns>The clone</returns>
		public InliteImage Clone()
		{
			CheckDisposed();
			// The native copy gives the clone its own page, so disposing one image does not affect
			// the other.
			return new InliteImage(InliteLib.CopyImage(InlitePageHandle));
		}

		#endregion

		#region Diagnostics

		/// <summary>
		/// Trace image information.
		/// </summary>
		internal void TraceInformation()
		{
			// Check whether there are listeners and enabled switches
			if (PixIpTracer.Tracer.Enabled())
			{
				PixIpTracer.Tracer.Info("Inlite image (id = {0}):", InlitePageHandle);
				PixIpTracer.Tracer.Info("Width: {0}", Width);
				PixIpTracer.Tracer.Info("Height: {0}", Height);
				PixIpTracer.Tracer.Info("Color format: {0}", this.ColorFormat);
				PixIpTracer.Tracer.Info("X-resolution: {0}", XResolution);
				PixIpTracer.Tracer.Info("Y-resolution: {0}", YResolution);
			}
		}
		#endregion // Diagnostics

		#region Dispose

        /// <summary>
        /// HandleProcessCorruptedStateExceptions lets corrupted-state exceptions raised during
        /// disposal be caught here. Cleanup runs only on an explicit Dispose.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if(disposing)
			{
				DisposeManagedObjects();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion

		#region Private data

		private InlitePageWrapper m_inlitePage;
		private bool m_Disposed;
		private GCHandle? m_delegateHandle;

		#endregion

		/// <summary>
		/// Signature of the native zone callback; here both parameters are 64-bit.
		/// </summary>
		private delegate void EZoneCallback(long pDriver, long lParam);
	}
}
