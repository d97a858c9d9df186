using System;
using System.Collections.Generic;

namespace ZaldeRix.PixCore
{
    /// <summary>
    /// A condition of a choice: the driver's tag with the same id must match <see cref="Tag"/>,
    /// through <see cref="Comparer"/> when one is given (0 means a match), else through Equals.
    /// </summary>
    [Serializable]
    public class ChoiceCondition
    {
        private ITag m_Tag;
        private IComparer<ITag> m_Comparer;

        public ChoiceCondition(ITag tag) : this(tag, null)
        {
        }

        public ChoiceCondition(ITag tag, IComparer<ITag> comparer)
        {
            m_Tag = tag;
            m_Comparer = comparer;
        }

        public ITag Tag
        {
            get { return m_Tag; }
        }

        public IComparer<ITag> Comparer
        {
            get { return m_Comparer; }
        }

        public ChoiceCondition Clone()
        {
            return new ChoiceCondition((ITag)m_Tag.Clone(), m_Comparer);
        }

        public override string ToString()
        {
            return string.Format("[{0}] ", m_Tag);
        }
    }
}
