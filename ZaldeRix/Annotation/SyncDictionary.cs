using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.IO;
using System.Reflection;
using System.Globalization;

namespace ZaldeRix.Annotation
{
  /// <summary>
  /// Binds every serialized type name to the executing assembly, so a type can only resolve if it
  /// lives in this assembly or is found by Type.GetType under that qualified name; an unresolved
  /// name yields null.
  /// </summary>
  internal sealed class SyncDictionaryDeserializationBinder : SerializationBinder
  {
    override public Type BindToType(string assemblyName, string typeName)
    {
      Type typeToDeserialize = null;
      string exeAssembly = Assembly.GetExecutingAssembly().FullName;
      typeToDeserialize = Type.GetType(String.Format(CultureInfo.InvariantCulture,"{0}, {1}", new Object[] {typeName,  exeAssembly}));
      return typeToDeserialize;
    }
  }
  [Serializable]
  internal class SyncDictionary<TKey,TValue> : IDictionary<TKey,TValue>, IDictionary, ICollection
  {
    /// <summary>
    /// Not serialized, because a lock object has no meaning across a copy; OnDeserialized supplies
    /// a new one.
    /// </summary>
    [NonSerialized]protected object m_SyncRoot = new object();

    IDictionary<TKey, TValue> m_Dictionary;

    [OnDeserialized]
    private void OnDeserialized(StreamingContext context)
    {
      // After deserialization the field would otherwise be null and every lock(m_SyncRoot) would
      // throw ArgumentNullException.
      m_SyncRoot = new object();
    }

    #region Constructors

      /// <summary>
      /// Initialize a new instance of the <see cref="SyncDictionary"/> class.
      /// </summary>
      public SyncDictionary()
      {
        m_Dictionary = new Dictionary<TKey,TValue>();
      }

      /// <summary>
      /// Initialize a new instance of the <see cref="SyncDictionary"/> class.
      /// </summary>
      /// <param name="capacity">The capacity.</param>
      public SyncDictionary(int capacity)
      {
        m_Dictionary = new Dictionary<TKey, TValue>(capacity);
      }

      /// <summary>
      /// Initialize a new instance of the <see cref="SyncDictionary"/> class.
      /// </summary>
      /// <param name="syncRoot">The sync root.</param>
      public SyncDictionary(object syncRoot)
      {
        if (syncRoot == null)
        {
          throw new ArgumentNullException("syncRoot");
        }

        m_Dictionary = new Dictionary<TKey, TValue>();
        m_SyncRoot = syncRoot;
      }

      /// <summary>
      /// Initialize a new instance of the <see cref="SyncDictionary"/> class.
      /// </summary>
      /// <param name="source">The source dictionary.</param>
      public SyncDictionary(IDictionary<TKey, TValue> source)
        : this(source, true)
      {
      }

      /// <summary>
      /// Initialize a new instance of the <see cref="SyncDictionary"/> class.
      /// </summary>
      /// <param name="source">The source.</param>
      /// <param name="clone">Clone the source into a new object <c>true</c>.</param>
      public SyncDictionary(IDictionary<TKey, TValue> source, bool clone)
        : this(source, ((ICollection)source).IsSynchronized && !clone ? ((ICollection)source).SyncRoot : new object(), clone)
      {
      }

      /// <summary>
      /// Initialize a new instance of the <see cref="SyncDictionary"/> class.
      /// </summary>
      /// <param name="source">The source.</param>
      /// <param name="syncRoot">The sync root.</param>
      public SyncDictionary(IDictionary<TKey, TValue> source, object syncRoot)
        : this(source, syncRoot, true)
      {
      }

