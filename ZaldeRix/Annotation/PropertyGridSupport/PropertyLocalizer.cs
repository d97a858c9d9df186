/*
 * Maps property names to resource names and enumeration value names to localized text, and
 * converts a SizeF corner-roundness value for a property grid. RoundedConverter shows the SizeF as
 * two integer percentages. Each percentage is the stored fraction times 200, so fractions from 0
 * to 0.5 appear as 0 to 100. GetProperties exposes Width and Height through
 * RoundedPropertyDescriptor, whose GetValue applies the same scaling. The grid then rebuilds a
 * SizeF through CreateInstance, which divides by 200.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;

namespace ZaldeRix.Annotation.PropertyGridSupport
{
    #region Internal classes

    /// <summary>
    /// Encapsulates propery names and values localization.
    /// </summary>
    static class PropertyLocalizer
    {
        /// <summary>
        /// Returns the resource name of the localized version of specified property name.
        /// </summary>
        public static string GetLocalizedPropertyName(
            string propName
            )
        {
            // Starting from the input means any unlisted name, null included, is returned
            // unchanged.
            string rs = propName;

            // Only these six names are remapped, and only to a resource name with a "Prop" prefix,
            // not to display text; the caller must look up the resource.
            switch (propName)
            {
                case "Name":
                    rs = "PropName";
                    break;
                case "Size":
                    rs = "PropSize";
                    break;
                case "Bold":
                    rs = "PropBold";
                    break;
                case "Italic":
                    rs = "PropItalic";
                    break;
                case "Width":
                    rs = "PropWidth";
                    break;
                case "Height":
                    rs = "PropHeight";
                    break;
                default:
                    break;
            }

            return rs;
        }


        /// <summary>
        /// Returns localized version of specified property item value.
        /// </summary>
        public static string GetLocalizedPropertyValue(
            string propValue
            )
        {
            // Unmatched or null values pass through as they are, so the grid shows the raw
            // enumeration name.
            string rs = propValue;

            // Unlike the name mapping, each case returns the already localized string from
            // AnnStrings.
            switch (propValue)
            {
                case "Right":
                    rs = AnnStrings.PropRight;
                    break;
                case "Left":
                    rs = AnnStrings.PropLeft;
                    break;
                case "Center":
                    rs = AnnStrings.PropCenter;
                    break;
                case "Top":
                    rs = AnnStrings.PropTop;
                    break;
                case "Bottom":
                    rs = AnnStrings.PropBottom;
                    break;
                case "Portrait":
                    rs = AnnStrings.PropPortrait;
                    break;
                case "Landscape":
                    rs = AnnStrings.PropLandscape;
                    break;
                case "Rotated180":
                    rs = AnnStrings.PropRotated180;
                    break;
                case "Rotated270":
                    rs = AnnStrings.PropRotated270;
                    break;
                case "PortM":
                    rs = AnnStrings.PropPortM;
                    break;
                case "LandM":
                    rs = AnnStrings.PropLandM;
                    break;
                case "Rotated180M":
                    rs = AnnStrings.PropRotated180M;
                    break;
                case "Rotated270M":
                    rs = AnnStrings.PropRotated270M;
                    break;
                case "None":
                    rs = AnnStrings.PropNone;
                    break;
                case "FixedItemOrientation":
                    rs = AnnStrings.PropFixedItemOrientation;
                    break;
                case "FixedItemScaling":
                    rs = AnnStrings.PropFixedItemScaling;
                    break;
                case "FixedItemScaleAndOrientation":
                    rs = AnnStrings.PropFixedItemScaleAndOrientation;
                    break;
                default:
                    break;
            }

            return rs;
        }

    }   // end of PropertyLocalizer.

    #endregion


    /// <summary>
    /// Provides property-grid type converter, which represents SizeF value
    /// as a pair of percentage-valued subproperties.
    /// </summary>
    internal class RoundedConverter : TypeConverter
    {

        /// <summary>
        /// Formats a SizeF as text, returning the two special words for an empty or half-and-half
        /// size; every other value or target type goes to the base converter.
        /// </summary>
        public override object ConvertTo(
            ITypeDescriptorContext context,
            CultureInfo culture,
            object value,
            Type destinationType
            )
        {
            // Checked first so that a null target type fails clearly instead of silently skipping
            // the SizeF branch.
            if (destinationType == null)
                throw new ArgumentNullException("destinationType");

            if ((value is SizeF) && (destinationType == typeof(string)))
            {

                SizeF si = (SizeF)value;

                // A null culture falls back to the current thread culture, which supplies the list
                // separator and percent symbol below.
                if (culture == null)
                    culture = CultureInfo.CurrentCulture;

                // A zero in either dimension counts as no rounding at all, even if the other
                // dimension is non-zero.
                if ((si.Width == 0) || (si.Height == 0))
                    return AnnStrings.PropValNone;

                // A size of exactly 0.5 by 0.5 would otherwise print as "100%, 100%"; it is shown
                // as the ellipse label instead.
                if ((si.Width == 50f / 100f) && (si.Height == 50f / 100f))
                    return AnnStrings.PropValEllipse;

                // Worked example: SizeF(0.25, 0.1) with a comma list separator gives "50%, 20%".
                // The cast truncates, so 0.123 becomes 24, not 25.
                return string.Join(culture.TextInfo.ListSeparator + " ", new string[]
                {
                    TypeDescriptor.GetConverter(typeof(int)).ConvertToString(
                        context, culture, (int)(si.Width * 200)) + culture.NumberFormat.PercentSymbol,
                    TypeDescriptor.GetConverter(typeof(int)).ConvertToString(
                        context, culture, (int)(si.Height * 200)) + culture.NumberFormat.PercentSymbol
                });
            }

            return base.ConvertTo(context, culture, value, destinationType);
        }   // end of ConvertTo.



        /// <summary>
        /// Rebuilds a SizeF from the Width and Height subproperty values that the grid collects
        /// after the user edits one of them.
        /// </summary>
        public override object CreateInstance(
            ITypeDescriptorContext context,
            System.Collections.IDictionary propertyValues
            )
        {
            if (propertyValues == null)
                throw new ArgumentNullException("propertyValues");

            // The keys must match the descriptor names "Width" and "Height" created in
            // GetProperties.
            object valueW = propertyValues["Width"];
            object valueH = propertyValues["Height"];


            // Rejects a missing or non-int entry and any value outside 0 to 100, which keeps the
            // result within 0 to 0.5.
            if ((valueW == null) || !(valueW is int) || ((int)valueW < 0) || ((int)valueW > 100))
                throw new NotSupportedException(AnnStrings.InvalidPropertyValue);

            if ((valueH == null) || !(valueH is int) || ((int)valueH < 0) || ((int)valueH > 100))
                throw new NotSupportedException(AnnStrings.InvalidPropertyValue);


            // Reverses the display scaling, so that 100 becomes 0.5f and 40 becomes 0.2f.
            return new SizeF(((int)valueW) / 200.0f, ((int)valueH) / 200.0f);
        }   // end of CreateInstance.



        /// <summary>
        /// Returning true makes the grid call CreateInstance rather than setting subproperties on
        /// the SizeF, which is a value type.
        /// </summary>
        public override bool GetCreateInstanceSupported(ITypeDescriptorContext context)
        {
            return true;
        }   // end of GetCreateInstanceSupported.



        /// <summary>
        /// Ignores value and attributes and always returns the same two descriptors, Width first
        /// and then Height.
        /// </summary>
        public override PropertyDescriptorCollection GetProperties(
            ITypeDescriptorContext context,
            object value,
            Attribute[] attributes
            )
        {
            return new PropertyDescriptorCollection(new PropertyDescriptor[]
            {
                new RoundedPropertyDescriptor(true),
                new RoundedPropertyDescriptor(false)
            });
        }   // end of GetProperties.



        public override bool GetPropertiesSupported(ITypeDescriptorContext context)
        {
            return true;
        }   // end of GetPropertiesSupported.



        /// <summary>
        /// Encapsulates information about property, belonged to composite property,
        /// based on SizeF value of corners roundness option.
        /// </summary>
        private class RoundedPropertyDescriptor :
            TypeConverter.SimplePropertyDescriptor
        {


            #region Construction

            /// <summary>
            /// The flag picks both the subproperty name and the resource name passed to the
            /// display-name attribute, and it is stored to choose the dimension in GetValue.
            /// </summary>
            public RoundedPropertyDescriptor(bool width)
                : base(
                typeof(SizeF),
                width ? "Width" : "Height",
                typeof(int),
                new Attribute[] { new PixAnnDisplayNameAttribute(width ? "PropWidth" : "PropHeight") }
                )
            {
                m_Width = width;
            }   // end of construction.

            #endregion


            #region Functionality

            /// <summary>
            /// Applies the same times-200 truncating scale as ConvertTo, so the grid cells match
            /// the summary text.
            /// </summary>
            public override object GetValue(object instance)
            {
                if (instance is SizeF)
                {
                    if (m_Width)
                        return (int)(((SizeF)instance).Width * 200);
                    else
                        return (int)(((SizeF)instance).Height * 200);
                }

                // Any instance that is not a SizeF has no subproperty value.
                return null;
            }   // end of GetValue.



            /// <summary>
            /// Intentionally has no effect; edits reach the SizeF only through the converter's
            /// CreateInstance.
            /// </summary>
            public override void SetValue(object instance, object value)
            {
            }   // end of SetValue.

            #endregion


            #region Data

            /// <summary>
            /// True for the Width subproperty and false for Height.
            /// </summary>
            private bool m_Width;

            #endregion


        }   // end of RoundedPropertyDescriptor.


    }   // end of RoundedConverter.

}   // end of ZaldeRix.Annotation.PropertyGridSupport namespace.
