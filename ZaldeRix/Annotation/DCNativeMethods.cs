using System;
using System.Runtime.InteropServices;

namespace ZaldeRix.Annotation
{
    /// <summary>
    /// Device-context structures handed to GDI through System.Drawing.
    /// </summary>
    internal static class DCNativeMethods
    {
        /// <summary>
        /// The GDI LOGFONT structure, as <see cref="System.Drawing.Font.FromLogFont(object)"/> reads
        /// it.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        internal class LOGFONT
        {
            public int lfHeight;
            public int lfWidth;
            public int lfEscapement;
            public int lfOrientation;
            public int lfWeight;
            public byte lfItalic;
            public byte lfUnderline;
            public byte lfStrikeOut;
            public byte lfCharSet;
            public byte lfOutPrecision;
            public byte lfClipPrecision;
            public byte lfQuality;
            public byte lfPitchAndFamily;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 32)]
            public string lfFaceName;
        }
    }
}