      /// <summary>
      /// Initialize a new instance of the <see cref="SyncDictionary"/> class.
      /// </summary>
      /// <param name="source">The source.</param>
      /// <param name="syncRoot">The sync root.</param>
      /// <param name="clone">Clone the source into a new object <c>true</c>.</param>
      public SyncDictionary(IDictionary<TKey, TValue> source, object syncRoot, bool clone)
      {
        if (clone)
        {
          // When the source is not synchronized a fresh object is locked, which only one thread
          // can ever see, so the copy is taken without excluding concurrent writers of the source.
          lock (((ICollection)source).IsSynchronized ? ((ICollection)source).SyncRoot : new object())
          {
            using (MemoryStream ms = new MemoryStream())
            {
              // Deep copy by binary round-trip, so keys and values must be serializable or
              // Serialize throws and the constructor fails.
              BinaryFormatter formatter = new BinaryFormatter(null, new StreamingContext(StreamingContextStates.Clone));
              // For a SyncDictionary source only its inner dictionary is serialized, so the copy
              // never carries the source's lock object.
              if (source is SyncDictionary<TKey, TValue>)
              {
                formatter.Serialize(ms, ((SyncDictionary<TKey, TValue>)source).m_Dictionary);
              }
              else
              {
                formatter.Serialize(ms, source);
              }

              // The stream must be rewound to the start before Deserialize or it reads from the
              // end and fails.
              ms.Seek(0, SeekOrigin.Begin);
              m_Dictionary = (IDictionary<TKey, TValue>)formatter.Deserialize(ms);
            }
          }
        }
        else
        {
          // Without cloning the same inner dictionary is shared, so writes through either wrapper
          // are seen by both; they are only mutually excluded if they share a lock.
          if (source is SyncDictionary<TKey, TValue>)
          {
            m_Dictionary = ((SyncDictionary<TKey, TValue>)source).m_Dictionary;
          }
          else
          {
            m_Dictionary = source;
          }
        }
        // syncRoot is taken as given with no null check here, unlike the SyncRoot setter and the
        // single-argument constructor.
        m_SyncRoot = syncRoot;
      }

    #endregion Constructors

    #region Properties

    public object SyncRoot
    {
      get
      {
        return m_SyncRoot;
      }
      internal set
      {
        if (value == null)
        {
          throw new ArgumentNullException("SyncRoot");
        }

        m_SyncRoot = value;
      }
    }

    #endregion Properties

    public SyncDictionary<TKey, TValue> Clone()
    {
      return new SyncDictionary<TKey, TValue>(this);
    }
    #region IDictionary<TKey,TValue> Members

    /// <summary>
    /// Adds the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    public virtual void Add(TKey key, TValue value)
    {
      lock (m_SyncRoot)
      {
        m_Dictionary.Add(key, value);
      }
    }

    /// <summary>
    /// Determines whether the specified key contains key.
    /// </summary>
    /// <remarks>
    /// It is possible, the key gets removed, before the thread gets the result.
    /// </remarks>
    /// <param name="key">The key.</param>
    /// <returns>
    /// 	<c>true</c> if [contains key] [the specified key]; otherwise, <c>false</c>.
    /// </returns>
    public virtual bool ContainsKey(TKey key)
    {
      lock (m_SyncRoot)
      {
        return m_Dictionary.ContainsKey(key);
      }
    }

    /// <summary>
    /// Gets a synchronized copy to the collection of keys.
    /// </summary>
    /// <remarks>
    /// It is possible, the key gets removed, before the thread gets the result.
    /// </remarks>
    public virtual ICollection<TKey> Keys
    {
      get 
      { 
        lock (m_SyncRoot)
        {
          // The returned collection wraps the live key collection and shares this lock, so later
          // changes to the dictionary show through it.
          return new SyncCollection<TKey>(m_Dictionary.Keys, m_SyncRoot);
        }
      }
    }

    /// <summary>
    /// Removes the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    public virtual bool Remove(TKey key)
    {
      lock (m_SyncRoot)
      {
        return m_Dictionary.Remove(key);
      }
    }

    /// <summary>
    /// Tries the get value.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    public bool TryGetValue(TKey key, out TValue value)
    {
      lock (m_SyncRoot)
      {
        // ContainsKey takes the same lock again; Monitor locks are re-entrant so this does not
        // deadlock, and holding the outer lock keeps the key present between the check and the
        // read.
        if (ContainsKey(key))
        {
          value = m_Dictionary[key];
          return true;
        }

        value = default(TValue);
        return false;
      }
    }

    /// <summary>
    /// Gets the value from a Synchronized copy of the Collection Values.
    /// </summary>
    /// <remarks>
    /// It is possible, the key gets removed, before the thread gets the result.
    /// The SyncRoot is shared with the values.
    /// </remarks>
    public virtual ICollection<TValue> Values
    {
      get 
      {
        lock (m_SyncRoot)
        {
          return new SyncCollection<TValue>(m_Dictionary.Values, m_SyncRoot);
        }
      }
    }

