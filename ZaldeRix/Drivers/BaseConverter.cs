using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using ZaldeRix.PixCore;

namespace ZaldeRix.Drivers
{
    /// <summary>
    /// Converts tag values between managed tags and the file format library's tags. CreateValue
    /// returns an HGlobal buffer the caller frees; CreateTag reads count values from native data.
    /// </summary>
    internal abstract class BaseConverter
    {
        /// <summary>
        /// Flag of an ascii tag whose characters are UTF-16.
        /// </summary>
        private const int UnicodeFlag = 16;

        /// <summary>
        /// The native type for the tag's value type; enums go by their underlying type.
        /// </summary>
        public static IFTagType GetTagType(ITag tag)
        {
            Type t = tag.ValueType;
            if (t.IsEnum)
                t = Enum.GetUnderlyingType(t);

            if (t == typeof(byte))
                return IFTagType.kPixTagByte;
            if (t == typeof(string))
                return IFTagType.kPixTagAscii;
            if (t == typeof(short) || t == typeof(ushort))
                return IFTagType.kPixTagWord;
            if (t == typeof(int) || t == typeof(uint))
                return IFTagType.kPixTagLong;
            if (t == typeof(Rational))
                return IFTagType.kPixTagFloat;
            if (t == typeof(IntPtr) || t == typeof(long))
                return IFTagType.kPixTagPointer;
            throw new PixInvalidTypeException("Unsupported ValueType");
        }

        public static int GetTagFlags(Int64 ifTag)
        {
            return PixTiffn.NativeMethods.PixtTagGetFlags(ifTag);
        }

        /// <summary>
        /// Reads a native tag into a managed one; a zero tag gives null.
        /// </summary>
        public static ITag ToITag(Int64 ifTag)
        {
            if (ifTag == 0)
                return null;

            BaseConverter converter;
            switch (PixTiffn.NativeMethods.PixtTagGetType(ifTag))
            {
                case IFTagType.kPixTagByte:
                    converter = new ByteConverter();
                    break;
                case IFTagType.kPixTagAscii:
                    if ((GetTagFlags(ifTag) & UnicodeFlag) != 0)
                        converter = new UnicodeConverter();
                    else
                        converter = new AsciiConverter();
                    break;
                case IFTagType.kPixTagWord:
                    converter = new ShortConverter();
                    break;
                case IFTagType.kPixTagLong:
                    converter = new LongConverter();
                    break;
                case IFTagType.kPixTagFloat:
                    converter = new RationalConverter();
                    break;
                case IFTagType.kPixTagPointer:
                    converter = new LongPtrConverter();
                    break;
                default:
                    throw new PixInvalidTypeException("Unsupported ValueType");
            }

            return converter.CreateTag((TagId)PixTiffn.NativeMethods.PixtTagGetId(ifTag),
                PixTiffn.NativeMethods.PixtTagGetData(ifTag), PixTiffn.NativeMethods.PixtTagGetCount(ifTag));
        }

        public virtual IFTagType GetValueType(ITag tag)
        {
            return GetTagType(tag);
        }

        public virtual int GetValuesCountForNativeData(ITag tag)
        {
            return tag.Length;
        }

        public abstract IntPtr CreateValue(ITag tag);

        public abstract ITag CreateTag(TagId tagId, IntPtr data, int count);

        /// <summary>
        /// Writes the tag's values one by one into a new HGlobal buffer of elementSize-byte elements.
        /// </summary>
        protected static IntPtr CreateBuffer(ITag tag, int elementSize, Action<IntPtr, object> write)
        {
            IntPtr buffer = Marshal.AllocHGlobal(Math.Max(1, tag.Length * elementSize));
            for (int i = 0; i < tag.Length; i++)
            {
                write(buffer + i * elementSize, tag.Values[i]);
            }
            return buffer;
        }
    }

    internal class ByteConverter : BaseConverter
    {
        public override IntPtr CreateValue(ITag tag)
        {
            return CreateBuffer(tag, 1, (p, v) => Marshal.WriteByte(p, Convert.ToByte(v)));
        }

