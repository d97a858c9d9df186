/*
 * Declares imports from pixtiffz.dll for reading and changing bookmarks addressed by Int64
 * handles, plus the structs for a link target page. Each function returns an Int32 status and
 * hands back results through ref or pointer arguments.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;

namespace ZaldeRix
{
    [SuppressUnmanagedCodeSecurity]
    class PdfNativeMethods
    {
        /// <summary>
        /// Sequential layout keeps the four doubles in declared order, so the struct lines up field
        /// by field with the native rectangle.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct PixRect
        {
            public double dLeft;
            public double dTop;
            public double dRight;
            public double dBottom;
        };

        /// <summary>
        /// PixRect is embedded by value, giving two Int32 fields, a double, then four doubles, in
        /// that order.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct PixLinkDestPage
        {
            public Int32 nPage;
            public Int32 eDisplayMode;
            public double dZoom;
            public PixRect Rect;
        };

        [DllImport("pixtiffz.dll")]
        internal static extern Int32 PixBookmarkGetCount(Int64 hBookmark,
                                   ref Int32 nCount);
        [DllImport("pixtiffz.dll")]
        internal static extern Int32 PixBookmarkGetItem(Int64 hBookmark,
                                               Int32 nIndex,
                                               ref Int64 pBookmarkItem);
        [DllImport("pixtiffz.dll")]
        internal static extern Int32 PixBookmarkAddItem(Int64 hBookmark,
                                  ref Int32 pnAddedIndex);
        /// <summary>
        /// The title comes back as a raw pointer that the caller must turn into a string.
        /// </summary>
        [DllImport("pixtiffz.dll")]
        internal static extern Int32 PixBookmarkGetTitle(Int64 hBookmark,
                                               ref IntPtr pTitle);
        /// <summary>
        /// CharSet.Unicode marshals the title as UTF-16 characters.
        /// </summary>
        [DllImport("pixtiffz.dll",
                   CharSet = CharSet.Unicode)]
        internal static extern Int32 PixBookmarkSetTitle(Int64 hBookmark,
                                           String sTitle);
        [DllImport("pixtiffz.dll")]
        internal static extern unsafe Int32 PixBookmarkGetLinkDestPage(Int64 hBookmark,
                                             PixLinkDestPage* pLinkDestPage);
        [DllImport("pixtiffz.dll")]
        internal static extern unsafe Int32 PixBookmarkSetLinkDestPage(Int64 hBookmark,
                                      PixLinkDestPage* pLinkDestPage);
    }
}
