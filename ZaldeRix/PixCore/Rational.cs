using System;
using System.ComponentModel;

namespace ZaldeRix.PixCore
{
    /// <summary>
    /// Exposes a rational structure
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(Rational))]
    public struct Rational : IComparable, IFormattable, IComparable<Rational>, IEquatable<Rational>
    {
        /// <summary>
        /// Not reduced to lowest terms: 2/4 and 1/2 keep different fields but compare equal with
        /// ==.
        /// </summary>
        private int m_Numerator;
        private int m_Denominator;

        // denominator and numerator should be able to pack in TWAIN_PACKING_FMT_UINT32 format
        private const int mc_MaxInt16Denominator = 32768/2;
        /// <summary>
        /// The limits used for packing are 16384 for the denominator and 18432 for the numerator.
        /// </summary>
        private const int mc_MaxInt16Numerator = 36864/2;

        #region Contructors
        public Rational(int numerator, int denominator)
        {
            // default(Rational) skips this check and has denominator 0.
            if(denominator == 0)
                throw new DivideByZeroException();

            this.m_Numerator = numerator;
            this.m_Denominator = denominator;
        }

        public Rational(Rational value)
        {
            this.m_Numerator = value.Numerator;
            this.m_Denominator = value.Denominator;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the rational 0/1
        /// </summary>
        public static Rational Zero
        {
            get { return new Rational(0, 1); }
        }

        /// <summary>
        /// Gets and sets numerator
        /// </summary>
        public int Numerator
        {
            get { return m_Numerator; }
            set
            {
                m_Numerator = value;
            }
        }

        /// <summary>
        /// Gets and sets denominator
        /// </summary>
        public int Denominator
        {
            get { return m_Denominator; }
            set
            {
                if (value == 0)
                    throw new DivideByZeroException();
                m_Denominator = value;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Converts packed PIX_TWPACK_LONG to rational
        /// </summary>
        /// <param name="packInt"></param>
        /// <returns></returns>
        public static Rational PackIntToRational(int packInt)
        {
            // The low 16 bits are the numerator and the high 16 bits the denominator; for example
            // 0x00020001 gives 1/2. The shift is arithmetic on an int, so denominators of 0x8000
            // and above come out negative.
            int n = packInt & 0xffff;
            int d = (int)(packInt & 0xffff0000) >> 16;

            if (d == 0)
                throw new DivideByZeroException();

            return new Rational(n, d);
        }

        /// <summary>
        /// Converts rational to packed PIX_TWPACK_LONG
        /// </summary>
        /// <param name="rational"></param>
        /// <returns></returns>
        /// <returns></returns>
        public static int RationalToPackInt(Rational rational)
        {
            // Scales the value to the pack limits first. For example 50/100000 becomes round(50 /
            // (100000 / 16384)) = 8, giving 8/16384.
            Rational corRational = rational.CorrectRational(mc_MaxInt16Numerator, mc_MaxInt16Denominator);

            // Inverse of PackIntToRational: 1/2 packs to 0x00020001.
            return corRational.Numerator | (corRational.Denominator << 16);
        }

        private Rational CorrectRational()
        {
            // Bounding both operands to 32767 keeps products within int, since 32767 * 32767 <
            // 2^31.
            return CorrectRational(Int16.MaxValue, Int16.MaxValue);
        }

        private Rational CorrectRational(int numeratorMaxValue, int denominatorMaxValue)
        {
            Rational r = new Rational(this);
            // The sign is recorded, the magnitudes are scaled, and the sign is applied again at
            // the end.
            bool mustNeg = (r < (Rational)0);
            r.Numerator = Math.Abs(r.Numerator);
            r.Denominator = Math.Abs(r.Denominator);
            if (r.Denominator > r.Numerator)
            {
                // Only the larger of the two parts is clamped; the other is rescaled to keep the
                // ratio.
                if (r.Denominator > denominatorMaxValue && r.Numerator > 0)
                {
                    int number;
                    number = (int)Math.Round((double)r.Numerator / ((double)r.Denominator / denominatorMaxValue), MidpointRounding.AwayFromZero);
                    // Never rounds a non-zero fraction to 0; the smallest result is 1/max.
                    if (number < 1)
                        number = 1;
                    r.Numerator = number;
                    r.Denominator = denominatorMaxValue;
                }
            }
            else
            {
                if (r.Numerator > numeratorMaxValue && r.Denominator > 0)
                {
                    int number;
                    // Example with max 18432: 40000/3 gives round(3 / (40000 / 18432)) =
                    // round(1.38) = 1, so the result is 18432/1.
                    number = (int)Math.Round((double)r.Denominator / ((double)r.Numerator / numeratorMaxValue), MidpointRounding.AwayFromZero);
                    if (number < 1)
                        number = 1;
                    r.Denominator = number;
                    r.Numerator = numeratorMaxValue;
                }
            }
            if (mustNeg)
                return -r;
            
            return r;
        }
        #endregion

        #region IComparable,IComparable<Rational>,IEquatable<Rational> implementation

        /// <summary>
        /// Indicates whether the value of this instance is less than, equal to, or greater than the value of a specified rational
        /// </summary>
        /// <remarks>Implementation of IComparable interface</remarks>
        /// <param name="value">A rational value</param>
        /// <returns>A signed number indicating the relative vaues of this instance and value parameter
        /// Returns less than zero if this instance is less than value,
        /// zero if this instance is equal to value, and greater than zero if this instance is geater then value </returns>
        public int CompareTo(Rational value)
        {
            if (this < value)
                return -1;
            else
                if (this > value)
                    return 1;

            return 0;
        }

        /// <summary>
        /// Indicates whether the value of this instance is less than, equal to, or greater than the value of a specified Object
        /// </summary>
        /// <remarks>Implementation of IComparable interface</remarks>
        /// <param name="value">An object</param>
        /// <returns>A signed number indicating the relative values of this instance and the value parameter
        /// Returns less than zero if this instance is less than value,
        /// zero if this instance is equal to value, and greater than zero if this instance is geater then value </returns> 
        /// <exception>ArgumentException if value is not an rational value</exception>
        public int CompareTo(Object value)
        {
            // Null sorts below any rational. A non-Rational object throws InvalidCastException.
            if (value == null)
                return 1;

            return CompareTo((Rational)value);
        }

        /// <summary>
        /// Indicates whether the value of this instance is equal to another rational
        /// </summary>
        /// <remarks>Implementation of IEquatable interface</remarks>
        /// <param name="other">A rational value to test for equality</param>
        /// <returns>True if the value of the parameter is equal to the value of this instance otherwise false</returns>
        public bool Equals(Rational other)
        {
            return this == other;
        }

        /// <summary>
        /// Indicates whether this object is equal to an object
        /// </summary>
        /// <param name="obj">An object to test for equality</param>
        /// <returns>True if the obj is a Rational structure and the value of the parameter is equal to
        /// the value of this instance otherwise false</returns>
        public override bool Equals(Object obj)
        {
            if (!(obj is Rational))
                return false;

            return this == (Rational)obj;
        }

        /// <summary>
        /// Returns a hash code for this instance
        /// </summary>
        public override int GetHashCode()
        {
            return m_Denominator.GetHashCode() ^ m_Numerator.GetHashCode();
        }        

        /// <summary>
        /// Converts the numeric value of this instance to its equivalent string representation
        /// </summary>
        public override string ToString()
        {
            return string.Format("{0}/{1}", m_Numerator, m_Denominator);
        }

        /// <summary>
        /// Converts the numeric value of this instance to its equivalent string representation using the specified culture-specific format information
        /// </summary>
        public string ToString(IFormatProvider provider)
        {
            return string.Format(provider, "{0}/{1}", m_Numerator, m_Denominator);
        }

        /// <summary>
        /// Converts the numeric value of this instance to its equivalent string representation using the specified format
        /// </summary>
        public string ToString(String format)
        {
            // The format string is ignored; the output is always "n/d".
            return ToString();
        }

        /// <summary>
        /// Converts the numeric value of this instance to its equivalent string representation using the specifed format and culture-specific information
        /// </summary>
        public string ToString(String format, IFormatProvider formatProvider)
        {
            if (formatProvider == null)
                return ToString();

            return ToString(formatProvider);
        }
   
        #endregion

        #region Convertions

        /// <summary>
        /// Implicit conversion from int to Rational
        /// </summary>
        public static implicit operator Rational(int value)
        {
            return new Rational(value, 1);
        }

        /// <summary>
        /// Implicit conversion from double to Rational
        /// </summary>
        public static implicit operator Rational(double value)
        {
            int d, n;
            double abs = Math.Abs(value);
            // Magnitudes above 1 fix the numerator at 32767. For example 2.5 gives 32767/13107.
            if (abs > 1.0)
            {
                n = Int16.MaxValue;
                d = (int)Math.Round((double)n / abs, MidpointRounding.AwayFromZero);
                // The denominator is never below 1.
                if(d < 1)
                    d = 1;
            }
            else
            {
                d = Int16.MaxValue;
                // For example 0.5 gives round(16383.5) = 16384, so 16384/32767. A non-zero result
                // below 1 is raised to 1, giving 1/32767.
                n = (int)Math.Round(abs * d, MidpointRounding.AwayFromZero);
                if (n < 1 && abs > 0)
                    n = 1;
            }
            if (value < 0)
                n = -n;
            return new Rational(n, d);
        }
        #endregion

        #region Arithmetic operators

        /// <summary>
        /// Defines explicit conversion from rational to long
        /// </summary>
        /// <param name="value">A rational to convert</param>
        /// <returns>The long representation of input value</returns>
        public static explicit operator long(Rational value)
        {
            // Integer division truncates toward zero: 7/2 gives 3 and -7/2 gives -3.
            return value.Numerator / value.Denominator;
        }

        /// <summary>
        /// Defines explicit conversion from rational to int
        /// </summary>
        /// <param name="value">A rational to convert</param>
        /// <returns>The int representation of input value</returns>
        public static explicit operator int(Rational value)
        {
            return value.Numerator / value.Denominator;
        }

        /// <summary>
        /// Defines explicit conversion from rational to double
        /// </summary>
        /// <param name="value">A rational to convert</param>
        /// <returns>The double representation of input value</returns>
        public static explicit operator double(Rational value)
        {
            return (double)value.Numerator / value.Denominator;
        }

        /// <summary>
        /// Defines explicit conversion from rational to single
        /// </summary>
        /// <param name="value">A rational to convert</param>
        /// <returns>The single representation of input value</returns>
        public static explicit operator float(Rational value)
        {
            return (float)value.Numerator / value.Denominator;
        }

        /// <summary>
        /// Convert a rational to string
        /// </summary>
        /// <param name="value">A rational to convert</param>
        /// <returns>A string representation of a rational</returns>
        public static implicit operator string(Rational value)
        {
            return value.ToString();
        }

        /// <summary>
        /// Used to define unary arithmetic operation '+' for given operand
        /// </summary>
        /// <param name="value">The rational operand</param>
        /// <returns>The positive value of the current rational</returns>
        public static Rational operator +(Rational value)
        {
            return value;
        }

        /// <summary>
        /// Used to define unary arithmetic operation '-' for given operand
        /// </summary>
        /// <param name="value">The rational operand</param>
        /// <returns>The neagtive value of the current rational</returns>
        public static Rational operator -(Rational value)
        {
            // Only the numerator changes sign; the denominator keeps its sign.
            return new Rational(-value.Numerator, value.Denominator);
        }

        /// <summary>
        /// Used to define a binary arithmetic operation '+' for given operands
        /// </summary>
        /// <param name="a">The left operand</param>
        /// <param name="b">The right operand</param>
        /// <returns>Summurized rational of input operands</returns>
        /// <exception>System.OverflowException in case of Numerator and/or Denominator got overflow</exception>
        public static Rational operator +(Rational a, Rational b)
        {
            a = a.CorrectRational();
            b = b.CorrectRational();

            Rational result;
            if (a.Denominator == b.Denominator)
            {
                // With equal denominators only the numerators are added, so the result is not
                // reduced.
                result = new Rational(checked(a.Numerator + b.Numerator), a.Denominator);
            }
            else
            {
                // checked covers the cross products, so an overflow throws OverflowException
                // instead of wrapping.
                result = checked(new Rational(a.Numerator * b.Denominator + b.Numerator * a.Denominator, a.Denominator * b.Denominator));
            }
            return result;
        }

        /// <summary>
        /// Used to define a binary arithmetic operation '-' for given operands
        /// </summary>
        /// <param name="a">The left operand</param>
        /// <param name="b">The right operand</param>
        /// <returns>Subtracted rational of input operands</returns>
        /// <exception>System.OverflowException in case of Numerator and/or Denominator got overflow</exception>
        public static Rational operator -(Rational a, Rational b)
        {
            a = a.CorrectRational();
            b = b.CorrectRational();
            Rational result;
            if (a.Denominator == b.Denominator)
            {
                result = new Rational(checked(a.Numerator - b.Numerator), a.Denominator);
            }
            else
            {
                result = checked(new Rational(a.Numerator * b.Denominator - b.Numerator * a.Denominator, a.Denominator * b.Denominator));
            }
            return result;
        }

        /// <summary>
        /// Used to define a binary arithmetic operation '*' for given operands
        /// </summary>
        /// <param name="a">The left operand</param>
        /// <param name="b">The right operand</param>
        /// <returns>Multiplied rational of input operands</returns>
        /// <exception>System.OverflowException in case of Numerator and/or Denominator got overflow</exception>
        public static Rational operator *(Rational a, Rational b)
        {
            a = a.CorrectRational();
            b = b.CorrectRational();

            // The operands were clamped to 32767 first, so each product fits in int.
            return checked(new Rational(a.Numerator * b.Numerator, a.Denominator * b.Denominator));
        }

        /// <summary>
        /// Used to define a binary arithmetic operation '/' for given operands
        /// </summary>
        /// <param name="a">The left operand</param>
        /// <param name="b">The right operand</param>
        /// <returns>Divided rational of input operands</returns>
        /// <exception>System.OverflowException in case of Numerator and/or Denominator got overflow</exception>
        public static Rational operator /(Rational a, Rational b)
        {
            a = a.CorrectRational();
            b = b.CorrectRational();

            // The product a.Denominator * b.Numerator is 0 when b is zero, and the constructor
            // then throws DivideByZeroException.
            return checked(new Rational(a.Numerator * b.Denominator, a.Denominator * b.Numerator));
        }

        /// <summary>
        /// Used to define a logical equality operation for given operands
        /// </summary>
        /// <param name="a">The left operand</param>
        /// <param name="b">The right operand</param>
        /// <returns>True if the value of the current instance is equal to the value of the given rational. Otherwise false.</returns>
        public static bool operator ==(Rational a, Rational b)
        {
            if (a.Denominator == b.Denominator)
                return a.Numerator == b.Numerator;
            else
                unchecked
                {
                    // Cross-multiplies in long so no product overflows; 1/2 == 2/4 because 1*4 ==
                    // 2*2.
                    return ((long)a.Numerator * (long)b.Denominator) == ((long)b.Numerator * (long)a.Denominator);
                }
        }

        /// <summary>
        /// Used to define a logical non-equality operation for given operands
        /// </summary>
        /// <param name="a">The left operand</param>
        /// <param name="b">The right operand</param>
        /// <returns>True if the value of the current instance is not equal to the value of the given rational. Otherwise false.</returns>
        public static bool operator !=(Rational a, Rational b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Used to define a logical lesser operation for given operands
        /// </summary>
        /// <param name="a">The left operand</param>
        /// <param name="b">The right operand</param>
        /// <returns>True if the value of the current instance is less then the value of the given rational. Otherwise false.</returns>
        public static bool operator <(Rational a, Rational b)
        {
            if (a.Denominator == b.Denominator)
            {
                // A shared negative denominator reverses the order of the numerators.
                int sign = a.Denominator < 0 ? -1 : 1;
                return (a.Numerator * sign < b.Numerator * sign);
            }
            else
            {
                // When the denominators have opposite signs, the cross-multiplied comparison is
                // flipped.
                int sign = ((a.Denominator < 0 && b.Denominator < 0) || (a.Denominator > 0 && b.Denominator > 0)) ? 1 : -1;
                unchecked
                {
                    return ((long)a.Numerator * (long)b.Denominator * sign < (long)b.Numerator * (long)a.Denominator * sign);
                }
            }
        }

        /// <summary>
        /// Used to define a logical greater operation for given operands
        /// </summary>
        /// <param name="a">The left operand</param>
        /// <param name="b">The right operand</param>
        /// <returns>True if the value of the current instance is greater then the value of the given rational. Otherwise false.</returns>
        public static bool operator >(Rational a, Rational b)
        {
            if (a.Denominator == b.Denominator)
            {
                int sign = a.Denominator < 0 ? -1 : 1;
                return (a.Numerator * sign > b.Numerator * sign);
            }
            else
            {
                int sign = ((a.Denominator < 0 && b.Denominator < 0) || (a.Denominator > 0 && b.Denominator > 0)) ? 1 : -1;
                unchecked
                {
                    return ((long)a.Numerator * (long)b.Denominator * sign > (long)b.Numerator * (long)a.Denominator * sign);
                }
            }
        }

        public static bool operator <=(Rational a, Rational b)
        {
            // Defined as "not greater", so it agrees with > for every pair.
            return !(a > b);
        }

        public static bool operator >=(Rational a, Rational b)
        {
            return !(a < b);
        }
        #endregion
    }
}
