using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;
using ZaldeRix.PixCore;
using ZaldeRix.PixIp;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// Implements Dib image data representation.
	/// </summary>
	internal partial class DibImage : IPixIpImage
	{
        /// <summary>
        /// Unlike the Inlite callback, lParam here is a 32-bit value.
        /// </summary>
        private delegate void EZoneCallback(long pDriver, Int32 lParam);
		#region Public constructors

		public DibImage(DibPageWrapper dibPageWrapper)
		{
			// A null argument is replaced with a wrapper holding handle 0, so m_DibPage is never
			// null.
			m_DibPage = dibPageWrapper != null ? dibPageWrapper : new DibPageWrapper(0);
			m_Disposed = false;
			m_delegateHandle = null;
		}

		public DibImage()
		{
			m_Disposed = false;
			m_delegateHandle = null;
			m_DibPage = new DibPageWrapper(0);
		}

		#endregion

		private void DisposeUnmanagedResources()
		{
		}

		#region Object cloning methods

		/// <summary>
		/// Clone this object
		/// </summary>
		/// <returns>The clone</returns>
		public DibImage Clone()
		{
			// The clone wraps a copy of the DIB, so the two images do not share native memory.
			return new DibImage(DibPage.Clone());
		}


		#endregion // Object cloning methods

		private void CheckDisposed()
		{
			if (m_Disposed)
			{
				throw new PixCore.PixException(PixIp.PixIpStrings.String("ObjectWasDisposed"));
			}
		}

		#region Dib image properties

		/// <summary>
		/// Gets Dib page object.
		/// </summary>
		public DibPageWrapper DibPage
		{
			get
			{
				CheckDisposed();
				Debug.Assert(m_DibPage != null);

				return m_DibPage;
			}
			// Assigning the same wrapper again keeps it; assigning a different one disposes the
			// old wrapper first, which frees its DIB.
			set
			{
				Debug.Assert(value != null);
				DibPageWrapper oldPage = m_DibPage;

				// A disposed object with no page becomes usable again when a page is assigned.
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
					m_DibPage = null;
				}

				m_DibPage = value;
			}
		}

		/// <summary>
		/// Gets Dib page handle.
		/// </summary>
		public long DibPageHandle
		{
			get
			{
				CheckDisposed();
				Debug.Assert(m_DibPage != null);

				return DibPage.PageHandle;
			}
		}

		#endregion

		#region Overrides

		/// <summary>
		/// Loads a cloned copy of the original image for transformation and sets the clip rectangle if applicable.
		/// </summary>
		/// <returns>Source driver.</returns>
		public virtual BaseIsisDriver LoadSourceDriver()
		{
			// The source driver is initialised without a page; the DIB is passed in afterwards
			// through the HDIB tag.
			BaseIsisDriver isis = new BaseIsisDriver(new Drivers.NativeDriver("CLIP2RAS"), true);
			isis.Initialize(null);
			isis.SetTag(new PixCore.TagIntPtr(PixIpTag.IP_TAG_HDIB, (IntPtr)DibPageHandle));
			return isis;
		}

		/// <summary>
		/// Loads a copy of the image for receiving the results of the transformation.
		/// </summary>
		/// <returns>Target driver.</returns>
		public virtual BaseIsisDriver LoadTargetDriver()
		{
			BaseIsisDriver isis = new BaseIsisDriver(new Drivers.NativeDriver("RAS2CLIP"), true);
			isis.Initialize(null);
			// The output DIB handle starts at zero; the driver fills in the result through the
			// callback.
			isis.SetTag(new PixCore.TagIntPtr(PixIpTag.IP_TAG_HDIB_OUT, (IntPtr)0));

			// Prep the driver for zone calls
			// and give it a call back pointer for it to call into us.
			EZoneCallback callback = new EZoneCallback(EZoneCallbackDib);
			// Keeps the delegate reachable while native code can still call through funcptr. Each
			// call overwrites the handle held in this field.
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
			// This image type does not support conversion to PixImage.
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
				return DibPage.Width;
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
				return DibPage.Height;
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
				return DibPage.SamplesPerPixel;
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
				return DibPage.BitsPerSample;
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
				return DibPage.Photometric;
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
		public virtual PixCore.Rational XResolution
		{
			get
			{
				CheckDisposed();
				return DibPage.XResolution;
			}
		}

		/// <summary>
		/// Gets image Y resolution.
		/// </summary>
		public virtual PixCore.Rational YResolution
		{
			get
			{
				CheckDisposed();
				return DibPage.YResolution;
			}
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
				PixIpTracer.Tracer.Info("Dib image (id = {0}):", DibPageHandle);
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
        /// Only an explicit Dispose releases anything; a call with disposing false does nothing
        /// here.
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

		private DibPageWrapper m_DibPage;
		private bool m_Disposed;
		private GCHandle? m_delegateHandle;

		#endregion
	}
}
