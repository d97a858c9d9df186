using System;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.InteropServices;

namespace ZaldeRix.WinControls
{
    /// <summary>
    /// Lets the designer show BorderMargins as one editable string or as four expandable
    /// sub-properties, and rebuild the value from either.
    /// </summary>
    class BorderMarginsConverter : TypeConverter
    {
        /// <summary>
        /// Performs conversion from one type to another, for example, when storing a
        /// <see cref="BorderMargins"/> as a string.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="culture"></param>
        /// <param name="value"></param>
        /// <param name="destinationType"></param>
        /// <returns></returns>
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (null == destinationType) throw new ArgumentNullException("destinationType");
            // Only BorderMargins to string is handled here; every other pair goes to the base
            // converter.
            if (value is BorderMargins && destinationType == typeof(string))
            {
                BorderMargins margins = (BorderMargins) value;
                // A null culture falls back to the current culture. The separator is its list
                // separator plus a space, so with a comma the margins 2, 3, 4, 1 become "2, 3, 4,
                // 1".
                if (culture == null) culture = CultureInfo.CurrentCulture;
                string sep = culture.TextInfo.ListSeparator + " ";
                TypeConverter intConverter;
                intConverter = TypeDescriptor.GetConverter(typeof (int));
                string[] args = new string[4];

                // Field order Top, Side, BottomToCaption, Bottom must match the order ConvertFrom
                // reads pieces and the order GetProperties sorts.
                int nArg = 0;

                // Note: ConvertToString will raise exception if value cannot be converted.
                args[nArg++] = intConverter.ConvertToString(context, culture, margins.Top);
                args[nArg++] = intConverter.ConvertToString(context, culture, margins.Side);
                args[nArg++] = intConverter.ConvertToString(context, culture, margins.BottomToCaption);
                args[nArg] = intConverter.ConvertToString(context, culture, margins.Bottom);

                return String.Join(sep, args);
            }

            // Always call base
            return base.ConvertTo(context, culture, value, destinationType);
        }

