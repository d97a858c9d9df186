using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ZaldeRix.Annotation {

#region Class SyncList<T>

	/// <summary>
	/// Represents a strongly typed synchronized list of objects that can be accessed by index. 
	/// </summary>
	/// <typeparam name="T">The type of the elements in the list.</typeparam>
    [Serializable]
    public class SyncList<T> : IList<T>, IList
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SyncList&lt;T&gt;"/> class.
		/// </summary>
		public SyncList()
		{
			m_List = new List<T>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SyncList&lt;T&gt;"/> class.
		/// </summary>
		/// <param name="capacity">The number of elements that the new list can initially store.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="capacity"/> is negative.</exception>
		public SyncList(int capacity)
		{
			m_List = new List<T>(capacity);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SyncList&lt;T&gt;"/> class.
		/// </summary>
		/// <param name="syncRoot">An object that is used for synchronization.</param>
		/// <exception cref="ArgumentNullException"><paramref name="syncRoot"/> is a <c>null</c> reference.</exception>
		public SyncList(object syncRoot)
		{
			if (syncRoot == null) throw new ArgumentNullException("syncRoot");
			m_List = new List<T>();
			m_SyncRoot = syncRoot;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SyncList&lt;T&gt;"/> class.
		/// </summary>
		/// <param name="syncRoot">An object that is used for synchronization.</param>
		/// <param name="capacity">The number of elements that the new list can initially store.</param>
		/// <exception cref="ArgumentNullException"><paramref name="syncRoot"/> is a <c>null</c> reference.</exception>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="capacity"/> is negative.</exception>
		public SyncList(object syncRoot, int capacity)
		{
			if (syncRoot == null) throw new ArgumentNullException("syncRoot");
			m_List = new List<T>(capacity);
			m_SyncRoot = syncRoot;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SyncList&lt;T&gt;"/> class. 
		/// </summary>
		/// <param name="source">The <see cref="IList&lt;T&gt;"/> that is a source of elements.</param>
		public SyncList(IList<T> source)
			: this(source, true)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SyncList&lt;T&gt;"/> class. 
		/// </summary>
		/// <param name="source">The <see cref="IList&lt;T&gt;"/> that is a source of elements.</param>
		/// <param name="clone">if set to <c>true</c>, the new collection will contain clones (deep copies) of the elements of <paramref name="source"/>; 
		/// otherwise, it will reference the same elements as <paramref name="source"/>.</param>
		public SyncList(IList<T> source, bool clone)
			: this(
				source, source is ICollection && ((ICollection) source).IsSynchronized && !clone ? ((ICollection) source).SyncRoot : new object(),
				clone)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="SyncList&lt;T&gt;"/> class. 
		/// </summary>
		/// <param name="source">The <see cref="IList&lt;T&gt;"/> that is a source of elements.</param>
		/// <param name="syncRoot">An object that is used for synchronization.</param>
		public SyncList(IList<T> source, object syncRoot)
			: this(source, syncRoot, true)
		{
		}
        /// <summary>
        /// Initializes a new instance of the <see cref="SyncList&lt;T&gt;"/> class. 
        /// </summary>
        /// <param name="source">The <see cref="IList&lt;T&gt;"/> that is a source of elements.</param>
        /// <param name="syncRoot">An object that is used for synchronization.</param>
        /// <param name="clone">if set to <c>true</c>, the new collection will contain clones (deep copies) of the elements of <paramref name="source"/>; 
        /// otherwise, it will reference the same elements as <paramref name="source"/>.</param>
		public SyncList(IList<T> source, object syncRoot, bool clone)
		{
			if (clone)
			{
				// With no synchronized source the lock is on a new object and excludes nothing, so
				// the source must not change while it is serialized.
				lock (source is ICollection && ((ICollection) source).IsSynchronized ? ((ICollection) source).SyncRoot : new object())
				{
					System.IO.MemoryStream stream = new System.IO.MemoryStream();
					// The Clone streaming context tells serialization callbacks in the elements
					// that this is a copy within one process.
					System.Runtime.Serialization.Formatters.Binary.BinaryFormatter formatter =
							new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter(null,
								new StreamingContext(StreamingContextStates.Clone));
					// A SyncList source is serialized through its inner list because m_SyncRoot is
					// NonSerialized and the wrapper itself is not the wanted result.
					if (source is SyncList<T>)
					{
						formatter.Serialize(stream, ((SyncList<T>) source).m_List);
					}
					else
					{
						formatter.Serialize(stream, source);
					}
					// The stream must be rewound to zero before Deserialize, or reading starts at
					// the end and fails.
					stream.Seek(0, System.IO.SeekOrigin.Begin);
					// Every element, and the list type itself, must be serializable, or the copy
					// throws SerializationException; the result is the same concrete list type as
					// the source.
					m_List = (IList<T>) formatter.Deserialize(stream);
				}
			}
			else
			{
				// Without cloning, the new list shares the source's storage, so changes through
				// either show in both.
				if (source is SyncList<T>)
				{
					m_List = ((SyncList<T>) source).m_List;
				}
				else
				{
                    m_List = source;
				}
			}
			// The root is stored last, after m_List is set, and is not checked for null, so a null
			// root makes later calls throw.
			m_SyncRoot = syncRoot;
        }

        #region Properties

		/// <summary>
		/// Gets the object that is used for the synchronization.
		/// </summary>
		public object SyncRoot
		{
			get { return m_SyncRoot; }
			internal set
			{
				if (value == null) throw new ArgumentNullException("SyncRoot");
				m_SyncRoot = value;
			}
		}
		#endregion

		#region Public methods

		/// <summary>
		/// Makes a deep copy of the current <see cref="SyncList&lt;T&gt;"/> object.
		/// </summary>
		/// <returns>A copy of the current <see cref="SyncList&lt;T&gt;"/> class.</returns>
		public virtual SyncList<T> Clone()
		{
			// This uses the one-argument constructor, which clones by default and, with clone set,
			// takes a fresh lock object, so the copy does not share this list's lock.
			return new SyncList<T>(this);
		}

		/// <summary>
		/// Searches for the specified object and returns the zero-based index of the first occurrence within the entire <see cref="SyncList&lt;T&gt;"/>.
		/// </summary>
		/// <param name="item">The object to locate in the list.
		/// </param>
		/// <returns>The zero-based index of the first occurrence of <paramref name="item"/> within the entire list, if found; otherwise, -1.</returns>
		public int IndexOf(T item)
		{
			lock (m_SyncRoot) {
				return m_List.IndexOf(item);
			}
		}

		/// <summary>
		/// Inserts an element into the list at the specified index.
		/// </summary>
		/// <param name="index"> The zero-based index at which <paramref name="item"/> should be inserted.</param>
		/// <param name="item">The object to insert.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> is less than zero or greater than <see cref="Count"/> property.</exception>
		/// <exception cref="NotSupportedException">The list is read-only.</exception>
		public virtual void Insert(int index, T item)
		{
			lock (m_SyncRoot) {
				m_List.Insert(index, item);
			}
		}

		/// <summary>
		/// Removes the element at the specified index of the list.
		/// </summary>
		/// <param name="index">The zero-based index of the element to remove.</param>
		/// <exception cref="ArgumentOutOfRangeException"><paramref name="index"/> is less than zero or greater than or equal to the number of elements in the list.</exception>
		/// <exception cref="NotSupportedException">The list is read-only.</exception>
		public virtual void RemoveAt(int index)
		{
			lock (m_SyncRoot) {
				m_List.RemoveAt(index);
			}
		}

		/// <summary>
		/// Gets or sets the element at the specified index.
		/// </summary>
		public virtual T this[int index]
		{
			get
			{
				lock (m_SyncRoot) {
					return m_List[index];
				}
			}
			set
			{
				lock (m_SyncRoot) {
					m_List[index] = value;
				}
			}
		}
		#endregion

		#region Non-virtual methods
		#region IList Members

		int IList.Add(object value)
		{
			// Add and Count run under one lock so that Count - 1 is the index of the item just
			// added; for example, a list of three returns index 3.
			lock (m_SyncRoot) {
				// A value of the wrong type throws InvalidCastException here; null only casts when
				// T is a reference or nullable type.
				Add((T) value);
				return Count - 1;
			}
		}

		void IList.Clear()
		{
			Clear();
		}

		bool IList.Contains(object value)
		{
			return Contains((T) value);
		}

		int IList.IndexOf(object value)
		{
			return IndexOf((T) value);
		}

		void IList.Insert(int index, object value)
		{
			Insert(index, (T) value);
		}

		/// <summary>
		/// Gets a value indicating whether the collection has a fixed size.
		/// </summary>
		/// <returns><c>true</c> if the collection has a fixed size; otherwise, <c>false</c>.</returns>
		public virtual bool IsFixedSize
		{
			get
			{
				lock (m_SyncRoot) {
					return ((IList) m_List).IsFixedSize;
				}
			}
		}

		bool IList.IsReadOnly
		{
			get { return IsReadOnly; }
		}

		void IList.Remove(object value)
		{
			Remove((T) value);
		}

	    void IList.RemoveAt(int index)
		{
			RemoveAt(index);
		}

		object IList.this[int index]
		{
			get { return this[index]; }
			set { this[index] = (T) value; }
		}
		#endregion
		#region ICollection Members

		/// <summary>
		/// Adds an item to the end of the list.
		/// </summary>
		/// <param name="item">The item to add to the list.</param>
		public void Add(T item)
		{
			lock (m_SyncRoot) {
				// Add goes through the virtual Insert, so a subclass that overrides Insert also
				// sees every append.
				Insert(m_List.Count, item);
			}
		}

		/// <summary>
		/// Removes all items from the list.
		/// </summary>
		public void Clear()
		{
			lock (m_SyncRoot) {
				// Removing from the end one item at a time sends each removal through the virtual
				// RemoveAt; an empty list does no work.
				while (m_List.Count > 0) {
					RemoveAt(m_List.Count - 1);
				}
			}
		}

		/// <summary>
		/// Determines whether the list contains a specific value.
		/// </summary>
		/// <param name="item">The object to locate in the list.</param>
		/// <returns><c>true</c> if <paramref name="item"/> is found; otherwise, <c>false</c>.</returns>
        public virtual bool Contains(T item)
        {
            lock (m_SyncRoot) {
                return m_List.Contains(item);
            }
        }

		/// <summary>
		/// Copies the elements of the list to an array, starting at a particular array index.
		/// </summary>
		/// <param name="array">The one-dimensional array that is the destination of the elements.</param>
		/// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
        public virtual void CopyTo(T[] array, int arrayIndex)
		{
			lock (m_SyncRoot) {
				m_List.CopyTo(array, arrayIndex);
			}
		}

		/// <summary>
		/// Gets the number of elements contained in the list.
		/// </summary>
		public int Count
		{
			get
			{
				lock (m_SyncRoot) {
					return m_List.Count;
				}
			}
		}

		/// <summary>
		/// Gets a value indicating whether the list is read-only.
		/// </summary>
        public virtual bool IsReadOnly
        {
            get
            {
                lock (m_SyncRoot) {
                    return m_List.IsReadOnly;
                }
            }
        }

		/// <summary>
		/// Removes the first occurrence of a specific object from the list.
		/// </summary>
		/// <param name="item">The object to remove from the list.</param>
		/// <returns><c>true</c> if <paramref name="item"/> was removed; otherwise, <c>false</c>.</returns>
		public bool Remove(T item)
		{
			lock (m_SyncRoot) {
				// IndexOf and RemoveAt run under the same held lock, so no other thread can move
				// the item between finding and removing it.
				int index = IndexOf(item);
				if (index >= 0) {
					RemoveAt(index);
					return true;
				} else {
					return false;
				}
			}
		}

		void ICollection.CopyTo(Array array, int index)
		{
			CopyTo((T[]) array, index);
		}

		int ICollection.Count
		{
			get { return Count; }
		}

		/// <summary>
		/// Gets a value indicating whether access to the list is synchronized.
		/// </summary>
		/// <value>Always <c>true</c>.</value>
		public bool IsSynchronized
		{
			get { return true; }
		}
		#endregion
		#endregion

		#region IEnumerable<T> Members

		/// <summary>
		/// Returns an enumerator that iterates through the collection.
		/// </summary>
		/// <returns>The <see cref="IEnumerator&lt;T&gt;"/> that iterates through the collection.</returns>
		public IEnumerator<T> GetEnumerator()
		{
			// The lock is taken again on each MoveNext and Current, not held for the whole loop,
			// so a change between steps still makes the inner enumerator throw
			// InvalidOperationException.
			lock (m_SyncRoot) {
				return new SyncEnumerator<T>(this, m_List.GetEnumerator());
			}
		}
		#endregion

        #region IEnumerable Members

        IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
		#endregion

        #region Private fields

        /// <summary>
        /// The wrapped list.
        /// </summary>
        IList<T> m_List;
        /// <summary>
        /// The object that is used for synchronization. 
        /// </summary>
        /// <remarks>See the 'SyncRoot' property.</remarks>
        [NonSerialized]
        object m_SyncRoot = new object();

        [OnDeserializing]
        void OnDeserializing(StreamingContext context)
        {
            m_SyncRoot = new object();
        }

        #endregion
    }
    #endregion

        #region Class SyncEnumerator
        /// <summary>
        /// Represents a synchronized collection enumerator.
        /// </summary>
        /// <typeparam name="T">The type of the elements in the collection.</typeparam>
        internal struct SyncEnumerator<T> : IEnumerator<T>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SyncEnumerator&lt;T&gt;"/> class.
		/// </summary>
		/// <param name="collection">The <see cref="ICollection&lt;T&gt;"/> object that is being enumerated. 
		/// It is used for synchronization purposes.</param>
		/// <param name="enumerator">The <see cref="IEnumerator&lt;T&gt;"/> object to delegate the enumeration to.</param>
		/// <exception cref="ArgumentException"><paramref name="collection"/> is an unsynchronized collection.</exception>
		public SyncEnumerator(ICollection collection, IEnumerator<T> enumerator)
		{
			// Only collections that report IsSynchronized are accepted, because each step locks on
			// their SyncRoot.
			if (!collection.IsSynchronized) throw new ArgumentException();
			m_Collection = collection;
			m_Enumerator = enumerator;
		}

		/// <summary>
		/// Releases all resources used by this object.
		/// </summary>
		public void Dispose()
		{
		}

		/// <summary>
		/// Advances the enumerator to the next element of the collection.
		/// </summary>
		/// <returns>
		/// <c>true</c> if the enumerator was successfully advanced to the next element; <c>false</c> 
		/// if the enumerator has passed the end of the collection.
		/// </returns>
		/// <exception cref="InvalidOperationException">The collection was modified after the enumerator was created.</exception>
		public bool MoveNext()
		{
			// The lock is held only for this one step, not between steps.
			lock (m_Collection.SyncRoot) {
				return m_Enumerator.MoveNext();
			}
		}

		/// <summary>
		/// Gets the current element in the collection.
		/// </summary>
		public T Current
		{
			get
			{
				lock (m_Collection.SyncRoot) {
					return m_Enumerator.Current;
				}
			}
		}

        /// <summary>
        /// Being a struct, a boxed copy from IEnumerable.GetEnumerator is separate from any copy
        /// kept by value, and each advances on its own.
        /// </summary>
        object IEnumerator.Current
        {
            get { return Current; }
        }

        /// <summary>
		/// Sets the enumerator to its initial position, 
		/// which is before the first element in the collection.
		/// </summary>
        void IEnumerator.Reset()
		{
			// Reset runs under the same root as MoveNext and Current; inner enumerators that do
			// not support resetting throw NotSupportedException.
			lock (m_Collection.SyncRoot) {
				m_Enumerator.Reset();
			}
		}

		/// <summary>
		/// The collection to enumerate.
		/// </summary>
		ICollection m_Collection;
		/// <summary>
		/// The wrapped enumerator.
		/// </summary>
		IEnumerator<T> m_Enumerator;
	} 
#endregion
}
