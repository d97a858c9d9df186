using System;
using System.Collections.Generic;


namespace ZaldeRix.PixCore
{
    /// <summary>
    /// This specific ChoiceItem class represents a range choice of available values for a particular tag.
    /// </summary>
    /// <remarks>Documented by Dev04, 2009-02-05</remarks>
    [Serializable]
    public class IntRangeChoiceItem : ChoiceItem<int>
    {
        /// <summary>
        /// Constructor for concrete range choice item.
        /// </summary>
        /// <remarks>Documented by Dev04, 2012-02-02</remarks>
        public IntRangeChoiceItem(int first, int last, int step) : base(first, last, step)
        {
            // The base constructor has already stored first, step and last, so a changed step must
            // also be written back into m_Values.
            int tmpStep = step;

            //if range first is equal range last, range step should be an arbitrary value !=0 
            if (first == last)
            {
                // A single-value range, e.g. 5..5 step 0, would otherwise fail the step check
                // below; the step is forced to 1 so the range is accepted and expands to just [5].
                tmpStep = 1;
                // To ensure user always gets meaningful data, value is stored in list,
                // if user desires different value he has to construct IntRangeChoiceItem manually
                m_Values[1] = tmpStep;
            }

            // Rejects reversed ranges and non-positive steps; only a first == last range escapes
            // the step check, because its step was replaced above.
            if (first > last || tmpStep <= 0)
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Copy constructor of concrete range choice item.
        /// </summary>
        /// <param name="source">Source range choice item.</param>
        /// <remarks>Documented by Dev04, 2009-02-05</remarks>
        public IntRangeChoiceItem(IntRangeChoiceItem source)
            : base(ChoiceType.Range)
        {
            // The base constructor fixed the type to Range, which CopyTo requires to match the
            // source.
            source.CopyTo(this);
        }

        /// <summary>
        /// Clone a Range choice item implementation.
        /// </summary>
        /// <returns>A new instance of the concrete cloned Range choice item.</returns>
        /// <remarks>Documented by Dev04, 2012-02-02</remarks>
        public override IChoiceItem Clone()
        {
            return new IntRangeChoiceItem(this);
        }

        /// <summary>
        /// Gets all the available ready to use values for this concrete range choice, in a sequence
        /// form.
        /// </summary>
        /// <returns>Sequence of available ready to use values for this choice.</returns>
        /// <remarks>Documented by Dev04, 2012-02-02</remarks>
        protected override IList<int> GetRangeAsList()
        {
            
            // Capacity is the count of values rounded up plus one, e.g. 0..10 step 3 gives (10 +
            // 2) / 3 + 1 = 5, for 0, 3, 6, 9 and 10. For ranges near int.MaxValue the sum can
            // overflow.
            List<int> values = new List<int>((Last - First + Step - 1) / Step + 1);
            
            // Stops before Last so Last is added exactly once below, even when the step does not
            // land on it; with a step larger than the range only First and Last are listed.
            for (int i = First; i < Last; i += Step)
            {
                values.Add(i);
            }
            
            values.Add(Last);
            return values.AsReadOnly();
        }
    }

    /// <summary>
    /// Represents range of Rational Values
    /// </summary>
    /// <remarks>Documented 2013-01-21</remarks>
    [Serializable]
    public class RationalRangeChoiceItem : ChoiceItem<Rational>
    {
        /// <summary>
        /// Initializes Rational Range Choice
        /// </summary>
        /// <remarks>Documented 2013-01-21</remarks>
        public RationalRangeChoiceItem(Rational first, Rational last, Rational step)
            : base(first, last, step)
        {
            // Unlike the int range, first equal to last is rejected here, so a single-value
            // rational range cannot be built.
            if (first >= last || step <= (Rational)0)
            {
                throw new ArgumentException();
            }
        }

        /// <summary>
        /// Copy constructor
        /// </summary>
        /// <remarks>Documented 2013-01-21</remarks>
        public RationalRangeChoiceItem(RationalRangeChoiceItem source)
            : base(ChoiceType.Range)
        {
            source.CopyTo(this);
        }

        /// <summary>
        /// Clones this instance of Rational Range Choice
        /// </summary>
        /// <returns>returns deepcopy of the object</returns>
        /// <remarks>Documented 2013-01-21</remarks>
        public override IChoiceItem Clone()
        {
            return new RationalRangeChoiceItem(this);
        }

        /// <summary>
        /// Fully list the range with all possible values
        /// </summary>
        /// <returns>full listing of range</returns>
        /// <remarks>Documented 2013-01-21</remarks>
        protected override IList<Rational> GetRangeAsList()
        {
            // Same rounded-up count as the int range, done in Rational arithmetic and cast to int
            // for the capacity.
            List<Rational> values = new List<Rational>((int)((Last - First + Step - (Rational)1) / Step + (Rational)1));

            // Stops before Last and adds Last after the loop, so an uneven final step still ends
            // exactly on Last.
            for (Rational i = First; i < Last; i += Step)
            {
                values.Add(i);
            }

            values.Add(Last);
            return values.AsReadOnly();
        }
    }
}
