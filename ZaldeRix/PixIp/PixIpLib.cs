using System;
using System.Runtime.InteropServices;
using ZaldeRix.Data;
using ZaldeRix.PixIp.Statistics;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// The functions of the native bilevel image engine (library pixiplib), which works on pages
	/// held by handle, and the Windows memory functions used for DIBs. Every IRI_ function
	/// returning short gives a negative value on failure; one returning a page handle gives 0.
	/// </summary>
	internal static unsafe class PixIpLib
	{
		private const string EngineLibrary = "pixiplib";

		#region Pages

		/// <summary>
		/// Gets the size and resolution of a page; any of the pointers may be null.
		/// </summary>
		[DllImport(EngineLibrary)]
		internal static extern short IRI_GetPageInfo(int hPage, int* width, int* height, int* xDpi, int* yDpi);

		[DllImport(EngineLibrary)]
		internal static extern void IRI_FreePage(int hPage);

		[DllImport(EngineLibrary)]
		internal static extern int IRI_CopyPage(int hPage);

		/// <summary>
		/// Returns a new page holding a copy of the rectangle.
		/// </summary>
		[DllImport(EngineLibrary)]
		internal static extern int IRI_ExtractArea(int hPage, ImageRECT* rect);

		/// <summary>
		/// Copies the source page into the target page with its top left corner at x, y.
		/// </summary>
		[DllImport(EngineLibrary)]
		internal static extern short IRI_PasteArea(int hTarget, int hSource, int x, int y);

		/// <summary>
		/// Returns a page that shares the pixels of the rectangle with its parent page: what is
		/// done to it is done to the parent. It is freed with IRI_FreePage.
		/// </summary>
		[DllImport(EngineLibrary)]
		internal static extern int IRI_CreateROI(int hPage, ImageRECT* rect);

		/// <summary>
		/// Returns a new page holding the rectangle; parts of it outside the page are white.
		/// </summary>
		[DllImport(EngineLibrary)]
		internal static extern int IRI_CropPage(int hPage, ImageRECT* rect);

		#endregion

		#region Analysis

		/// <summary>
		/// Gets the smallest rectangle holding every black pixel of the page.
		/// </summary>
		[DllImport(EngineLibrary)]
		internal static extern short IRI_GetContentRect(int hPage, ImageRECT* rect);

		/// <summary>
		/// Finds the black borders along the edges, makes them white and gets the rectangle inside
		/// them.
		/// </summary>
		[DllImport(EngineLibrary)]
		internal static extern short IRI_CleanBorders(int hPage, IriBorderParams* borderParams, ImageRECT* inside);

		/// <summary>
		/// Measures the skew of the page in degrees, counter-clockwise, from the lines of the given
		/// direction (1 vertical, 2 horizontal, 3 both) and features (1 text, 4 images), quality
		/// 1 fast or 2 good, using the middle areaPercent of the page.
		/// </summary>
		[DllImport(EngineLibrary)]
		internal static extern short IRI_DetectSkew(int hPage, int direction, int features, int quality, int areaPercent, double* angle);

		/// <summary>
		/// Reads how the text of the page lies: 1 upright, 2 turned a quarter clockwise, 3 upside
		/// down, 4 turned a quarter counter-clockwise; mode 1 looks for quarter turns only, 2 for
		/// upside down only, 0 for both.
		/// </summary>
		[DllImport(EngineLibrary)]
		internal static extern short IRI_DetectOrientation(int hPage, int mode, int* orientation);

		#endregion

		#region Filters

		[DllImport(EngineLibrary)]
		internal static extern short IRI_ImageInvert(int hPage);

		/// <summary>
		/// Operation 1 dilates, 2 erodes, 4 thins to a skeleton; direction 1 horizontal,
		/// 2 vertical, 3 both.
		/// </summary>
		[DllImport(EngineLibrary)]
		internal static extern short IRI_ImageMorphology(int hPage, int operation, int amount, int direction);

		[DllImport(EngineLibrary)]
		internal static extern short IRI_SmoothChar(int hPage, int mode);

		[DllImport(EngineLibrary)]
		internal static extern short IRI_RemoveHalftone(int hPage, long lReserved);

		[DllImport(EngineLibrary)]
		internal static extern short IRI_RemovePunchHolesEx(int hPage, tag_EDGES* pageEdges, tag_HOLES* holes, long lReserved);

		[DllImport(EngineLibrary)]
		internal static extern short IRI_CorrectLines(int hPage, int mode, tag_LINES* horzLines, tag_LINES* vertLines);

		/// <summary>
		/// Removes the black objects not larger than maxWidth x maxHeight pixels that are at least
		/// minDist pixels away from any other object and fill at most maxAreaPercent of their
		/// bounding rectangle.
		/// </summary>
		[DllImport(EngineLibrary)]
		internal static extern short IRI_RemoveNoise(int hPage, int maxWidth, int maxHeight, int minDist, int maxAreaPercent);

		#endregion

		#region Drivers

		/// <summary>
		/// The mini driver that reads an engine page (given at Initialize) into a pipe.
		/// </summary>
		internal static IntPtr RAS2INLITE_DRIVER
		{
			get { return IRI_GetDriver("RAS2INLITE"); }
		}

		/// <summary>
		/// The mini driver that receives a pipe into a new engine page and hands it to the
		/// IP_TAG_ECALLBACK function.
		/// </summary>
		internal static IntPtr INLITE2RAS_DRIVER
		{
			get { return IRI_GetDriver("INLITE2RAS"); }
		}

		[DllImport(EngineLibrary, CharSet = CharSet.Ansi)]
		private static extern IntPtr IRI_GetDriver(string name);

		#endregion

		#region Windows memory

		[DllImport("kernel32")]
		internal static extern IntPtr GlobalAlloc(int flags, UIntPtr bytes);

		[DllImport("kernel32")]
		internal static extern IntPtr GlobalFree(IntPtr hMem);

		[DllImport("kernel32")]
		internal static extern IntPtr GlobalLock(IntPtr hMem);

		[DllImport("kernel32")]
		internal static extern bool GlobalUnlock(IntPtr hMem);

		[DllImport("kernel32")]
		internal static extern UIntPtr GlobalSize(IntPtr hMem);

		#endregion
	}
}

namespace ZaldeRix.PixIp.Statistics
{
	/// <summary>
	/// A rectangle of a page in pixels; right and bottom are just outside it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct ImageRECT
	{
		public int left;
		public int top;
		public int right;
		public int bottom;
	}

	/// <summary>
	/// How far from each edge (in pixels, 0 for no limit) black borders are looked for, and
	/// whether a white area inside a border is checked for more border beyond it.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct IriBorderParams
	{
		public int maxLeft;
		public int maxTop;
		public int maxRight;
		public int maxBottom;
		public int invertCheck;
	}
}

namespace ZaldeRix.Data
{
	/// <summary>
	/// How far from each edge (in pixels) punch holes are looked for.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct tag_EDGES
	{
		public int top;
		public int bottom;
		public int left;
		public int right;
	}

	/// <summary>
	/// The size range of the punch holes to remove, in pixels.
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct tag_HOLES
	{
		public int minSize;
		public int maxSize;
	}

	/// <summary>
	/// The lines of one direction to find: whether to look for them, whether they must be
	/// straight, their shortest length and largest gap (pixels), and how far they may bend
	/// (percent).
	/// </summary>
	[StructLayout(LayoutKind.Sequential)]
	internal struct tag_LINES
	{
		public int enable;
		public int straight;
		public int minLength;
		public int maxGap;
		public int curvature;
	}
}
