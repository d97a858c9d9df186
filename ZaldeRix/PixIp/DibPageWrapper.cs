/*
 * Wraps one native DIB page, held as a long handle, and owns its memory. The properties query
 * DibLib with the handle after checking that the wrapper is not disposed, and disposal releases
 * the memory with GlobalFree. Both constructors call DibLib.Init, and the first managed disposal
 * calls DibLib.Done, so ms_initCount tracks wrappers created but not yet disposed. A handle of 0
 * means no page, and it is never freed. Clone asks DibLib for a copy of the native image and wraps
 * the returned handle in a new wrapper that frees it on its own.
 */
using System;
using System.Diagnostics;
using System.Drawing.Imaging;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security.Permissions;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// Base class for the Dib page wrapper classes
	/// </summary>
	internal partial class DibPageWrapper : IDisposable
	{
		#region Public constructors

		/// <summary>
		/// The wrapper takes ownership of pageHandle: disposing it frees that memory, so callers
		/// must not free the handle themselves or give the same handle to two wrappers.
		/// </summary>
		public DibPageWrapper(long pageHandle)
		{
			m_pageHandle = pageHandle;
			m_Disposed = false;

			DibLib.Init();

			// Trace information
			if (PixIpTracer.Tracer.Enabled())
			{
				PixIpTracer.Tracer.Info("Dib page (id = {0}) was created.", m_pageHandle);
			}
		}

		/// <summary>
		/// Starts without a page (handle 0), so in debug builds PageHandle and the image properties
		/// will assert on such a wrapper.
		/// </summary>
		public DibPageWrapper()
		{
			m_pageHandle = 0;
			m_Disposed = false;

			DibLib.Init();
		}

		#endregion

		internal partial class DibLib
		{
			#region Public methods
			/// <summary>
			/// The net count of live wrappers: each constructor adds one and each first managed
			/// disposal removes one. Init and Done are synchronized on the DibLib type.
			/// </summary>
			public static int ms_initCount = 0;

			//---------------------------------------------------------------------------
			[MethodImpl(MethodImplOptions.Synchronized)]
			public static void Init()
			{
				ms_initCount++;
			}

			//---------------------------------------------------------------------------
			[MethodImpl(MethodImplOptions.Synchronized)]
				public static void Done()
			{
				ms_initCount--;
			}

			//---------------------------------------------------------------------------
			public static void FreeDibImage(long pageHandle)
			{
				PixIpLib.GlobalFree((IntPtr)pageHandle);
			}

			#endregion
		}

		#region Dispose

		private void DisposeManagedObjects()
		{
			// The flag makes repeat Dispose calls do nothing, so Done runs once per wrapper and
			// the count stays balanced.
			if (!m_Disposed)
			{
				// The memory is freed before the flag is set, because DisposeUnmanagedResources
				// skips its work once m_Disposed is true.
				DisposeUnmanagedResources();
				DibLib.Done();
				m_Disposed = true;
			}
		}

		// Disposes of the unmanaged resources for this object
		private void DisposeUnmanagedResources()
		{
			if (!m_Disposed && m_pageHandle != 0)
			{
				// Free the unmanaged Dib memory
				if (PixIpTracer.Tracer.Enabled())
				{
					PixIpTracer.Tracer.Info("Dib page (id = {0}) was destroyed.", m_pageHandle);
				}

				DibLib.FreeDibImage(m_pageHandle);
				// Clearing the handle stops a later call from freeing the same memory a second
				// time.
				m_pageHandle = 0;
			}
		}

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
			if(disposing)
			{
				DisposeManagedObjects();
			}
			else
			{
				// With disposing false, only the native memory is released: Done is not called and
				// m_Disposed stays false.
				DisposeUnmanagedResources();
			}
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		#endregion // Dispose

		#region Object cloning methods

		/// <summary>
		/// Clone this object
		/// </summary>
		/// <returns>The clone</returns>
		public DibPageWrapper Clone()
		{
			// Check whether there are listeners and enabled switches
			if (PixIpTracer.Tracer.Enabled())
			{
				// Trace information
				PixIpTracer.Tracer.Info("Dib page (id = {0}) was cloned.", m_pageHandle);
			}

			return new DibPageWrapper(DibLib.CloneDibImage(m_pageHandle));
		}

		#endregion // Object cloning methods

		private void CheckDisposed()
		{
			if (m_Disposed)
			{
				throw new PixCore.PixException(PixIp.PixIpStrings.String("ObjectWasDisposed"));
			}
		}

		#region Dib page properties

		/// <summary>
		/// Gets the page handle.
		/// </summary>
		public long PageHandle
		{
			get
			{
				CheckDisposed();
				Debug.Assert(m_pageHandle != 0);

				return m_pageHandle;
			}
		}

		/// <summary>
		/// Gets image width.
		/// </summary>
		public int Width
		{
			get
			{
				CheckDisposed();
				Debug.Assert(m_pageHandle != 0);

				return DibLib.GetImageWidth(m_pageHandle);
			}
		}

		/// <summary>
		/// Gets image height.
		/// </summary>
		public int Height
		{
			get
			{
				CheckDisposed();
				Debug.Assert(m_pageHandle != 0);

				return DibLib.GetImageHeight(m_pageHandle);
			}
		}

		/// <summary>
		/// Gets image bits per sample.
		/// </summary>
		public int BitsPerSample
		{
			get
			{
				CheckDisposed();
				Debug.Assert(m_pageHandle != 0);

				return DibLib.GetImageBitsPerSample(m_pageHandle);
			}
		}

		/// <summary>
		/// Gets image samples per pixel.
		/// </summary>
		public int SamplesPerPixel
		{
			get
			{
				CheckDisposed();
				Debug.Assert(m_pageHandle != 0);

				return DibLib.GetImageSamplesPerPixel(m_pageHandle);
			}
		}

		/// <summary>
		/// Gets image photometric.
		/// </summary>
		public PixPhotometric Photometric
		{
			get
			{
				CheckDisposed();
				Debug.Assert(m_pageHandle != 0);

				// RGB is reported for every page, and the handle is not consulted.
				return PixPhotometric.RGB;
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
				Debug.Assert(m_pageHandle != 0);

				// Dots per inch become a rational over 1; for example, 300 dpi gives 300/1.
				PixCore.Rational rational = new PixCore.Rational(DibLib.GetImageHorzDpi(m_pageHandle), 1);
				return rational;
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
				Debug.Assert(m_pageHandle != 0);

				PixCore.Rational rational = new PixCore.Rational(DibLib.GetImageVertDpi(m_pageHandle), 1);
				return rational;
			}
		}

		#endregion

		#region Private data

		/// <summary>
		/// Holds 0 when no page is held or after the memory has been freed.
		/// </summary>
		private long m_pageHandle;
		private bool m_Disposed;

		#endregion

	}
}
