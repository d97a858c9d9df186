using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;

namespace ZaldeRix.Annotation.PropertyGridSupport
{
    #region Helpers

    /// <summary>
    /// Shared pieces of the converters below.
    /// </summary>
    static class ConverterSupport
    {
        /// <summary>
        /// Largest coordinate or size the limited converters accept, the extent of the 16-bit GDI
        /// coordinate space.
        /// </summary>
        public const float MaxCoordinate = 32767f;

        /// <summary>
        /// Gives each subproperty that <see cref="PropertyLocalizer"/> knows a localized display
        /// name; the others are left as they are.
        /// </summary>
        public static PropertyDescriptorCollection Localize(PropertyDescriptorCollection properties)
        {
            if (properties == null)
                return null;

            PropertyDescriptor[] result = new PropertyDescriptor[properties.Count];
            for (int i = 0; i < properties.Count; i++)
            {
                PropertyDescriptor property = properties[i];
                string key = PropertyLocalizer.GetLocalizedPropertyName(property.Name);
                result[i] = key == property.Name ? property :
                    TypeDescriptor.CreateProperty(property.ComponentType, property, new PixAnnDisplayNameAttribute(key));
            }
            return new PropertyDescriptorCollection(result);
        }

        /// <summary>
        /// Throws NotSupportedException with the localized message unless
        /// <paramref name="valid"/>.
        /// </summary>
        public static void Check(bool valid)
        {
            if (!valid)
                throw new NotSupportedException(AnnStrings.InvalidPropertyValue);
        }

        /// <summary>
        /// Gets the value the property being edited has now; null when there is none to read
        /// (no context, or several objects selected).
        /// </summary>
        public static object CurrentValue(ITypeDescriptorContext context)
        {
            if (context == null || context.PropertyDescriptor == null || context.Instance == null || context.Instance is Array)
                return null;
            return context.PropertyDescriptor.GetValue(context.Instance);
        }
    }

    #endregion

    #region Enumerations

    /// <summary>
    /// Shows enumeration values by their localized names (<see cref="PropertyLocalizer"/>) and reads
    /// those names back; names without a localization are shown and read as they are.
    /// </summary>
    class LocalizedEnumConverter : EnumConverter
    {
        public LocalizedEnumConverter(Type type)
            : base(type)
        {
        }

        /// <summary>
        /// The localized name of a value. Of several names for one value, the first that has a
        /// localization is used.
        /// </summary>
        private string GetDisplayName(object value)
        {
            foreach (string name in Enum.GetNames(EnumType))
            {
                if (Equals(Enum.Parse(EnumType, name), value))
                {
                    string text = PropertyLocalizer.GetLocalizedPropertyValue(name);
                    if (text != name)
                        return text;
                }
            }
            return null;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && value.GetType() == EnumType)
            {
                string text = GetDisplayName(value);
                if (text != null)
                    return text;
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text != null)
            {
                foreach (object item in Enum.GetValues(EnumType))
                {
                    if (string.Equals(GetDisplayName(item), text.Trim(), StringComparison.CurrentCultureIgnoreCase))
                        return item;
                }
            }
            return base.ConvertFrom(context, culture, value);
        }

