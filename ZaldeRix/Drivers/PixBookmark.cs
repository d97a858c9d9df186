using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace ZaldeRix.Drivers
{
    /// <summary>
    /// Reads and writes the bookmark tree a document keeps under a bookmark handle: each item has
    /// a title, a destination and child items of its own.
    /// </summary>
    internal static class PixBookmark
    {
        public static unsafe void GetBookmarks(Int64 hBookmark, List<Bookmark> bookmarks)
        {
            int count = 0;
            new RetVal(PdfNativeMethods.PixBookmarkGetCount(hBookmark, ref count));
            for (int i = 0; i < count; i++)
            {
                Int64 item = 0;
                new RetVal(PdfNativeMethods.PixBookmarkGetItem(hBookmark, i, ref item));

                Bookmark bookmark = new Bookmark();
                IntPtr title = IntPtr.Zero;
                new RetVal(PdfNativeMethods.PixBookmarkGetTitle(item, ref title));
                if (title != IntPtr.Zero)
                {
                    bookmark.Title = Marshal.PtrToStringUni(title);
                }

                PdfNativeMethods.PixLinkDestPage dest;
                new RetVal(PdfNativeMethods.PixBookmarkGetLinkDestPage(item, &dest));
                DestPageLink link = new DestPageLink();
                link.PageNumber = dest.nPage;
                link.Mode = (DestDisplayMode)dest.eDisplayMode;
                link.Zoom = dest.dZoom;
                link.Rect = new DestPageRect(dest.Rect.dLeft, dest.Rect.dTop, dest.Rect.dRight, dest.Rect.dBottom);
                bookmark.Link = link;

                GetBookmarks(item, bookmark.ChildItems);
                bookmarks.Add(bookmark);
            }
        }

        /// <summary>
        /// Appends the bookmarks, with their children, as items of the handle.
        /// </summary>
        public static unsafe void SetBookmarks(List<Bookmark> bookmarks, Int64 hBookmark)
        {
            foreach (Bookmark bookmark in bookmarks)
            {
                int index = 0;
                new RetVal(PdfNativeMethods.PixBookmarkAddItem(hBookmark, ref index));
                Int64 item = 0;
                new RetVal(PdfNativeMethods.PixBookmarkGetItem(hBookmark, index, ref item));
                new RetVal(PdfNativeMethods.PixBookmarkSetTitle(item, bookmark.Title));

                PdfNativeMethods.PixLinkDestPage dest;
                dest.nPage = bookmark.Link.PageNumber;
                dest.eDisplayMode = (int)bookmark.Link.Mode;
                dest.dZoom = bookmark.Link.Zoom;
                dest.Rect.dLeft = bookmark.Link.Rect.Left;
                dest.Rect.dTop = bookmark.Link.Rect.Top;
                dest.Rect.dRight = bookmark.Link.Rect.Right;
                dest.Rect.dBottom = bookmark.Link.Rect.Bottom;
                new RetVal(PdfNativeMethods.PixBookmarkSetLinkDestPage(item, &dest));

                SetBookmarks(bookmark.ChildItems, item);
            }
        }
    }
}
