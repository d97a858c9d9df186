using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace ZaldeRix.Annotation
{

#region Class SyncCollection<T>
/// <summary>
/// Represents a synchronized collection. 
/// </summary>
/// <typeparam name="T">The type of the elements in the collection.</typeparam>

[Serializable]
internal class SyncCollection<T> : ICollection<T>, ICollection
{
	/// <summary>
	/// Initializes a new instance of the <see cref="SyncCollection&lt;T&gt;"/> class.
	/// </summary>
	public SyncCollection()
	{
		// This constructor keeps the field initializer's private lock object, so no other wrapper
		// shares its lock.
		m_Collection = new List<T>();
	}

    #region Constructor

		
	/// <summary>
	/// Initializes a new instance of the <see cref="SyncCollection&lt;T&gt;"/> class. 
	/// </summary>
    /// <param name="source">An <see cref="System.Collections.Generic.ICollection&lt;T&gt;"/> that is a source of elements.</param>
    /// <param name="syncRoot">An object that is used for synchronization.</param>
	public SyncCollection(ICollection<T> source, object syncRoot)
	{
		// A SyncCollection source is kept as the wrapped collection, so every call takes the
		// lock given here and then the source's own lock.
        m_Collection = source;
        // The syncRoot argument is not checked for null here, unlike the SyncRoot setter, and a
        // null root makes every lock statement throw.
        m_SyncRoot = syncRoot;
    }
	#endregion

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

	#region Virtual methods

	/// <summary>
	/// Adds an item to the collection.
	/// </summary>
	/// <param name="item">The item to add to the collection.</param>
	/// <exception cref="NotSupportedException">The collection is read-only.</exception>
	public virtual void Add(T item)
	{
        // Every member locks the same m_SyncRoot, so wrappers built over one storage with one root
        // see each other's changes atomically.
        lock (m_SyncRoot) {
			m_Collection.Add(item);
		}
	}

	/// <summary>
	/// Removes all items from the collection.
	/// </summary>
	/// <exception cref="NotSupportedException">The collection is read-only.</exception>
	public virtual void Clear()
	{
		lock (m_SyncRoot) {
			m_Collection.Clear();
		}
	}

	/// <summary>
	/// Determines whether the collection contains a specific value.
	/// </summary>
	/// <param name="item">The object to locate in the collection.</param>
	/// <returns><c>true</c> if <paramref name="item"/> is found; otherwise, <c>false</c>.</returns>
	public virtual bool Contains(T item)
	{
		lock (m_SyncRoot) {
			return m_Collection.Contains(item);
		}
	}

	/// <summary>
	/// Copies the elements of the collection to an <see cref="Array"/>, starting at a particular <see cref="Array"/> index.
	/// </summary>
	/// <param name="array">The one-dimensional <see cref="Array"/> that is the destination of the elements copied from collection. The <see cref="Array"/> must have zero-based indexing.</param>
	/// <param name="arrayIndex">The zero-based index in array at which copying begins.</param>
	/// <exception cref="ArgumentNullException"><paramref name="array"/> is a <c>null</c> reference.</exception>
	/// <exception cref="ArgumentOutOfRangeException"><paramref name="arrayIndex"/> is less than zero.</exception>
	/// <exception cref="ArgumentException">
	/// <para> The number of elements in the source <see cref="ICollection&lt;T&gt;"/> is greater than the available space from <paramref name="arrayIndex"/> to the end of the destination <paramref name="array"/> .</para>
	/// </exception>
	public virtual void CopyTo(T[] array, int arrayIndex)
	{
		lock (m_SyncRoot) {
			m_Collection.CopyTo(array, arrayIndex);
		}
	}

	/// <summary>
	/// Gets the number of elements contained in the collection.
	/// </summary>
	/// <value>The number of elements contained in the collection.</value>
	public virtual int Count
	{
		get
		{
			lock (m_SyncRoot) {
				return m_Collection.Count;
			}
		}
	}


	/// <summary>
	/// Gets a value indicating whether the collection is read-only.
	/// </summary>
	/// <value>
	/// <c>true</c> if the collection is read-only; otherwise, <c>false</c>.
	/// </value>
	public virtual bool IsReadOnly
    {
		get
		{
			lock (m_SyncRoot) {
				return m_Collection.IsReadOnly;
			}
		}
	}

	/// <summary>
	/// Removes the first occurrence of a specific object from the collection.
	/// </summary>
	/// <param name="item">The object to remove from the collection.</param>
	/// <returns><c>true</c> if <paramref name="item"/> was successfully removed from the collection; otherwise, <c>false</c></returns>
	/// <exception cref="NotSupportedException">The collection is read-only.</exception>
	public virtual bool Remove(T item)
	{
		lock (m_SyncRoot) {
			return m_Collection.Remove(item);
		}
	}
	#endregion

	#region Non-virtual methods

	#region ICollection Members

	void ICollection.CopyTo(Array array, int index)
	{
		// A non-generic array whose element type is not T fails this cast with
		// InvalidCastException before any element is copied.
		CopyTo((T[]) array, index);
	}

	int ICollection.Count
	{
		get { return Count; }
	}

	/// <summary>
	/// Gets a value indicating whether access to the collection is synchronized.
	/// </summary>
	/// <value>Always <c>true</c>.</value>
	public bool IsSynchronized
	{
		get { return true; }
	}
	#endregion
	#endregion

	#region GetEnumerator implementation
	#region IEnumerable<T> Members

	/// <summary>
	/// Returns an enumerator that iterates through the collection.
	/// </summary>
	/// <returns>The enumerator that iterates through the collection.</returns>
	public virtual IEnumerator<T> GetEnumerator()
	{
		// The enumerator keeps only this wrapper, not the root, and reads SyncRoot again on each
		// step, so changing SyncRoot later moves the enumerator's locking too.
		lock (m_SyncRoot) {
			return new SyncEnumerator<T>(this, m_Collection.GetEnumerator());
		}
	}
	#endregion
	#region IEnumerable Members

	IEnumerator IEnumerable.GetEnumerator()
	{
		return GetEnumerator();
	}
	#endregion
	#endregion

	#region Private fields

	/// <summary>
	/// The wrapped collection.
	/// </summary>
    ICollection<T> m_Collection;
    /// <summary>
    /// The object that is used for synchronization. 
    /// </summary>
    /// <remarks>See the 'SyncRoot' property.</remarks>
    [NonSerialized] object m_SyncRoot = new object();

    [OnDeserializing]
    private void OnDeserializing(StreamingContext context)
    {
        m_SyncRoot = new object();
    }
	#endregion
}
#endregion
}
