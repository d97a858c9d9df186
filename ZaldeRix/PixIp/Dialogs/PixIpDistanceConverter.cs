/*
 * Converts lengths between inches, centimetres, millimetres and points, and between those units
 * and pixels at a given DPI. Every physical conversion goes through inches: GetSourceFactor turns
 * the source unit into inches and GetTargetFactor turns inches into the target unit. ConvertUnits
 * multiplies the two factors. Pixels need a DPI, so ConvertUnits refuses px, and pixel cases go
 * through ToPixels and FromPixels instead.
 */
using System;
using ZaldeRix.PixCore;
using ZaldeRix.PixIp.Dialogs.Properties;

namespace ZaldeRix.PixIp.Dialogs
{
    public sealed class PixIpDistanceConverter
    {
        #region private fields

        private const double MmPerInch = 25.4;
        private const double CmPerInch = 2.54;
        private const double PointsPerInch = 72.0;

        #endregion

        #region private constructors

        /// <summary>
        /// The private constructor leaves only the static members usable.
        /// </summary>
        private PixIpDistanceConverter()
        {
        }

        #endregion

        #region public static methods

        /// <summary>
        /// Converts the numerical value from one unit to another with taken into account the value DPI.
        /// </summary>
        /// <param name="value">A value to be converted.</param>
        /// <param name="unitsSource">A source distance unit.</param>
        /// <param name="unitsTarget">A target distance unit.</param>
        public static double ConvertUnits(double value, PixIpDistanceUnit unitsSource, PixIpDistanceUnit unitsTarget)
        {
            // px is refused in either direction because this method takes no DPI to convert with.
            if (unitsSource == PixIpDistanceUnit.px)
            {
                throw new PixException(Resources.UseFromPixelsInstead);
            }

            if (unitsTarget == PixIpDistanceUnit.px)
            {
                throw new PixException(Resources.UseToPixelsInstead);
            }

            var factor = GetSourceFactor(unitsSource);
            factor *= GetTargetFactor(unitsTarget);

            // Example: 10 mm to pt is 10 × (1 / 25.4) × 72 ≈ 28.35.
            var result = value * factor;

            return result;
        }

        /// <summary>
        /// Converts a value to pixels from another unit.
        /// </summary>
        public static int ToPixels(double value, PixIpDistanceUnit unitsSource, double dpi)
        {
            if (unitsSource == PixIpDistanceUnit.px)
            {
                // Pixel input is truncated toward zero, not rounded, so 2.7 px gives 2.
                return (int)value;
            }

            // Source units become inches, and inches times dots per inch gives pixels; e.g. 2.54
            // cm at 300 dpi is 1 inch, so 300 px. Math.Round's default rounds halves to even, so
            // 150.5 becomes 150.
            var result = value * GetSourceFactor(unitsSource) * dpi;

            return (int)Math.Round(result);
        }

        /// <summary>
        /// Converts a value in pixels to another unit.
        /// </summary>
        public static double FromPixels(int value, PixIpDistanceUnit unitsTarget, double dpi)
        {
            if (unitsTarget == PixIpDistanceUnit.px)
            {
                return value;
            }

            // Pixels over DPI gives inches, which the target factor then converts; e.g. 300 px at
            // 300 dpi to mm is 25.4. A dpi of zero gives infinity or NaN rather than an exception,
            // since the division is done in double.
            var result = value / dpi * GetTargetFactor(unitsTarget);

            return result;
        }

        #endregion

        #region static service methods

        /// <summary>
        /// Returns how many inches one source unit is; px and any unlisted value throw.
        /// </summary>
        private static double GetSourceFactor(PixIpDistanceUnit unitsSrc)
        {
            double result;

            switch (unitsSrc)
            {
                case PixIpDistanceUnit.inch:
                    result = 1;
                    break;
                case PixIpDistanceUnit.cm:
                    result = 1 / CmPerInch;
                    break;
                case PixIpDistanceUnit.mm:
                    result = 1 / MmPerInch;
                    break;
                case PixIpDistanceUnit.pt:
                    result = 1 / PointsPerInch;
                    break;
                default:
                    throw new PixException(Resources.SourceUnitException);
            }
            return result;
        }

        /// <summary>
        /// Returns how many target units make one inch, the inverse of GetSourceFactor for the same
        /// unit.
        /// </summary>
        private static double GetTargetFactor(PixIpDistanceUnit unitsTarget)
        {
            double result;

            switch (unitsTarget)
            {
                case PixIpDistanceUnit.inch:
                    result = 1;
                    break;
                case PixIpDistanceUnit.cm:
                    result = CmPerInch;
                    break;
                case PixIpDistanceUnit.mm:
                    result = MmPerInch;
                    break;
                case PixIpDistanceUnit.pt:
                    result = PointsPerInch;
                    break;
                default:
                    throw new PixException(Resources.TargetUnitException);
            }

            return result;
        }

        #endregion
    }
}
