using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using ZaldeRix.PixCore;

namespace ZaldeRix.Drivers
{
    internal partial class Proxy
    {
        /// <summary>
        /// Dialog result of the driver's settings dialog when it is closed with OK.
        /// </summary>
        private const int IDOK = 1;

        /// <summary>
        /// Describes the driver: its file, the scanner models it runs, its version and level (a
        /// level above 0 is a scanner, 0 a filter).
        /// </summary>
        public NativeDriver.NativeDriverInformation GetDriverInformation()
        {
            List<string> models = new List<string>();
            StringBuilder model = new StringBuilder(256);
            while (PixDflt.PixDrvGetModelName(this.m_Drv, models.Count, model, model.Capacity) == (int)PixDflt.Errors.PIX_SUCCESS)
            {
                models.Add(model.ToString());
            }

            string fullPath = GetModulePath();
            int level = GetDriverLevel();
            return new NativeDriver.NativeDriverInformation(m_DriverName, fullPath, models.ToArray(), null,
                GetFileVersion(fullPath), level > 0 ? DriverType.Scanner : DriverType.Filter, true, level);
        }

        public int GetDriverLevel()
        {
            int level = PixDflt.PixDrvGetLevel(this.m_Drv);
            new RetVal(this.m_Drv, level);
            return level;
        }

        /// <summary>
        /// Passes the data on to the driver; false when the driver wants no more.
        /// </summary>
        public unsafe bool PutData(IData data)
        {
            int ret;
            if (data == null || data.Buffer == null)
            {
                ret = PixDflt.PixDrvSend(this.GetLowestDriver(), (int)CommandId.PutData, 0, 0);
            }
            else
            {
                fixed (byte* buffer = data.Buffer)
                {
                    ret = PixDflt.PixDrvSend(this.GetLowestDriver(), (int)CommandId.PutData, (long)(buffer + data.PassedIndex), data.PassedDataSize);
                }
            }
            new RetVal(this.m_Drv, ret);
            return ret == (int)PixDflt.Errors.PIX_SUCCESS;
        }

        public ITag GetTag(TagId tagId)
        {
            return GetTag(this.GetTagType(tagId), tagId, false);
        }

        public ITag GetDefaultTag(TagId tagId)
        {
            return GetTag(this.GetTagType(tagId), tagId, true);
        }

        public StackPage CheckPage(FeederType feederType)
        {
            int ret = PixDflt.PixDrvSend(this.m_Drv, (int)CommandId.CheckPage, (int)feederType, 0);
            new RetVal(this.m_Drv, ret);
            return (StackPage)ret;
        }

        public bool TagExists(TagId tagId)
        {
            return PixDflt.PixTagGetType(this.GetLowestDriver(), (int)tagId) > 0;
        }

        public ICollection<ITag> GetTagList()
        {
            List<ITag> tags = new List<ITag>();
            int tagId;
            while ((tagId = PixDflt.PixTagEnum(this.GetLowestDriver(), tags.Count)) > 0)
            {
                tags.Add(GetTag((TagId)tagId));
            }
            return tags;
        }

        public DialogResult ShowSettingsDialog(ConfigurationDialogParameter parameter)
        {
            int settings = GetSettingsForConfigurationDialog(parameter);
            int ret = PixDflt.PixDrvDialog(this.m_Drv, parameter.Parent, (int)parameter.DialogType, settings);
            new RetVal(this.m_Drv, ret);
            return (ret == IDOK) ? DialogResult.OK : DialogResult.Cancel;
        }

        public unsafe int Send(int msg, void* param1, void* param2)
        {
            return Send(msg, (long)param1, (long)param2);
        }

        /// <summary>
        /// Returns the file version of a driver, or null when the file has none.
        /// </summary>
        internal static unsafe Version GetFileVersion(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            int size = NativeMethods.GetFileVersionInfoSize(path, IntPtr.Zero);
            if (size <= 0)
            {
                return null;
            }
            sbyte[] info = new sbyte[size];
            fixed (sbyte* buffer = info)
            {
                VS_FIXEDFILEINFO* fixedInfo;
                int length;
                if (!NativeMethods.GetFileVersionInfo(path, 0, size, buffer) ||
                    !NativeMethods.VerQueryValue(buffer, "\\", (IntPtr)(&fixedInfo), (IntPtr)(&length)))
                {
                    return null;
                }
                return new Version(fixedInfo->dwFileVersionMS >> 16 & 0xFFFF, fixedInfo->dwFileVersionMS & 0xFFFF,
                    fixedInfo->dwFileVersionLS >> 16 & 0xFFFF, fixedInfo->dwFileVersionLS & 0xFFFF);
            }
        }

        /// <summary>
        /// The area preview callback: lParam points to the PixAreaPaintInfo of the area to paint.
        /// </summary>
        private unsafe int AreaPreviewDialogCallback(int hWnd, int wMsg, int lParam)
        {
            PixAreaPaintInfo* info = (PixAreaPaintInfo*)lParam;
            using (Graphics graphics = Graphics.FromHdc(new IntPtr(info->hDC)))
            {
                m_AreaPreviewCallback(graphics,
                    Rectangle.FromLTRB(info->clipRect.left, info->clipRect.top, info->clipRect.right, info->clipRect.bottom),
                    Rectangle.FromLTRB(info->destRect.left, info->destRect.top, info->destRect.right, info->destRect.bottom));
            }
            return 0;
        }