        /// <summary>
        /// Tests whether this <see cref="TypeConverter"/> can convert from the given type.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="sourceType"></param>
        /// <returns></returns>
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            if (sourceType == typeof (string)) return true;
            return base.CanConvertFrom(context, sourceType);
        }

        /// <summary>
        /// Converts the given value to the type of this converter.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="culture"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            if (value == null) throw new ArgumentNullException("value");

            if (value is string)
            {
                if (culture == null) culture = CultureInfo.CurrentCulture;
                // Same separator as ConvertTo.
                string sep = culture.TextInfo.ListSeparator + " ";
                // Split treats each character of the separator as a delimiter and drops empty
                // entries, so "2, 3, 4, 1" and "2,3,4,1" both give four pieces.
                string[] pieces = ((string) value).Split(sep.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
                // Fewer than four pieces throws; pieces after the fourth are ignored.
                if (pieces.Length < 4) throw new NotSupportedException("");
                TypeConverter intConverter;
                intConverter = TypeDescriptor.GetConverter(typeof (int));

                // Each piece is parsed with the culture's integer rules; a piece that is not a
                // number throws from the int converter.
                int top = (int) intConverter.ConvertFromString(context, culture, pieces[0]);
                int side = (int) intConverter.ConvertFromString(context, culture, pieces[1]);
                int bottomToCaption = (int) intConverter.ConvertFromString(context, culture, pieces[2]);
                int bottom = (int) intConverter.ConvertFromString(context, culture, pieces[3]);
                // Every margin must be at least 1; zero or a negative value throws
                // NotSupportedException.
                if (bottom <= 0 || bottom > Int32.MaxValue || bottomToCaption <= 0 || bottomToCaption > Int32.MaxValue ||
                    side <= 0 || side > Int32.MaxValue || top <= 0 || top > Int32.MaxValue) throw new NotSupportedException("");
                return new BorderMargins(top, side, bottomToCaption, bottom);
            }
            // Values that are not strings go to the base converter.
            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Creates an instance of the type that this <see cref="TypeConverter"/>
        /// is associated with.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="propertyValues"></param>
        /// <returns></returns>
        public override object CreateInstance(ITypeDescriptorContext context, System.Collections.IDictionary propertyValues)
        {
            if (propertyValues == null) throw new ArgumentNullException("propertyValues");
            // Keys must match the property names Top, Side, BottomToCaption and Bottom exactly,
            // since the grid passes sub-values under those names.
            object top = propertyValues["Top"];
            object side = propertyValues["Side"];
            object bottomToCaption = propertyValues["BottomToCaption"];
            object bottom = propertyValues["Bottom"];
            // A missing key or a value that is not an int throws rather than falling back to a
            // default.
            if (null == bottom || null == bottomToCaption || null == side || null == top ||
                !(bottom is int) || !(bottomToCaption is int) || !(side is int) || !(top is int)) throw new NotSupportedException("");
            // Same rule as ConvertFrom: every margin must be at least 1.
            if ((int) bottom <= 0 || (int) bottom > Int32.MaxValue || (int) bottomToCaption <= 0 || (int) bottomToCaption > Int32.MaxValue ||
                (int) side <= 0 || (int) side > Int32.MaxValue || (int) top <= 0 || (int) top > Int32.MaxValue) throw new NotSupportedException("");
            return new BorderMargins((int) top, (int) side, (int) bottomToCaption, (int) bottom);
        }

        /// <summary>
        /// True tells the designer to rebuild the whole value through CreateInstance when any
        /// sub-property is edited, since the struct has no setters.
        /// </summary>
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            // Sorts sub-properties in the string order, so the grid lists them as Top, Side,
            // BottomToCaption, Bottom instead of alphabetically.
            return TypeDescriptor.GetProperties(typeof(BorderMargins), attributes).Sort(new string[] { "Top", "Side", "BottomToCaption", "Bottom" });
        }

        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }
    }

    /// <summary>
    /// Keeps size of borders.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(BorderMarginsConverter))]
    [StructLayout(LayoutKind.Sequential)]
    public struct BorderMargins : IEquatable<BorderMargins>
    {
        /// <summary>
        /// Fields are set only in the constructor and no setters exist, so changing one margin
        /// means building a new value. The constructor accepts any values; the at-least-1 rule is
        /// applied only by the converter.
        /// </summary>
        int m_Top;
        int m_Side;
        int m_BottomToCaption;
        int m_Bottom;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="top">Gets margin at top of item.</param>
        /// <param name="side">Gets side margin of item.</param>
        /// <param name="bottomToCaption">Gets margin at bottom of item to caption.</param>
        /// <param name="bottom">Gets margin at bottom of item after caption.</param>
        public BorderMargins(int top, int side, int bottomToCaption, int bottom)
        {
            m_Top = top;
            m_Side = side;
            m_BottomToCaption = bottomToCaption;
            m_Bottom = bottom;
        }

        /// <summary>
        /// Gets margin at top of item.
        /// </summary>
        public int Top { get { return m_Top; } }

        /// <summary>
        /// Gets side margin of item.
        /// </summary>
        public int Side { get { return m_Side; } }

        /// <summary>
        /// Gets margin at bottom of item to caption.
        /// </summary>
        public int BottomToCaption { get { return m_BottomToCaption; } }

        /// <summary>
        /// Gets margin at bottom of item after caption.
        /// </summary>
        public int Bottom { get { return m_Bottom; } }

        /// <summary>
        /// Determines whether the specified <see cref="T:System.Object"/> is equal to the current <see cref="BorderMargins"/>.
        /// </summary>
        /// <returns>
        /// true if the specified <see cref="T:System.Object"/> is equal to the current <see cref="BorderMargins"/>; otherwise, false.
        /// </returns>
        /// <param name="obj">The <see cref="T:System.Object"/> to compare with the current <see cref="BorderMargins"/>. </param>
        /// <filterpriority>2</filterpriority>
        public override bool Equals(object obj)
        {
            // Exact type test, so only a boxed BorderMargins compares by value; null and any other
            // object are unequal.
            return (null != obj) && (obj.GetType() == typeof(BorderMargins)) && Equals((BorderMargins)obj);
        }

        /// <summary>
        /// Serves as a hash function for a particular type. <see cref="M:System.Object.GetHashCode"/> is suitable for use in hashing algorithms and data structures like a hash table.
        /// </summary>
        /// <returns>
        /// A hash code for the current <see cref="BorderMargins"/>.
        /// </returns>
        /// <filterpriority>2</filterpriority>
        public override int GetHashCode()
        {
            // Equal values give equal hashes, but permutations collide: (1, 2, 3, 4) and (4, 3, 2,
            // 1) both give 4.
            return Top ^ Side ^ BottomToCaption ^ Bottom;
        }

        /// <summary>
        /// Determines whether the specified <see cref="BorderMargins"/> instances are equal.
        /// </summary>
        /// <param name="left">The <see cref="BorderMargins"/> instance to the left of the equal sign.</param>
        /// <param name="right">The <see cref="BorderMargins"/> instance to the right of the equal sign.</param>
        /// <returns>
        /// true if <paramref name="left"/> and <paramref name="right"/> are equal; otherwise, false.
        /// </returns>
        public static bool operator ==(BorderMargins left, BorderMargins right)
        {
            // Both operators use the typed Equals, so they compare all four fields without boxing.
            return left.Equals(right);
        }

        /// <summary>
        /// Determines whether the specified <see cref="BorderMargins"/> instances are not equal.
        /// </summary>
        /// <param name="left">The <see cref="BorderMargins"/> instance to the left of the inequal sign.</param>
        /// <param name="right">The <see cref="BorderMargins"/> instance to the right of the inequal sign.</param>
        /// <returns>
        /// true if <paramref name="left"/> and <paramref name="right"/> are not equal; otherwise, false.
        /// </returns>
        public static bool operator !=(BorderMargins left, BorderMargins right)
        {
            return !left.Equals(right);
        }

        /// <summary>
        /// Determines whether the specified <see cref="BorderMargins"/> is equal to the current <see cref="BorderMargins"/>.
        /// </summary>
        /// <returns>
        /// true if the obj parameter is a <see cref="BorderMargins"/> and has the same values as the current <see cref="BorderMargins"/>; otherwise, false.
        /// </returns>
        /// <param name="other">The <see cref="BorderMargins"/> to compare with the current <see cref="BorderMargins"/>. </param>
        public bool Equals(BorderMargins other)
        {
            return Top == other.Top && Side == other.Side && BottomToCaption == other.BottomToCaption && Bottom == other.Bottom;
        }
    }
}
