using System;
using System.Collections.Generic;
using System.Threading;

namespace ZaldeRix
{
    /// <summary>
    /// Counts the live instances of the SDK's classes that hold native resources, by type. The
    /// classes count up in their constructors and down when they are disposed.
    /// </summary>
    public class InstanceCounter
    {
        private static readonly InstanceCounter m_Instance = new InstanceCounter();

        private readonly Dictionary<Type, Counter> m_Counters = new Dictionary<Type, Counter>();

        public static InstanceCounter Instance
        {
            get { return m_Instance; }
        }

        /// <summary>
        /// The counter of a type, created at zero on first use.
        /// </summary>
        public Counter this[Type type]
        {
            get
            {
                lock (m_Counters)
                {
                    Counter counter;
                    if (!m_Counters.TryGetValue(type, out counter))
                    {
                        counter = new Counter();
                        m_Counters.Add(type, counter);
                    }
                    return counter;
                }
            }
        }

        /// <summary>
        /// The live instance count of one type.
        /// </summary>
        public class Counter
        {
            private int m_Count;

            public int Count
            {
                get { return m_Count; }
            }

            public void Increase()
            {
                Interlocked.Increment(ref m_Count);
            }

            public void Decrease()
            {
                Interlocked.Decrement(ref m_Count);
            }
        }
    }
}