        private unsafe string GetModulePath()
        {
            sbyte* fileName = stackalloc sbyte[261];
            int length = NativeMethods.GetModuleFileName(this.m_Drv.ModuleHandle, fileName, 261);
            return (length > 0) ? new string(fileName, 0, length) : null;
        }

        private int GetTagType(TagId tagId)
        {
            int type = PixDflt.PixTagGetType(this.GetLowestDriver(), (int)tagId);
            new RetVal(this.GetLowestDriver(), type);
            return type;
        }

        private int GetTagLength(int tagId, bool bDefault)
        {
            int length = PixDflt.PixTagGetLength(this.GetLowestDriver(), tagId, bDefault ? 1 : 0);
            new RetVal(this.GetLowestDriver(), length);
            return length;
        }

        private unsafe ITag CreateLongTagFromNative(int tagId, bool bDefault)
        {
            TagInt tag = new TagInt((TagId)tagId);
            int length = GetTagLength(tagId, bDefault);
            for (int li = 0; li < length; li++)
            {
                int value;
                new RetVal(this.GetLowestDriver(), PixDflt.PixTagGetLong(this.GetLowestDriver(), tagId, li, bDefault ? 1 : 0, &value));
                tag.Values.Add(value);
            }
            return tag;
        }

        private unsafe ITag CreateLongPtrTagFromNative(int tagId, bool bDefault)
        {
            TagIntPtr tag = new TagIntPtr((TagId)tagId);
            int length = GetTagLength(tagId, bDefault);
            for (int li = 0; li < length; li++)
            {
                long value;
                new RetVal(this.GetLowestDriver(), PixDflt.PixTagGetLongPtr(this.GetLowestDriver(), tagId, li, bDefault ? 1 : 0, &value));
                tag.Values.Add(new IntPtr(value));
            }
            return tag;
        }

        private unsafe ITag CreateRationalTagFromNative(int tagId, bool bDefault)
        {
            Tag<Rational> tag = new Tag<Rational>((TagId)tagId);
            int length = GetTagLength(tagId, bDefault);
            for (int li = 0; li < length; li++)
            {
                RAT value;
                new RetVal(this.GetLowestDriver(), PixDflt.PixTagGetRational(this.GetLowestDriver(), tagId, li, bDefault ? 1 : 0, &value));
                tag.Values.Add(new Rational(value.numerator, value.denominator));
            }
            return tag;
        }

        /// <summary>
        /// The length of an ascii tag counts its characters; the buffer adds the terminator.
        /// </summary>
        private ITag CreateStringTagFromNative(int tagId, bool bDefault)
        {
            int length = GetTagLength(tagId, bDefault);
            IntPtr buffer = Marshal.AllocHGlobal(length + 1);
            try
            {
                Marshal.WriteByte(buffer, length, 0);
                new RetVal(this.GetLowestDriver(), PixDflt.PixTagGetAscii(this.GetLowestDriver(), tagId, bDefault ? 1 : 0, buffer, length + 1));
                return new TagString((TagId)tagId, Marshal.PtrToStringAnsi(buffer));
            }
            finally
            {
                Marshal.FreeHGlobal(buffer);
            }
        }

        private void PixTagSetRational(Tag<Rational> tag)
        {
            TagId id = tag.TagId;
            new RetVal(this.GetLowestDriver(), PixDflt.PixTagSetLength(this.GetLowestDriver(), (int)id, tag.Length));
            for (int li = 0; li < tag.Length; li++)
            {
                new RetVal(this.GetLowestDriver(), PixDflt.PixTagSetRational(this.GetLowestDriver(), (int)id, li,
                    tag.Values[li].Numerator, tag.Values[li].Denominator));
            }
        }

        private void PixTagSetShortMany(PixDflt.TagId msg, TagMany<Int16> tag)
        {
            SendMany(msg, tag, tag.Values.ToArray());
        }

        private void PixTagSetByteMany(PixDflt.TagId msg, TagMany<Byte> tag)
        {
            SendMany(msg, tag, tag.Values.ToArray());
        }

        private void PixTagSetLongMany(PixDflt.TagId msg, TagMany<Int32> tag)
        {
            SendMany(msg, tag, tag.Values.ToArray());
        }

        private void PixTagSetLongPtrMany(PixDflt.TagId msg, TagMany<IntPtr> tag)
        {
            SendMany(msg, tag, tag.Values.ConvertAll(v => v.ToInt64()).ToArray());
        }

        /// <summary>
        /// Sends all values of a tag at once: p1 is the tag id with the value count in its high
        /// 16 bits, p2 the address of the values.
        /// </summary>
        private void SendMany(PixDflt.TagId msg, ITag tag, Array values)
        {
            GCHandle pinned = GCHandle.Alloc(values, GCHandleType.Pinned);
            try
            {
                long param1 = (uint)((int)tag.TagId & 0xFFFF) | ((long)values.Length << 16);
                new RetVal(this.GetLowestDriver(), PixDflt.PixDrvSend(this.GetLowestDriver(), (int)msg, param1,
                    pinned.AddrOfPinnedObject().ToInt64()));
            }
            finally
            {
                pinned.Free();
            }
        }
    }
}