    /// <summary>
    /// Gets / sets the <see cref="System.Object"/> with the specified key.
    /// </summary>
    public virtual TValue this[TKey key]
    {
      get
      {
        lock (m_SyncRoot)
        {
          return m_Dictionary[key];
        }
      }
      set
      {
        lock (m_SyncRoot)
        {
          m_Dictionary[key] = value;
        }
      }
    }

    #endregion IDictionary<TKey,TValue> Members

    #region ICollection<KeyValuePair<TKey,TValue>> Members

    /// <summary>
    /// Adds the specified item.
    /// </summary>
    /// <param name="item">The item.</param>
    void ICollection<KeyValuePair<TKey, TValue>>.Add(KeyValuePair<TKey, TValue> item)
    {
      lock (m_SyncRoot)
      {
        m_Dictionary.Add(item.Key, item.Value);
      }
    }

    /// <summary>
    /// Clears this instance.
    /// </summary>
    public virtual void Clear()
    {
      lock (m_SyncRoot)
      {
        m_Dictionary.Clear();
      }
    }

    /// <summary>
    /// Determines whether this instance contains the object.
    /// </summary>
    /// <param name="item">The item.</param>
    /// <returns>
    /// 	<c>true</c> if the specified item contains key; otherwise, <c>false</c>.
    /// </returns>
    bool ICollection<KeyValuePair<TKey, TValue>>.Contains(KeyValuePair<TKey, TValue> item)
    {
      lock (m_SyncRoot)
      {
        TValue value;
        // The whole lookup and value comparison run under one lock so the pair cannot change
        // between the two steps.
        if (TryGetValue(item.Key, out value))
        {
          if (EqualityComparer<TValue>.Default.Equals(value,item.Value))
          {
            return true;
          }
        }

        return false;
      }
    }

    /// <summary>
    /// Copies the contents of this dictionary to an array.
    /// </summary>
    /// <param name="array">The destination array.</param>
    /// <param name="arrayIndex">The starting index in the destination array.</param>
    public virtual void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
    {
      lock (m_SyncRoot)
      {
        m_Dictionary.CopyTo(array, arrayIndex);
      }
    }

    public virtual int Count
    {
      get 
      {
        lock (m_SyncRoot)
        {
          return m_Dictionary.Count;
        }
      }
    }

    public virtual bool IsReadOnly
    {
      get 
      {
        lock (m_SyncRoot)
        {
          return m_Dictionary.IsReadOnly;
        }
      }
    }

    /// <summary>
    /// Removes the specified item.
    /// </summary>
    /// <param name="item">The item.</param>
    bool ICollection<KeyValuePair<TKey, TValue>>.Remove(KeyValuePair<TKey, TValue> item)
    {
      lock (m_SyncRoot)
      {
        TValue value;
        if (TryGetValue(item.Key, out value))
        {
          if (EqualityComparer<TValue>.Default.Equals(value, item.Value))
          {
            // Remove re-enters the held lock, so the value just compared is the one removed.
            return Remove(item.Key);
          }
        }

        return false;
      }
    }

    #endregion ICollection<KeyValuePair<TKey,TValue>> Members

    #region IEnumerable<KeyValuePair<TKey,TValue>> Members

    public virtual IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
    {
      lock (m_SyncRoot)
      {
        // The lock is held only while the enumerator is created, not while it is walked; how
        // access during enumeration is guarded depends on SyncEnumerator, which gets this
        // instance.
        return new SyncEnumerator<KeyValuePair<TKey, TValue>>(this, m_Dictionary.GetEnumerator());
      }
    }

    #endregion IEnumerable<KeyValuePair<TKey,TValue>> Members

    #region IEnumerable Members

    /// <summary>
    /// Returns an enumerator that iterates through a collection.
    /// </summary>
    /// <returns>
    /// An <see cref="T:System.Collections.IEnumerator"></see> object that can be used to iterate through the collection.
    /// </returns>
    IEnumerator System.Collections.IEnumerable.GetEnumerator()
    {
      return this.GetEnumerator();
    }

    #endregion IEnumerable Members

