using System;

namespace ZaldeRix
{
    /// <summary>
    /// This classs provides support for lazy initialization. 
    /// </summary>
    /// <typeparam name="T">Specifies the type of object that is being lazily initialized.</typeparam>
    internal class Lazy<T>
    {
        /// <summary>
        /// Runs at most once per successful read of Value; the result is then cached in m_Value.
        /// </summary>
        readonly Func<T> m_Func;
        T m_Value;
        bool m_ValueInitialized;


        /// <summary>
        /// Initializes a new instance of the Lazy&lt;T&gt; class. 
        /// When lazy initialization occurs, the specified initialization function is used.
        /// </summary>
        /// <param name="func">The delegate that is invoked to produce the lazily initialized value when it is needed.</param>
        public Lazy(Func<T> func)
        {
            m_Func = func;
        }

        /// <summary>
        /// Gets the lazily initialized value of the current Lazy&lt;T&gt; instance.
        /// </summary>
        public T Value
        {
            get
            {
                // The flag is set only after m_Func returns. If m_Func throws, the next read of
                // Value calls it again.
                if (!m_ValueInitialized)
                {
                    m_Value = m_Func();
                    // A separate flag is kept because default(T), such as null or zero, can be a
                    // legitimate computed value.
                    m_ValueInitialized = true;
                }
                return m_Value;
            }
        }
    }
}
