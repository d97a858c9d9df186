/*
 * Holds tab stops for annotation text, made of a default tab size and a list of explicit stops,
 * compared by value. The default must stay above zero. The Tabs property hands out a fresh wrapper
 * over the internal list that refuses zero or negative entries, so edits made through it land in
 * the struct's own list. Because struct copies share that list, the copy constructor and Clone
 * build a new one. Transform scales every value horizontally.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;

using ZaldeRix.Annotation.PropertyGridSupport;

namespace ZaldeRix.Annotation
{
	[Serializable()]
	[TypeConverter(typeof(ItemTabsConverter))]
	public struct ItemTabs : IEquatable<ItemTabs>
	{
		private float m_Default;
		private List<float> m_Tabs;

		public ItemTabs(float defTab)
		{
            if (defTab <= 0)
            {
                throw new ArgumentException(AnnStrings.InvalidArgument, "defTab");
            }

			m_Default = defTab;
			m_Tabs = new List<float>();
		}

        public ItemTabs(ItemTabs tabs)
        {
            tabs.Validate();

            m_Default = tabs.m_Default;
            // A new list is made so the copy's tabs change independently of the source, whereas a
            // plain struct assignment would share one list.
            m_Tabs = new List<float>(tabs.m_Tabs);
        }

		#region Properties
		/// <summary>
		/// Gets or sets the size of the default tab.
		/// </summary>
        [PixAnnDisplayName("PropDefault")]
        public float Default
        {
            get { return m_Default; }
            set
            {
                if (value <= 0)
                {
                    throw new ArgumentException(AnnStrings.InvalidArgument, "Default");
                }

                m_Default = value;
            }
        }

		/// <summary>
		/// Gets the read-only collection to which you can add, insert and remove tabs.
		/// </summary>
        [PixAnnDisplayName("PropTabs"), Editor(typeof(TabsCollectionEditor), typeof(System.Drawing.Design.UITypeEditor))]
        public Collection<Single> Tabs
		{
            // A Collection<T> built over a list wraps it without copying, so Add, Insert and
            // indexer writes through this wrapper change m_Tabs directly and pass through the
            // positivity checks below.
            get { return new PositiveFloatCollection(m_Tabs); }
		}
        #endregion

        #region Operations
        /// <summary>
        /// Transforms all of the annotation elements affected by size.
        /// </summary>
        /// <param name="factors">The transformation factors.</param>
        public void Transform(AnnotationTransform factors)
        {
            // Only Scale.X is used and HasScale is not consulted. With Scale.X = 2, a default of
            // 36 becomes 72 and stops [10, 20] become [20, 40].
            float scaleFactor = factors.Scale.X;
            m_Default = scaleFactor * m_Default;
            for (var i = 0; i < m_Tabs.Count; i++)
            {
                m_Tabs[i] = scaleFactor * m_Tabs[i];
            }
        }

        /// <summary>
        /// Returns a copy of this item.
        /// </summary>
        public ItemTabs Clone()
        {
            return new ItemTabs(this);
        }

        /// <summary>
        /// Validates property values.
        /// </summary>
        public void Validate()
        {
            if (m_Default <= 0)
            {
                throw new ArgumentException(AnnStrings.InvalidArgument, "Default");
            }

            if (m_Tabs == null)
            {
                throw new ArgumentNullException("Tabs");
            }
        }
        #endregion

        #region IEquatable<ItemTabs> Members
        public static bool operator ==(ItemTabs item1, ItemTabs item2)
        {
            return item1.Equals(item2);
        }

        public static bool operator !=(ItemTabs item1, ItemTabs item2)
        {
            return !(item1 == item2);
        }

        /// <summary>
        /// Overloads for equality check for the object type.
        /// </summary>
        /// <param name="obj">The object to compare with the current object.</param>
        public override bool Equals(object obj)
        {
            // Anything that is not an ItemTabs, including null, is unequal.
            if (!(obj is ItemTabs)) {
                return false;
            }

            return ((IEquatable<ItemTabs>)this).Equals((ItemTabs)obj);
        }

        bool IEquatable<ItemTabs>.Equals(ItemTabs other)
        {
            // Equal means the same default, the same count and the same stops in the same order,
            // so [10, 20] and [20, 10] differ.
            if (other.m_Default != m_Default) {
                return false;
            } 
            
            if (other.m_Tabs.Count != m_Tabs.Count) {
                return false;
            }

            for (int i = 0; i < m_Tabs.Count; ++i) {
                if (m_Tabs[i] != other.m_Tabs[i]) {
                    return false;
                }
            }

            return true;
        }

        public override int GetHashCode()
        {
            return m_Tabs.GetHashCode();
        }
        #endregion

        /// <summary>
        /// Represents a strongly typed collection of positive <see cref="float"/> objects.
        /// </summary>
        private class PositiveFloatCollection : Collection<Single>
        {
            public PositiveFloatCollection(IList<Single> list) : base(list) { }

            /// <summary>
            /// Add and Insert both reach this override, so no stop of zero or less can be added
            /// through Tabs; removal is not restricted.
            /// </summary>
            protected override void InsertItem(Int32 index, Single item)
            {
                if (item <= 0)
                {
                    throw new ArgumentException(AnnStrings.InvalidArgument, "item");
                }

                base.InsertItem(index, item);
            }

            /// <summary>
            /// Replacing a stop through the indexer is held to the same rule.
            /// </summary>
            protected override void SetItem(Int32 index, Single item)
            {
                if (item <= 0)
                {
                    throw new ArgumentException(AnnStrings.InvalidArgument, "item");
                }

                base.SetItem(index, item);
            }
        }
    }
}