        /// <summary>
        /// Each value is offered once, even when the enumeration has several names for it.
        /// </summary>
        public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
        {
            List<object> values = new List<object>();
            foreach (object item in base.GetStandardValues(context))
            {
                if (!values.Contains(item))
                    values.Add(item);
            }
            return new StandardValuesCollection(values);
        }
    }

    #endregion

    #region Item structures

    /// <summary>
    /// Shows an item structure as a set of subproperties. Since the structure is a value type, a
    /// subproperty edit rebuilds the whole structure through <see cref="CreateInstance"/>, as
    /// <see cref="RoundedConverter"/> does: the current value (or a new one) with the edited
    /// subproperties set.
    /// </summary>
    abstract class ItemStructConverter : ExpandableObjectConverter
    {
        /// <summary>
        /// A new structure, used when the current value cannot be read.
        /// </summary>
        protected abstract object NewValue();

        /// <summary>
        /// The summary text of a value; empty unless a converter has one.
        /// </summary>
        protected virtual string Summary(object value)
        {
            return string.Empty;
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value != null && !(value is string))
                return Summary(value);
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            if (propertyValues == null)
                throw new ArgumentNullException("propertyValues");

            // The boxed copy is changed through the property setters, which check the values.
            object result = ConverterSupport.CurrentValue(context) ?? NewValue();
            foreach (PropertyDescriptor property in TypeDescriptor.GetProperties(result))
            {
                if (!property.IsReadOnly && propertyValues.Contains(property.Name))
                    property.SetValue(result, propertyValues[property.Name]);
            }
            return result;
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            return ConverterSupport.Localize(base.GetProperties(context, value, attributes));
        }
    }

    class ItemTextConverter : ItemStructConverter
    {
        protected override object NewValue()
        {
            return new ItemText("");
        }

        protected override string Summary(object value)
        {
            return ((ItemText)value).Text ?? string.Empty;
        }
    }

    class FontInfoConverter : ItemStructConverter
    {
        protected override object NewValue()
        {
            return new ItemText("").FontInfo;
        }
    }

    class ItemLineConverter : ItemStructConverter
    {
        protected override object NewValue()
        {
            return new ItemLine(Color.Black);
        }
    }

    class ItemArrowTipConverter : ItemStructConverter
    {
        protected override object NewValue()
        {
            return new ItemArrowTip(true);
        }
    }

    class ItemCaptionConverter : ItemStructConverter
    {
        protected override object NewValue()
        {
            return new ItemCaption("");
        }

        protected override string Summary(object value)
        {
            return ((ItemCaption)value).Text.Text ?? string.Empty;
        }
    }

    class ItemImageConverter : ItemStructConverter
    {
        protected override object NewValue()
        {
            return new ItemImage((Image)null);
        }
    }

    /// <summary>
    /// The points are rebuilt into a new list, so the edited item shares no list with the value
    /// it came from.
    /// </summary>
    class ItemPointsConverter : ItemStructConverter
    {
        protected override object NewValue()
        {
            return new ItemPoints(false);
        }

        protected override string Summary(object value)
        {
            return AnnStrings.PropValPoints;
        }

        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            if (propertyValues == null)
                throw new ArgumentNullException("propertyValues");

            object closed = propertyValues["Closed"];
            IEnumerable<PointF> points = propertyValues["Points"] as IEnumerable<PointF>;
            ConverterSupport.Check(closed is bool && points != null);

            ItemPoints result = new ItemPoints((bool)closed);
            foreach (PointF point in points)
                result.Points.Add(point);
            return result;
        }
    }

    /// <summary>
    /// The tabs are rebuilt into a new list, so the edited item shares no list with the value it
    /// came from.
    /// </summary>
    class ItemTabsConverter : ItemStructConverter
    {
        protected override object NewValue()
        {
            return new ItemTabs(1f);
        }

        protected override string Summary(object value)
        {
            return AnnStrings.PropValTabs;
        }

        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            if (propertyValues == null)
                throw new ArgumentNullException("propertyValues");

            object defaultTab = propertyValues["Default"];
            IEnumerable<float> tabs = propertyValues["Tabs"] as IEnumerable<float>;
            ConverterSupport.Check(defaultTab is float && (float)defaultTab > 0 && tabs != null);

            ItemTabs result = new ItemTabs((float)defaultTab);
            foreach (float tab in tabs)
                result.Tabs.Add(tab);
            return result;
        }
    }

    #endregion

    #region Limited values

    /// <summary>
    /// An item size: width and height from 0 to <see cref="ConverterSupport.MaxCoordinate"/>.
    /// </summary>
    class LimitedSizeConverter : SizeConverter
    {
        private static object Checked(object value)
        {
            Size size = (Size)value;
            ConverterSupport.Check(size.Width >= 0 && size.Height >= 0 &&
                size.Width <= ConverterSupport.MaxCoordinate && size.Height <= ConverterSupport.MaxCoordinate);
            return size;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return Checked(base.ConvertFrom(context, culture, value));
        }

        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            return Checked(base.CreateInstance(context, propertyValues));
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            return ConverterSupport.Localize(base.GetProperties(context, value, attributes));
        }
    }

    /// <summary>
    /// An item location: coordinates from -<see cref="ConverterSupport.MaxCoordinate"/> to
    /// <see cref="ConverterSupport.MaxCoordinate"/>.
    /// </summary>
    class LimitedPointConverter : PointConverter
    {
        private static object Checked(object value)
        {
            Point point = (Point)value;
            ConverterSupport.Check(Math.Abs(point.X) <= ConverterSupport.MaxCoordinate && Math.Abs(point.Y) <= ConverterSupport.MaxCoordinate);
            return point;
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            return Checked(base.ConvertFrom(context, culture, value));
        }

        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            return Checked(base.CreateInstance(context, propertyValues));
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            return ConverterSupport.Localize(base.GetProperties(context, value, attributes));
        }
    }

    /// <summary>
    /// A PointF shown as "X; Y" (with the culture's list separator) and edited through its X and
    /// Y subproperties, each limited as <see cref="LimitedFloatConverter"/> limits a number.
    /// </summary>
    class LimitedPointFConverter : ExpandableObjectConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
        {
            return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
        }

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            string text = value as string;
            if (text == null)
                return base.ConvertFrom(context, culture, value);

            if (culture == null)
                culture = CultureInfo.CurrentCulture;
            string[] parts = text.Split(culture.TextInfo.ListSeparator[0]);
            ConverterSupport.Check(parts.Length == 2);

            TypeConverter number = new LimitedFloatConverter();
            return new PointF((float)number.ConvertFromString(context, culture, parts[0]),
                (float)number.ConvertFromString(context, culture, parts[1]));
        }

        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value is PointF)
            {
                if (culture == null)
                    culture = CultureInfo.CurrentCulture;
                PointF point = (PointF)value;
                TypeConverter number = TypeDescriptor.GetConverter(typeof(float));
                return number.ConvertToString(context, culture, point.X) + culture.TextInfo.ListSeparator + " " +
                    number.ConvertToString(context, culture, point.Y);
            }
            return base.ConvertTo(context, culture, value, destinationType);
        }

        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }

        public override object CreateInstance(ITypeDescriptorContext context, IDictionary propertyValues)
        {
            if (propertyValues == null)
                throw new ArgumentNullException("propertyValues");

            object x = propertyValues["X"];
            object y = propertyValues["Y"];
            ConverterSupport.Check(x is float && y is float &&
                Math.Abs((float)x) <= ConverterSupport.MaxCoordinate && Math.Abs((float)y) <= ConverterSupport.MaxCoordinate);
            return new PointF((float)x, (float)y);
        }

        public override PropertyDescriptorCollection GetProperties(ITypeDescriptorContext context, object value, Attribute[] attributes)
        {
            return ConverterSupport.Localize(TypeDescriptor.GetProperties(typeof(PointF), attributes)).Sort(new string[] { "X", "Y" });
        }
    }

    /// <summary>
    /// A coordinate from -<see cref="ConverterSupport.MaxCoordinate"/> to
    /// <see cref="ConverterSupport.MaxCoordinate"/>.
    /// </summary>
    class LimitedFloatConverter : SingleConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            object result = base.ConvertFrom(context, culture, value);
            ConverterSupport.Check(Math.Abs((float)result) <= ConverterSupport.MaxCoordinate);
            return result;
        }
    }

    /// <summary>
    /// A number greater than zero.
    /// </summary>
    class PositiveFloatConverter : SingleConverter
    {
        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
        {
            object result = base.ConvertFrom(context, culture, value);
            ConverterSupport.Check((float)result > 0);
            return result;
        }
    }

    /// <summary>
    /// An image property that shows "(none)" (localized) when there is no image.
    /// </summary>
    class FilteredImageConverter : ImageConverter
    {
        public override object ConvertTo(ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType)
        {
            if (destinationType == typeof(string) && value == null)
                return AnnStrings.PropValBracedNone;
            return base.ConvertTo(context, culture, value, destinationType);
        }
    }

    #endregion
}