    #region IDictionary Members

    /// <summary>
    /// Adds the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <param name="value">The value.</param>
    void IDictionary.Add(object key, object value)
    {
      // Casts throw InvalidCastException for keys or values of the wrong type; a null key cast to
      // a value type throws NullReferenceException.
      this.Add((TKey)key, (TValue)value);
    }

    /// <summary>
    /// Clears this instance.
    /// </summary>
    void IDictionary.Clear()
    {
      this.Clear();
    }

    /// <summary>
    /// Determines whether this instance contains the object.
    /// </summary>
    /// <param name="key">The key.</param>
    /// <returns>
    /// 	<c>true</c> if the specified key contains key; otherwise, <c>false</c>.
    /// </returns>
    public bool Contains(object key)
    {
      return ContainsKey((TKey)key);
    }

    /// <summary>
    /// Returns an <see cref="T:System.Collections.IDictionaryEnumerator"></see> for this dictionary.
    /// </summary>
    /// <returns>An <see cref="T:System.Collections.IDictionaryEnumerator"></see> object for this collection.</returns>
    IDictionaryEnumerator IDictionary.GetEnumerator()
    {
      // This cast succeeds only if SyncEnumerator implements IDictionaryEnumerator; otherwise it
      // throws InvalidCastException.
      return (IDictionaryEnumerator)GetEnumerator();
    }

    public virtual bool IsFixedSize
    {
      get 
      { 
        lock (m_SyncRoot)
        {
          // The inner dictionary must also implement the non-generic IDictionary or this cast
          // throws.
          return ((IDictionary)m_Dictionary).IsFixedSize;
        }
      }
    }

    bool IDictionary.IsReadOnly
    {
      get 
      {
        return this.IsReadOnly;
      }
    }

    /// <summary>
    /// Gets a synchronized copy to the collection of keys.
    /// </summary>
    /// <remarks>
    /// It is possible, the key gets removed, before the thread gets the result.
    /// </remarks>
    ICollection IDictionary.Keys
    {
      get 
      {
        // The cast relies on SyncCollection also implementing ICollection.
        return (ICollection)this.Keys;
      }
    }

    /// <summary>
    /// Removes the specified key.
    /// </summary>
    /// <param name="key">The key.</param>
    void IDictionary.Remove(object key)
    {
      this.Remove((TKey)key);
    }

    /// <summary>
    /// Gets the value from a Synchronized copy of the Collection Values.
    /// </summary>
    /// <remarks>
    /// It is possible, the key gets removed, before the thread gets the result.
    /// The SyncRoot is shared with the values.
    /// </remarks>
    ICollection IDictionary.Values
    {
      get 
      {
        return (ICollection)this.Values;
      }
    }

    /// <summary>
    /// Gets / sets the <see cref="System.Object"/> with the specified key.
    /// </summary>
    object IDictionary.this[object key]
    {
      get
      {
        return this[(TKey)key];
      }
      set
      {
        this[(TKey)key] = (TValue)value;
      }
    }

    #endregion IDictionary Members

    #region ICollection Members

    /// <summary>
    /// Copies the elements of the <see cref="T:System.Collections.ICollection"></see> to an <see cref="T:System.Array"></see>, starting at a particular <see cref="T:System.Array"></see> index.
    /// </summary>
    /// <param name="array">The one-dimensional <see cref="T:System.Array"></see> that is the destination of the elements copied from <see cref="T:System.Collections.ICollection"></see>. The <see cref="T:System.Array"></see> must have zero-based indexing.</param>
    /// <param name="index">The zero-based index in array at which copying begins.</param>
    void System.Collections.ICollection.CopyTo(Array array, int index)
    {
      // Only an array of KeyValuePair<TKey, TValue> is accepted; any other array type throws
      // InvalidCastException.
      this.CopyTo((KeyValuePair<TKey, TValue>[])array, index);
    }

    int System.Collections.ICollection.Count
    {
      get { return this.Count; }
    }
    /// <summary>
    /// Always true, because every member takes m_SyncRoot; other code wrapping this instance will
    /// therefore lock on SyncRoot.
    /// </summary>
    public bool IsSynchronized
    {
      get { return true; }
    }

    #endregion ICollection Members
  }
}
