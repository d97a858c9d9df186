using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;

namespace ZaldeRix.Drivers
{
    /// <summary>
    /// Calls into the driver framework (pixdfltz.dll): linking and messaging drivers and their
    /// tags. Every call returns a status, negative on error, unless noted.
    /// </summary>
    [SuppressUnmanagedCodeSecurity]
    public static class PixDflt
    {
        /// <summary>
        /// Serializes the process-wide driver directory setting while drivers are listed.
        /// </summary>
        internal static readonly object m_Lock = new object();

        private static bool m_Initialized = false;

        public enum Errors
        {
            PIX_SUCCESS = 0,
            /// <summary>
            /// Returned to a native caller when a managed driver fails without an error code.
            /// </summary>
            PIX_ERROR = -1
        }

        /// <summary>
        /// Driver messages for tags. p1 of a tag message carries the tag id in its low 16 bits and
        /// the value index (or, for the MANY messages, the value count) in its high 16 bits.
        /// </summary>
        public enum TagId
        {
            PIX_TAG_SET_LENGTH = 800,
            PIX_TAG_SET_LONG = 801,
            PIX_TAG_SET_ASCII = 802,
            PIX_TAG_SET_LONG_PTR = 804,
            PIX_TAG_GET_LONG = 816,
            PIX_TAG_GET_ASCII = 817,
            PIX_TAG_GET_RATIONAL = 818,
            PIX_TAG_GET_LONG_PTR = 820,
            PIX_TAG_SET_SHORT_MANY = 824,
            PIX_TAG_SET_BYTE_MANY = 825,
            PIX_TAG_SET_LONG_MANY = 826,
            PIX_TAG_SET_LONG_PTR_MANY = 827
        }

        [DllImport("pixdfltz.dll")]
        private static extern int PixDfltInitialize();

        /// <summary>
        /// Runs the native initializer once; like PixmDln.Init, a failed initialize is not retried.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        public static void Init()
        {
            if (!m_Initialized)
            {
                m_Initialized = true;
                new RetVal(PixDfltInitialize());
            }
        }

        [DllImport("pixdfltz.dll")]
        internal static extern int PixDrvLink(PixDriverHandle drv, PixDriverHandle next);

        [DllImport("pixdfltz.dll")]
        internal static extern int PixDrvLink(PixDriverHandle drv, IntPtr next);

        [DllImport("pixdfltz.dll")]
        internal static extern int PixDrvSend(PixDriverHandle drv, int msg, long param1, long param2);

        [DllImport("pixdfltz.dll")]
        internal static extern int PixDrvInitialize(PixDriverHandle drv, [MarshalAs(UnmanagedType.LPStr)] string name, long initParam);

        [DllImport("pixdfltz.dll")]
        internal static extern int PixDrvGetString(PixDriverHandle drv, int stringId, IntPtr buffer);

        [DllImport("pixdfltz.dll")]
        internal static extern int PixDrvGetLevel(PixDriverHandle drv);

        [DllImport("pixdfltz.dll")]
        internal static extern int PixDrvGetModelName(PixDriverHandle drv, int index, StringBuilder model, int size);

        [DllImport("pixdfltz.dll")]
        internal static extern int PixDrvDialog(PixDriverHandle drv, IntPtr parent, int dialogType, int settings);

        [DllImport("pixdfltz.dll")]
        internal static extern int PixTagSetLength(PixDriverHandle drv, int tag, int length);

        [DllImport("pixdfltz.dll")]
        internal static extern int PixTagSetLong(PixDriverHandle drv, int tag, int index, int value);

        [DllImport("pixdfltz.dll")]
        internal static extern int PixTagSetLongPtr(PixDriverHandle drv, int tag, int index, long value);

        [DllImport("pixdfltz.dll")]
        internal static extern int PixTagSetAscii(PixDriverHandle drv, int tag, IntPtr value);

        [DllImport("pixdfltz.dll")]
        internal static extern int PixTagSetRational(PixDriverHandle drv, int tag, int index, int numerator, int denominator);

        /// <summary>
        /// Returns the tag's native type (1, 3, 4 long, 2 ascii, 5 rational, 6 long pointer), or
        /// an error when the driver has no such tag.
        /// </summary>
        [DllImport("pixdfltz.dll")]
        internal static extern int PixTagGetType(PixDriverHandle drv, int tag);

        /// <summary>
        /// The getters read the current value, or the default one when useDefault is 1. The length
        /// of an ascii tag counts its characters.
        /// </summary>
        [DllImport("pixdfltz.dll")]
        internal static extern int PixTagGetLength(PixDriverHandle drv, int tag, int useDefault);

        [DllImport("pixdfltz.dll")]
        internal static extern unsafe int PixTagGetLong(PixDriverHandle drv, int tag, int index, int useDefault, int* value);

        [DllImport("pixdfltz.dll")]
        internal static extern unsafe int PixTagGetLongPtr(PixDriverHandle drv, int tag, int index, int useDefault, long* value);

        [DllImport("pixdfltz.dll")]
        internal static extern unsafe int PixTagGetRational(PixDriverHandle drv, int tag, int index, int useDefault, RAT* value);

        [DllImport("pixdfltz.dll")]
        internal static extern int PixTagGetAscii(PixDriverHandle drv, int tag, int useDefault, IntPtr buffer, int size);

        /// <summary>
        /// Returns the id of the driver's index-th tag, or a negative value past the last one.
        /// </summary>
        [DllImport("pixdfltz.dll")]
        internal static extern int PixTagEnum(PixDriverHandle drv, int index);

        [DllImport("pixdfltz.dll")]
        internal static extern int PixTagSaveFileEx(PixDriverHandle drv, IntPtr saveCallback, IntPtr saveParams);

        [DllImport("pixdfltz.dll")]
        internal static extern int PixTagRestoreFileEx(PixDriverHandle drv, IntPtr loadCallback, IntPtr loadParams);

        [DllImport("pixdfltz.dll")]
        internal static extern int PixTagSaveValue(PixDriverHandle drv, int tag);

        [DllImport("pixdfltz.dll")]
        internal static extern int PixTagRestoreValue(PixDriverHandle drv, int tag);

        [DllImport("pixdfltz.dll")]
        internal static extern int PixTagFlushValue(PixDriverHandle drv, int tag);

        [DllImport("pixdfltz.dll")]
        internal static extern int PixAreaDialogSetCallback(PixDriverHandle drv, long callback, int param);
    }
}
