using System.Collections.Generic;

namespace ZaldeRix.PixCore
{
    /// <summary>
    /// Defines template for any tag
    /// </summary>
    /// <typeparam name="T">Tag value type</typeparam>
    public class Tag<T> : ITag, System.ICloneable
    {
        #region Fields
        /// <summary>
        /// The id is fixed at construction; no setter changes it later.
        /// </summary>
        private TagId m_TagId;
        /// <summary>
        /// Capacity 1 because most tags carry a single value. The list can still be empty when only
        /// an id was given.
        /// </summary>
        private List<T> m_Values = new List<T>(1);
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of <see cref="Tag{T}"/> class.
        /// </summary>
        /// <param name="TagId">Id of tag</param>
        public Tag(TagId TagId)
        {
            // Leaves the value list empty, so reading Value before setting it throws
            // ArgumentOutOfRangeException.
            m_TagId = TagId;
        }

        /// <summary>
        /// Initializes a new instance of <see cref="Tag{T}"/> class.
        /// </summary>
        /// <param name="TagId">Id of the tag</param>
        /// <param name="value">Value of the tag</param>
        public Tag(TagId TagId, T value)
        {
            m_TagId = TagId;
            m_Values.Add(value);
        }

        /// <summary>
        /// Initializes a new instance of <see cref="Tag{T}"/> class.
        /// </summary>
        /// <param name="TagId">Id of the tag</param>
        /// <param name="values">Values of the tag</param>
        public Tag(TagId TagId, List<T> values)
        {
            this.m_TagId = TagId;
            // The caller's list is kept by reference, not copied, so later changes to that list
            // show up in this tag.
            this.m_Values = values;
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Gets the id of the tag
        /// </summary>
        public TagId TagId
        {
            get { return m_TagId; }
        }

        /// <summary>
        /// Gets and sets the value of the tag
        /// </summary>
        object ITag.Value
        {
            // Returns only the first element. An empty list throws ArgumentOutOfRangeException.
            get { return m_Values[0]; }
            set
            {
                // On an empty list the value is added first so that index 0 exists. The assignment
                // below then writes the same value again. Only element 0 is replaced; any further
                // values stay.
                if (m_Values.Count == 0)
                    m_Values.Add((T)value);

                // The cast throws InvalidCastException when the object is not a T. A null for a
                // value type T throws NullReferenceException on unboxing.
                m_Values[0] = (T)value;
            }

        }

        /// <summary>
        /// Gets or sets the value of the tag
        /// </summary>
        public virtual T Value
        {
            get { return m_Values[0]; }
            set
            {
                if (m_Values.Count == 0)
                    m_Values.Add(value);

                m_Values[0] = value;
            }
        }

        /// <summary>
        /// Gets and sets values of the tag
        /// </summary>
        System.Collections.IList ITag.Values
        {
            get { return this.m_Values; }
            set
            {
                // Accepts only a List<T>; any other IList throws InvalidCastException. The list is
                // stored by reference.
                m_Values = (List<T>)value;
            }
        }

        /// <summary>
        /// Gets or sets values of the tag
        /// </summary>
        public virtual List<T> Values
        {
            get { return this.m_Values; }
            set
            {
                // Stored as given, without a copy.
                m_Values = value;
            }
        }

        /// <summary>
        /// Gets the length of tag
        /// </summary>
        public virtual int Length
        {
            // The number of stored values, which is zero for a tag built from an id alone.
            get { return this.m_Values.Count; }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Each value is followed by "; ", so two values 1 and 2 give "TagId=<id> Values: 1; 2;
            // ".
            string s = string.Format("TagId={0} Values: ", m_TagId.ToString());
            foreach (T value in m_Values)
            {
                // Every element is formatted with its own ToString, so each element must be
                // non-null here.
                s += value.ToString();
                s += "; ";
            }
            return s;
        }

        /// <summary>
        /// Gets the storage type
        /// </summary>
        public virtual System.Type ValueType
        {
            get { return typeof(T); }

        }

        /// <summary>
        /// Copy list of values from other tag to current instance
        /// </summary>
        /// <param name="tag">Another tag to copy values from</param>
        public void CopyValuesFrom(ITag tag)
        {
            // Copies into a new list so the two tags do not share storage. The source tag must
            // hold a List<T> of the same T, or the cast throws InvalidCastException.
            Values = new List<T>((List<T>)tag.Values);
        }

        /// <summary>
        /// Creates a new tag object that is a copy of the current tag object
        /// </summary>
        /// <returns>A new object that is a copy of this tag object</returns>
        public virtual object Clone()
        {
            // Always builds a plain Tag<T>. A subclass that must keep its own runtime type
            // overrides this, as TagIntPtr does.
            Tag<T> tag = new Tag<T>(m_TagId);
            tag.CopyValuesFrom(this);
            return tag;
        }

        /// <summary>
        /// Indicates whether the specified tag is equal to the current instance
        /// </summary>
        /// <param name="other">A tag to compare with this instance</param>
        /// <returns>true if the parameter value equals the value of the current instance; otherwise, false</returns>
        public bool Equals(Tag<T> other)
        {
            // Id first, then count, then each element in order, so the same values in a different
            // order are not equal.
            if (m_TagId != other.TagId)
                return false;

            if (m_Values.Count != other.Values.Count)
                return false;

            for (int i = 0; i < m_Values.Count; i++)
            {
                // Uses each element's own Equals, so list order and element equality both decide
                // the result.
                if (!m_Values[i].Equals(other.Values[i]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Indicates whether the specified object is equal to the current instance
        /// </summary>
        /// <param name="obj">An object to compare with the current instance</param>
        /// <returns>true if the specified object is equal to the current instance; otherwise, false</returns>
        public override bool Equals(object obj)
        {
            // The as-cast also accepts subclasses, so a TagInt can equal a Tag<int> with the same
            // id and values.
            Tag<T> pixTag = obj as Tag<T>;
            if (pixTag == null)
                return false;

            return Equals(pixTag);
        }

        /// <summary>
        /// Gets hash code of the current tag
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            int valuesHashCode = 0;
            foreach (var value in m_Values)
            {
                // XOR ignores order and cancels pairs. For example, values {5, 5} hash the same as
                // an empty list. This is still consistent with Equals, since equal tags have equal
                // elements.
                valuesHashCode ^= value.GetHashCode();
            }

            // The enum id is folded in so tags with the same values but different ids usually hash
            // apart.
            return (int)m_TagId ^ valuesHashCode;
        }
        #endregion
    }

    /// <summary>
    /// Describes the int tag 
    /// </summary>
    public class TagInt : Tag<int>
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of <see cref="TagInt"/> class.
        /// </summary>
        /// <param name="tagId">Id of the tag</param>
        public TagInt(TagId tagId)
            : base(tagId)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="TagInt"/> class.
        /// </summary>
        /// <param name="tagId">Id of the tag</param>
        /// <param name="value">Value of the tag</param>
        public TagInt(TagId tagId, int value)
            : base(tagId, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TagInt"/> class.
        /// </summary>
        /// <param name="tagId">The tag id.</param>
        /// <param name="values">The values.</param>
        public TagInt(TagId tagId, List<int> values)
            : base(tagId, values)
        {
        }
        #endregion
    }

    /// <summary>
    /// Describes the int pointer tag 
    /// </summary>
    public class TagIntPtr : Tag<System.IntPtr>
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of <see cref="TagIntPtr"/> class.
        /// </summary>
        /// <param name="tagId">Id of the tag</param>
        public TagIntPtr(TagId tagId)
            : base(tagId)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="TagIntPtr"/> class.
        /// </summary>
        /// <param name="tagId">Id of the tag</param>
        /// <param name="value">Value of the tag</param>
        public TagIntPtr(TagId tagId, System.IntPtr value)
            : base(tagId, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TagIntPtr"/> class.
        /// </summary>
        /// <param name="tagId">The tag id.</param>
        /// <param name="values">The values.</param>
        public TagIntPtr(TagId tagId, List<System.IntPtr> values)
            : base(tagId, values)
        {
        }
        #endregion

        /// <summary>
        /// Creates a new tag object that is a copy of the current tag object
        /// </summary>
        /// <returns>A new object that is a copy of this tag object</returns>
        public override object Clone()
        {
            // Overridden so the clone stays a TagIntPtr. Only the pointer values are copied; the
            // memory they point to is shared.
            TagIntPtr tagIntPtr = new TagIntPtr(TagId);
            tagIntPtr.CopyValuesFrom(this);

            return tagIntPtr;
        }
    }

    /// <summary>
    /// Describes the string tag 
    /// </summary>
    public class TagString : Tag<string>
    {
        #region Constructor
        /// <summary>
        /// Initializes a new instance of <see cref="TagString"/> class.
        /// </summary>
        /// <param name="tagId">Id of the tag</param>
        public TagString(TagId tagId)
            : base(tagId)
        {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="TagString"/> class.
        /// </summary>
        /// <param name="tagId">Id of the tag</param>
        /// <param name="value">Value of the tag</param>
        public TagString(TagId tagId, string value)
            : base(tagId, value)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TagString"/> class.
        /// </summary>
        /// <param name="tagId">The tag id.</param>
        /// <param name="values">The values.</param>
        public TagString(TagId tagId, List<string> values)
            : base(tagId, values)
        {
        }
        #endregion
    }

    /// <summary>
    /// Describes the driver command structure
    /// </summary>
    public struct CustomCommand
    {
        #region Fields
        /// <summary>
        /// Public fields. A default instance has CommandId 0 and both parameters zero.
        /// </summary>
        public ushort CommandId;
        public System.IntPtr Param1;
        public System.IntPtr Param2;
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="CustomCommand"/> struct.
        /// </summary>
        /// <param name="commandId">The command id.</param>
        /// <param name="param1">The param1.</param>
        /// <param name="param2">The param2.</param>
        public CustomCommand(ushort commandId, System.IntPtr param1, System.IntPtr param2)
        {
            this.CommandId = commandId;
            this.Param1 = param1;
            this.Param2 = param2;
        }
        #endregion
    }
}
