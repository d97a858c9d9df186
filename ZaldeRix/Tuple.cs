/*
 * Pairs two values in an immutable struct. The non-generic Tuple's From builds a pair with
 * inferred type arguments, so callers need not spell them out. Equality compares each member with
 * Object.Equals, hashing XORs the hashes of the non-null members, and both operators defer to the
 * Equals override.
 */
using System;

namespace ZaldeRix
{
    internal struct Tuple
    {
        public static Tuple<T1, T2> From<T1, T2>(T1 first, T2 second)
        {
            return new Tuple<T1, T2>(first, second);
        }
    }

    internal struct Tuple<T1, T2> : IEquatable<Tuple<T1, T2>>
    {
        private readonly T1 m_First;
        private readonly T2 m_Second;

        public Tuple(T1 first, T2 second)
        {
            m_First = first;
            m_Second = second;
        }
        public T1 First
        {
            get { return m_First; }
        }

        public T2 Second
        {
            get { return m_Second; }
        }

        public bool Equals(Tuple<T1,T2> other)
        {
            // Object.Equals treats two nulls as equal and a single null as unequal, so null
            // members need no extra checks.
            return Object.Equals(m_First, other.m_First) && Object.Equals(m_Second, other.m_Second);
        }

        public override bool Equals(Object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (!(obj is Tuple<T1,T2>))
            {
                return false;
            }
            return Equals((Tuple<T1,T2>)obj);
        }

        public override int GetHashCode()
        {
            // XOR ignores order, so a pair of two values with equal hashes, such as (5, 5), hashes
            // to 0.
            Int32 i = 0;
            if (m_First != null)
            {
                i ^= m_First.GetHashCode();
            }
            if (m_Second != null)
            {
                i ^= m_Second.GetHashCode();
            }
            return i;
        }

        public static bool operator ==(Tuple<T1, T2> left, Tuple<T1, T2> right)
        {
            // Both structs are boxed here, and Object.Equals then calls the Equals(Object)
            // override.
            return Object.Equals(left, right);
        }

        public static bool operator !=(Tuple<T1, T2> left, Tuple<T1, T2> right)
        {
            return !Object.Equals(left, right);
        }
    }
}