        public override ITag CreateTag(TagId tagId, IntPtr data, int count)
        {
            Tag<byte> tag = new Tag<byte>(tagId);
            for (int i = 0; i < count; i++)
                tag.Values.Add(Marshal.ReadByte(data, i));
            return tag;
        }
    }

    internal class ShortConverter : BaseConverter
    {
        public override IntPtr CreateValue(ITag tag)
        {
            return CreateBuffer(tag, 2, (p, v) => Marshal.WriteInt16(p, Convert.ToInt16(v)));
        }

        public override ITag CreateTag(TagId tagId, IntPtr data, int count)
        {
            Tag<short> tag = new Tag<short>(tagId);
            for (int i = 0; i < count; i++)
                tag.Values.Add(Marshal.ReadInt16(data, i * 2));
            return tag;
        }
    }

    internal class LongConverter : BaseConverter
    {
        public override IntPtr CreateValue(ITag tag)
        {
            return CreateBuffer(tag, 4, (p, v) => Marshal.WriteInt32(p, Convert.ToInt32(v)));
        }

        public override ITag CreateTag(TagId tagId, IntPtr data, int count)
        {
            TagInt tag = new TagInt(tagId);
            for (int i = 0; i < count; i++)
                tag.Values.Add(Marshal.ReadInt32(data, i * 4));
            return tag;
        }
    }

    internal class RationalConverter : BaseConverter
    {
        public override IntPtr CreateValue(ITag tag)
        {
            return CreateBuffer(tag, 8, (p, v) =>
            {
                Rational r = (Rational)v;
                Marshal.WriteInt32(p, r.Numerator);
                Marshal.WriteInt32(p + 4, r.Denominator);
            });
        }

        public override ITag CreateTag(TagId tagId, IntPtr data, int count)
        {
            Tag<Rational> tag = new Tag<Rational>(tagId);
            for (int i = 0; i < count; i++)
                tag.Values.Add(new Rational(Marshal.ReadInt32(data, i * 8), Marshal.ReadInt32(data, i * 8 + 4)));
            return tag;
        }
    }

    internal class LongPtrConverter : BaseConverter
    {
        public override IntPtr CreateValue(ITag tag)
        {
            return CreateBuffer(tag, 8, (p, v) => Marshal.WriteInt64(p, (v is IntPtr) ? ((IntPtr)v).ToInt64() : Convert.ToInt64(v)));
        }

        public override ITag CreateTag(TagId tagId, IntPtr data, int count)
        {
            TagIntPtr tag = new TagIntPtr(tagId);
            for (int i = 0; i < count; i++)
                tag.Values.Add(new IntPtr(Marshal.ReadInt64(data, i * 8)));
            return tag;
        }
    }

    /// <summary>
    /// Ascii tags hold one zero-terminated string in the default ANSI code page; the count
    /// includes the terminator.
    /// </summary>
    internal class AsciiConverter : BaseConverter
    {
        public override int GetValuesCountForNativeData(ITag tag)
        {
            return Encoding.Default.GetByteCount(GetString(tag)) + 1;
        }

        public override IntPtr CreateValue(ITag tag)
        {
            return Marshal.StringToHGlobalAnsi(GetString(tag));
        }

        public override ITag CreateTag(TagId tagId, IntPtr data, int count)
        {
            return new TagString(tagId, Marshal.PtrToStringAnsi(data));
        }

        protected static string GetString(ITag tag)
        {
            return (tag.Length != 0) ? (string)tag.Value : "";
        }
    }

    /// <summary>
    /// Ascii tags flagged as Unicode hold UTF-16 characters; the count includes the terminator.
    /// </summary>
    internal class UnicodeConverter : AsciiConverter
    {
        public override int GetValuesCountForNativeData(ITag tag)
        {
            return GetString(tag).Length + 1;
        }

        public override IntPtr CreateValue(ITag tag)
        {
            return Marshal.StringToHGlobalUni(GetString(tag));
        }

        public override ITag CreateTag(TagId tagId, IntPtr data, int count)
        {
            return new TagString(tagId, Marshal.PtrToStringUni(data));
        }
    }
}
