using System;
using System.Collections;
using System.Collections.Generic;


namespace ZaldeRix.PixCore
{
    /// <summary>
    /// This class represents the choice for the particular tag restriced by a limited number of values.
    /// </summary>
    /// <typeparam name="TTagValue">A type of values for this tag.</typeparam>
    /// <remarks>Documented by Dev04, 2009-02-05</remarks>
    [Serializable]
    public class ChoiceItem<TTagValue> : IChoiceItem
    {
        /// <summary>
        /// First index of the minimum / maximum values in the list.
        /// </summary>
        protected const int FIRST_INDEX = 0;
        /// <summary>
        /// Step index of the minimum / step / maximum values in the list.
        /// </summary>
        protected const int STEP_INDEX = 1;
        /// <summary>
        /// Last index of the minimum / step / maximum values in the list.
        /// </summary>
        protected const int LAST_INDEX = 2;

        /// <summary>
        /// The type of this choice.
        /// </summary>
        protected ChoiceType m_Type;
        /// <summary>
        /// Conditions for this choice.
        /// </summary>
        protected List<ChoiceCondition> m_Conditions = new List<ChoiceCondition>();
        /// <summary>
        /// Values for this choice.
        /// </summary>
        protected List<TTagValue> m_Values = new List<TTagValue>();

        /// <summary>
        /// Constructor for ChoiceItem class.
        /// </summary>
        /// <remarks>Documented by Dev04, 2009-02-05</remarks>
        public ChoiceItem()
        {
            // Default type is List
            m_Type = ChoiceType.List;
        }

        /// <summary>
        /// Constructor of List ChoiceItem with values and conditions coming from an 
        /// IChoiceItem choice item instance. Conditions and values are copied. This method allows
        /// to support Choice in Wrapper.
        /// </summary>
        /// <param name="item">An instance of the choice item.</param>
        /// <remarks>Documented by Dev04, 2009-09-24</remarks>
        public ChoiceItem(IChoiceItem item)
        {
            // The copy is always a List holding the source's expanded values; Values on a Range
            // source goes through GetRangeAsList, which this base class does not implement, so a
            // Range source of this exact class throws.
            m_Type = ChoiceType.List;
            // Each value is cast to TTagValue, so a source whose values are of another type throws
            // InvalidCastException partway, leaving the values and conditions copied so far in
            // place.
            TryConvertItem(item);
        }

        /// <summary>
        /// Constructor of ChoiceItem.
        /// </summary>
        /// <param name="type">A type of the choice to create.</param>
        /// <remarks>Documented by Dev04, 2009-02-05</remarks>
        protected ChoiceItem(ChoiceType type)
        {
            m_Type = type;
        }

        /// <summary>
        /// Constructor of Range ChoiceItem with low/high/step parameters.
        /// </summary>
        /// <param name="first">The minimum allowed value for this choice.</param>
        /// <param name="last">The maximum allowed value for this choice.</param>
        /// <param name="step">The step for all the available values for this choice.</param>
        /// <remarks>Documented by Dev04, 2009-02-05</remarks>
        protected ChoiceItem(TTagValue first, TTagValue last, TTagValue step)
        {
            // A range is stored as exactly three entries in the order first, step, last, matching
            // FIRST_INDEX, STEP_INDEX and LAST_INDEX; the Add order below must not change.
            m_Type = ChoiceType.Range;
            m_Values.Add(first);
            m_Values.Add(step);
            m_Values.Add(last);
        }

