using System;
using System.Runtime.InteropServices;
using System.Security;
using ZaldeRix.Drivers;
using ZaldeRix.PixCore;

namespace PixTiffn
{
    /// <summary>
    /// Calls into the file format library (pixtiffz.dll): the format environment, documents,
    /// pages and their tag lists. Status results are negative on error; tag lists and tags are
    /// native pointers passed as 64-bit values, zero meaning none.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    internal static class NativeMethods
    {
        /// <summary>
        /// One (format, colour format, compression) combination of a format list of the
        /// environment, with the display names. A format with no colour formats has
        /// bitsPerSample 0.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        internal unsafe struct PixIFFormatEntry
        {
            public int packaging;
            public int features;
            public int samplesPerPixel;
            public int bitsPerSample;
            public int photometric;
            public int compression;
            public fixed char packagingName[64];
            public fixed char extension[16];
            public fixed char colorFormatName[64];
            public fixed char compressionName[64];
        }

        [DllImport("pixtiffz.dll")]
        internal static extern int PixIFEnvNew(out IntPtr env);

        [DllImport("pixtiffz.dll")]
        internal static extern int PixIFEnvFree(IntPtr env);

        /// <summary>
        /// The environment's tag list (0 selects all of its tags).
        /// </summary>
        [DllImport("pixtiffz.dll")]
        internal static extern Int64 PixIFEnvTags(PixIFEnvHandle env, Int32 which);

        /// <summary>
        /// Fills the index-th entry of the format list (PixIFTag); an error past the last one.
        /// </summary>
        [DllImport("pixtiffz.dll")]
        internal static extern unsafe int PixIFEnvFormatGet(PixIFEnvHandle env, Int32 list, Int32 index, PixIFFormatEntry* entry);

        [DllImport("pixtiffz.dll")]
        internal static extern bool PixIFEnvIsHiddenSaveFormat(PixIFEnvHandle env, Int32 packaging, Int32 colorFormat, Int32 compression);

        [DllImport("pixtiffz.dll")]
        internal static extern Int32 PixIFEnvShowSaveFormat(PixIFEnvHandle env, Int32 packaging, Int32 colorFormat, Int32 compression);

        [DllImport("pixtiffz.dll")]
        internal static extern Int32 PixIFEnvHideSaveFormat(PixIFEnvHandle env, Int32 packaging, Int32 colorFormat, Int32 compression);

        [DllImport("pixtiffz.dll")]
        internal static extern int PixIFDocNew(PixIFEnvHandle env, out IntPtr doc);

        [DllImport("pixtiffz.dll")]
        internal static extern int PixIFDocFree(IntPtr doc);

        /// <summary>
        /// Opens the file the document tags name (file name, type, attributes).
        /// </summary>
        [DllImport("pixtiffz.dll")]
        internal static extern Int32 PixIFDocOpen(PixIFDocHandle doc);

        [DllImport("pixtiffz.dll")]
        internal static extern Int32 PixIFDocClose(PixIFDocHandle doc);

        [DllImport("pixtiffz.dll")]
        internal static extern Int32 PixIFDocPageCount(PixIFDocHandle doc);

        [DllImport("pixtiffz.dll")]
        internal static extern Int32 PixIFDocPageDelete(PixIFDocHandle doc, Int32 firstPage, Int32 lastPage);

        [DllImport("pixtiffz.dll")]
        internal static extern Int32 PixIFDocPageMove(PixIFDocHandle doc, Int32 firstPage, Int32 lastPage, Int32 position);

        [DllImport("pixtiffz.dll")]
        internal static extern Int64 PixIFDocTags(PixIFDocHandle doc);

        /// <summary>
        /// Opens a page (numbered from 1) in the given PixIFMode.
        /// </summary>
        [DllImport("pixtiffz.dll")]
        internal static extern Int32 PixIFPageOpen(PixIFDocHandle doc, Int32 pageNo, Int32 mode, out Int64 page);

        [DllImport("pixtiffz.dll")]
        internal static extern Int32 PixIFPageClose(Int64 page);

        [DllImport("pixtiffz.dll")]
        internal static extern Int64 PixIFPageTags(Int64 page);

        [DllImport("pixtiffz.dll")]
        internal static extern Int32 PixIFSetIOFnsW(PixIFDocHandle doc, Int64 ioFunctions);

        [DllImport("pixtiffz.dll")]
        internal static extern Int32 PixIFSetNotifyFns(PixIFDocHandle doc, Int64 notifyFunctions);

        [DllImport("pixtiffz.dll")]
        internal static extern Int64 PixtListFind(Int64 list, Int32 tagId);

        [DllImport("pixtiffz.dll")]
        internal static extern Int32 PixtListInsert(Int64 list, Int64 tag);

        [DllImport("pixtiffz.dll")]
        internal static extern Int32 PixtListRemove(Int64 list, Int32 tagId);

        [DllImport("pixtiffz.dll")]
        internal static extern Int32 PixtListSize(Int64 list);

        [DllImport("pixtiffz.dll")]
        internal static extern Int64 PixtListIndex(Int64 list, Int32 index);

        [DllImport("pixtiffz.dll")]
        internal static extern Int64 PixtTagNew(TagId tagId, IFTagType type, Int32 count);

        [DllImport("pixtiffz.dll")]
        internal static extern Int32 PixtTagSetCount(Int64 tag, Int32 count);

        /// <summary>
        /// Copies count values of the type from data into the tag, from value index on.
        /// </summary>
        [DllImport("pixtiffz.dll")]
        internal static extern Int32 PixtTagSetData(Int64 tag, Int32 index, IFTagType type, Int32 count, IntPtr data);

        [DllImport("pixtiffz.dll")]
        internal static extern Int32 PixtTagGetId(Int64 tag);

        [DllImport("pixtiffz.dll")]
        internal static extern IFTagType PixtTagGetType(Int64 tag);

        [DllImport("pixtiffz.dll")]
        internal static extern Int32 PixtTagGetCount(Int64 tag);

        [DllImport("pixtiffz.dll")]
        internal static extern Int32 PixtTagGetFlags(Int64 tag);

        /// <summary>
        /// The tag's values, owned by the tag.
        /// </summary>
        [DllImport("pixtiffz.dll")]
        internal static extern IntPtr PixtTagGetData(Int64 tag);

        [DllImport("pixtiffz.dll")]
        internal static extern Int32 PixBookmarkRemoveItems(Int64 bookmark);
    }
}
