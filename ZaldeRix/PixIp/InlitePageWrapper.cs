using System;
using System.Diagnostics;
using System.Drawing;
using System.Threading;
using ZaldeRix.PixCore;
using ZaldeRix.PixIp.Statistics;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// Owns one page of the native bilevel image engine.
	/// </summary>
	internal class InlitePageWrapper : IDisposable
	{
		#region Public constructors

		/// <summary>
		/// Creates a wrapper without a page.
		/// </summary>
		public InlitePageWrapper()
		{
		}

		/// <summary>
		/// The wrapper takes ownership of the page and frees it on disposal.
		/// </summary>
		public InlitePageWrapper(int pageHandle)
		{
			m_pageHandle = pageHandle;

			if (PixIpTracer.Tracer.Enabled())
			{
				PixIpTracer.Tracer.Info("Inlite page (id = {0}) was created.", m_pageHandle);
			}
		}

		#endregion

		/// <summary>
		/// The calls into the engine. The engine is not reentrant: filters hold Lock around their
		/// calls.
		/// </summary>
		internal static unsafe class InliteLib
		{
			private static readonly object ms_SyncRoot = new object();

			public static void Lock()
			{
				Monitor.Enter(ms_SyncRoot);
			}

			public static void Unlock()
			{
				Monitor.Exit(ms_SyncRoot);
			}

			public static int CopyImage(int pageHandle)
			{
				return CheckPage(PixIpLib.IRI_CopyPage(pageHandle));
			}

			public static int ExtractArea(int pageHandle, Rectangle rect)
			{
				ImageRECT area = ToImageRECT(rect);
				return CheckPage(PixIpLib.IRI_ExtractArea(pageHandle, &area));
			}

			public static void PasteArea(int targetPageHandle, int sourcePageHandle, Point point)
			{
				Check(PixIpLib.IRI_PasteArea(targetPageHandle, sourcePageHandle, point.X, point.Y));
			}

			/// <summary>
			/// Returns a new page holding the rectangle, or 0 if the engine cannot make it.
			/// </summary>
			public static int CropImage(int pageHandle, ImageRECT* rect)
			{
				return PixIpLib.IRI_CropPage(pageHandle, rect);
			}

			public static void GetImageMargins(ImageRECT* rect, int pageHandle)
			{
				Check(PixIpLib.IRI_GetContentRect(pageHandle, rect));
			}

			internal static ImageRECT ToImageRECT(Rectangle rect)
			{
				ImageRECT result;
				result.left = rect.Left;
				result.top = rect.Top;
				result.right = rect.Right;
				result.bottom = rect.Bottom;
				return result;
			}

			internal static int CheckPage(int pageHandle)
			{
				if (pageHandle == 0)
					throw new ApplicationException(PixIpStrings.String("ImageEngineFailed"));
				return pageHandle;
			}

			internal static void Check(short result)
			{
				if (result < 0)
					throw new ApplicationException(PixIpStrings.String("ImageEngineFailed"));
			}
		}

		#region Inlite page properties

		/// <summary>
		/// Gets the page handle.
		/// </summary>
		public int PageHandle
		{
			get
			{
				CheckDisposed();
				return m_pageHandle;
			}
		}

		public unsafe int Width
		{
			get { int width; InliteLib.Check(PixIpLib.IRI_GetPageInfo(PageHandle, &width, null, null, null)); return width; }
		}

		public unsafe int Height
		{
			get { int height; InliteLib.Check(PixIpLib.IRI_GetPageInfo(PageHandle, null, &height, null, null)); return height; }
		}

		/// <summary>
		/// Engine pages are bilevel: one sample of one bit, 0 meaning black (MinIsBlack).
		/// </summary>
		public int SamplesPerPixel
		{
			get { return 1; }
		}

		public int BitsPerSample
		{
			get { return 1; }
		}

		public PixPhotometric Photometric
		{
			get { return PixPhotometric.Black0; }
		}

		public unsafe Rational XResolution
		{
			get { int xDpi; InliteLib.Check(PixIpLib.IRI_GetPageInfo(PageHandle, null, null, &xDpi, null)); return new Rational(xDpi, 1); }
		}

		public unsafe Rational YResolution
		{
			get { int yDpi; InliteLib.Check(PixIpLib.IRI_GetPageInfo(PageHandle, null, null, null, &yDpi)); return new Rational(yDpi, 1); }
		}

		#endregion

		private void CheckDisposed()
		{
			if (m_Disposed)
			{
				throw new PixCore.PixException(PixIp.PixIpStrings.String("ObjectWasDisposed"));
			}
		}

		#region Dispose

		/// <summary>
		/// Frees the page; a wrapper without a page frees nothing.
		/// </summary>
		public void Dispose()
		{
			if (!m_Disposed && m_pageHandle != 0)
			{
				if (PixIpTracer.Tracer.Enabled())
				{
					PixIpTracer.Tracer.Info("Inlite page (id = {0}) was destroyed.", m_pageHandle);
				}
				PixIpLib.IRI_FreePage(m_pageHandle);
				m_pageHandle = 0;
			}
			m_Disposed = true;
		}

		#endregion

		#region Private data

		private int m_pageHandle;
		private bool m_Disposed;

		#endregion
	}

	/// <summary>
	/// A page of the engine that shares the pixels of a rectangle of another page: filtering it
	/// filters that rectangle of the parent.
	/// </summary>
	internal sealed class InliteImageROI : IDisposable
	{
		/// <summary>
		/// The rectangle must lie inside the image.
		/// </summary>
		public unsafe InliteImageROI(InliteImage image, Rectangle rect)
		{
			Debug.Assert(image != null);
			ImageRECT area = InlitePageWrapper.InliteLib.ToImageRECT(rect);
			m_pageHandle = InlitePageWrapper.InliteLib.CheckPage(PixIpLib.IRI_CreateROI(image.InlitePageHandle, &area));
		}

		/// <summary>
		/// Gets the handle of the sub-page.
		/// </summary>
		public int PageHandle
		{
			get { return m_pageHandle; }
		}

		public void Dispose()
		{
			if (m_pageHandle != 0)
				PixIpLib.IRI_FreePage(m_pageHandle);
			m_pageHandle = 0;
		}

		private int m_pageHandle;
	}
}