        /// <summary>
        /// Constructor of List ChoiceItem with a list of values.
        /// </summary>
        /// <param name="type">ChoiceTyupe is set as parameters.</param>
        /// <param name="values">Step values.</param>
        /// <remarks>Documented by Dev05, 2012-11-28</remarks>
        protected ChoiceItem(ChoiceType type, List<TTagValue> values)
        {
            m_Type = type;
            // Goes through the Values setter, so passing ChoiceType.Range throws
            // PixInvalidTypeException, and the list is kept by reference, not copied.
            Values = values;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="source">Source ChoiceItem object.</param>
        /// <remarks>Documented by Dev04, 2009-02-05</remarks>
        protected ChoiceItem(ChoiceItem<TTagValue> source)
        {
            // Default type is List
            m_Type = ChoiceType.List;
            // CopyTo throws ArgumentException unless the source type matches, so only List sources
            // can be copied through this constructor; range subclasses pass ChoiceType.Range to
            // the protected type constructor instead.
            source.CopyTo(this);
        }

        /// <summary>
        /// Gets an untyped representation (through IList reference) of all the available ready 
        /// to use values for this choice. This method is not polymorphic, its implementation is in 
        /// ChoiceItem class and it is hidden (new) in derived classes.
        /// </summary>
        /// <remarks>Documented by Dev04, 2012-02-01</remarks>
        IList IChoiceItem.Values
        {
            get
            {
                // The cast succeeds because both List<T> and the read-only wrapper returned by
                // AsReadOnly implement the non-generic IList.
                return (IList)Values;
            }
        }

        /// <summary>
        /// Gets the type of the values specific for this ChoiceItem.
        /// </summary>
        /// <value>
        /// Values type for this ChoiceItem.
        /// </value>
        /// <remarks>Documented by Dev04, 2012-02-01</remarks>
        Type IChoiceItem.ValueType
        {
            get { return typeof(TTagValue); }
        }

        /// <summary>
        /// Gets all the available ready to use values for this choice.
        /// </summary>
        /// <value>
        /// All the available values for the particular tag.
        /// </value>
        /// <remarks>
        /// Returns TtagValue as a typed ICollection interface, for generic lists, TtagValue can't be converted
        /// explicitly to object in order to return IList
        /// Documented by Dev04, 2012-02-01
        /// Added setter for creating range list, documented by Dev05, 2012-10-31
        /// </remarks>
        public virtual IList<TTagValue> Values
        {
            get
            {
                // A List choice returns its live backing list, so callers can change it; a Range
                // choice returns a freshly expanded read-only list on each call.
                if (m_Type == ChoiceType.List)
                {
                    return m_Values;
                }
                return GetRangeAsList();
            }
            set
            {
                // A range keeps its values in the fixed three-slot layout, so replacing them with
                // an arbitrary list is refused.
                if (m_Type == ChoiceType.Range)
                {
                    throw new PixInvalidTypeException();
                }
                // The cast requires a List<TTagValue>; any other IList implementation, including a
                // read-only wrapper, throws InvalidCastException. A null value is stored as is.
                m_Values = (List<TTagValue>)value;
            }
        }

        /// <summary>
        /// Gets the first in the row ready to use value of the available choices for this tag setting.
        /// </summary>
        /// <value>
        /// The first ready to use value of the available choices for this tag setting.
        /// </value>
        /// <remarks>Documented by Dev04, 2009-09-24</remarks>
        object IChoiceItem.First
        {
            get
            {
                return First;
            }
        }

        /// <summary>
        /// Gets the first in the row ready to use value of the available choices for this tag setting.
        /// </summary>
        /// <value>
        /// The first ready to use value of the available choices for this tag setting.
        /// </value>
        /// <remarks>Documented by Dev04, 2012-02-01</remarks>
        public virtual TTagValue First
        {
            get
            {
                // Index 0 is the first value for both layouts; an empty List choice throws
                // ArgumentOutOfRangeException here.
                return m_Values[FIRST_INDEX];
            }
        }

        /// <summary>
        /// Gets the last in the row ready to use value of the available choices for this tag setting.
        /// </summary>
        /// <value>
        /// The last ready to use value of the available choices for this tag setting.
        /// </value>
        /// <remarks>Documented by Dev04, 2009-09-24</remarks>
        object IChoiceItem.Last
        {
            get
            {
                return Last;
            }
        }

        /// <summary>
        /// Gets the last in the row ready to use value of the available choices for this tag setting.
        /// </summary>
        /// <value>
        /// The last ready to use value of the available choices for this tag setting.
        /// </value>
        /// <remarks>Documented by Dev04, 2012-02-01</remarks>
        public virtual TTagValue Last
        {
            get
            {
                // For a range the last value sits at index 2, after the step, so Count - 1 happens
                // to point to it too but the explicit index keeps the layout rule visible.
                if (m_Type == ChoiceType.Range)
                {
                    return m_Values[LAST_INDEX];
                }
                // An empty List choice gives index -1 here and throws ArgumentOutOfRangeException.
                return m_Values[m_Values.Count - 1]; // Last element in .Values
            }
        }

        /// <summary>
        /// Gets the size of the step while walking through a range of values.
        /// </summary>
        /// <value>
        /// The value of the step while walking through a range of available values.
        /// </value>
        /// <remarks>Documented by Dev04, 2009-09-24</remarks>
        object IChoiceItem.Step
        {
            get
            {
                return Step;
            }
        }

        /// <summary>
        /// Gets the size of the step while walking through a range of values.
        /// </summary>
        /// <value>
        /// The value of the step while walking through a range of available values.
        /// </value>
        /// <exception cref="PixInvalidTypeException">
        /// Thrown when the setting is not type of choice/range.
        /// </exception>
        /// <remarks>Documented by Dev04, 2012-02-01</remarks>
        public virtual TTagValue Step
        {
            get
            {
                // Only ranges carry a step; a List choice has no step slot, so asking for one is a
                // type error rather than a default value.
                if (m_Type == ChoiceType.Range)
                {
                    return m_Values[STEP_INDEX];
                }
                throw new PixInvalidTypeException();
            }
        }

        /// <summary>
        /// Clones the choice item instance and places a deep copy of it into a new instance of a 
        /// choice item object.
        /// </summary>
        /// <returns>
        /// Returns a new instance of choice item object, which is a deep copy of the original 
        /// choice item instance.
        /// </returns>
        /// <remarks>Documented by Dev04, 2012-02-02</remarks>
        public virtual IChoiceItem Clone()
        {
            // Creates a List choice; CopyTo rejects any source whose type is not List, so range
            // subclasses must override Clone.
            return new ChoiceItem<TTagValue>(this);
        }

        /// <summary>
        /// Overridden function of standard string class. Represents an instance of class with
        /// all properties values.
        /// </summary>
        /// <returns>
        /// Returns string that represents instance of class with all fields values.
        /// </returns>
        /// <remarks>Documented by Dev04, 2012-02-02</remarks>
        public override string ToString()
        {
            // Builds the text by repeated concatenation; each value adds "value; ", e.g. values 1
            // and 2 give "Values: 1; 2; ".
            string str = string.Format("Type = {0} ",
                m_Type.ToString());

            if (m_Conditions != null && m_Conditions.Count != 0)
            {
                str += " Conditions: ";
            }
            else
            {
                str += " Conditions: None";
            }
            
            foreach (ChoiceCondition condition in m_Conditions)
            {
                str += condition.ToString();
            }

            str +="\nValues: " ;

            foreach (TTagValue value in m_Values)
            {
                str += value.ToString();
                str += "; ";
            }

            // Removes a trailing NUL character that a value's ToString may leave before the
            // separator, so "ab\0; " becomes "ab; ".
            str = str.Replace("\0; ", "; ");

            return str;
        }

        #region IChoiceItem Members

        /// <summary>
        /// Gets the type of the choice.
        /// </summary>
        /// <value>
        /// The type of the choice.
        /// </value>
        /// <remarks>Documented by Dev04, 2009-02-05</remarks>
        public virtual ChoiceType Type
        {
            get { return m_Type; }
        }

        /// <summary>
        /// Gets all the available values for this choice in a string format.
        /// </summary>
        /// <value>
        /// All the available values for this choice not typed as string.
        /// </value>
        /// <remarks>Documented by Dev04, 2012-02-01</remarks>
        public virtual IList<string> StringValues
        {
            get
            {
                // Uses the expanded Values, so for a range every step value is converted, e.g.
                // 0..10 step 5 gives "0", "5", "10".
                var values = (IList)Values;
                var stringValues = new List<string>(values.Count);
                foreach (var value in values)
                {
                    stringValues.Add(value.ToString());
                }
                // The result is a new read-only snapshot; later changes to the choice do not show
                // through it.
                return stringValues.AsReadOnly();
            }
        }

        /// <summary>
        /// Gets the conditions for value of this choice.
        /// </summary>
        /// <value>
        /// Conditions for choice values.
        /// </value>
        /// <remarks>Documented by Dev04, 2009-02-05</remarks>
        public virtual IList<ChoiceCondition> Conditions
        {
            // Returns the live list, so callers can add or remove conditions directly.
            get { return m_Conditions; }
        }

        #endregion

        /// <summary>
        /// Gets all the available ready to use values for this choice, in a sequence form.
        /// </summary>
        /// <returns>Sequence of available ready to use values for this choice.</returns>
        /// <remarks>Documented by Dev04, 2012-02-01</remarks>
        protected virtual IList<TTagValue> GetRangeAsList()
        {
            // Base classes have no arithmetic on TTagValue, so only typed subclasses such as
            // IntRangeChoiceItem can expand a range.
            throw new PixInvalidTypeException();
        }

        /// <summary>
        /// Copies all values of this instance to the destination instance.
        /// </summary>
        /// <param name="destination">Destination of copy.</param>
        /// <remarks>Documented by Dev04, 2009-02-05</remarks>
        protected virtual void CopyTo(ChoiceItem<TTagValue> destination)
        {
            // The destination's type is set by its constructor before this call; copying between a
            // List and a Range would mix the two storage layouts.
            if (m_Type != destination.m_Type)
            {
                throw new ArgumentException();
            }
            // Conditions are cloned so the copy can be changed without affecting the source; they
            // are appended to any conditions the destination already holds.
            foreach (ChoiceCondition condition in m_Conditions)
            {
                destination.m_Conditions.Add(condition.Clone());
            }
            
            // Values are copied into a new list, but each element is copied by assignment, so
            // reference-type values are shared with the source.
            destination.m_Values = new List<TTagValue>(m_Values.Count);
            foreach (TTagValue value in m_Values)
            {
                destination.m_Values.Add(value);
            }
        }

        /// <summary>
        /// This method tryies to copy Conditions and Values from Choice Item in Wrapper
        /// to PixCore Choice Item.
        /// </summary>
        /// <param name="item">This parameters keeps a value of the original Choice Item</param>
        /// <remarks>Documented by Dev04, 2009-09-24</remarks>
        private void TryConvertItem(IChoiceItem item)
        {
            foreach (object obj in item.Values)
            {
                m_Values.Add((TTagValue)obj);
            }
            foreach (ChoiceCondition condition in item.Conditions)
            {
                // The cast is on Clone's result, so every condition must clone to a
                // ChoiceCondition.
                m_Conditions.Add((ChoiceCondition)condition.Clone());
            }
        }
    }
}
