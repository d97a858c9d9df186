using System;
using System.Collections.Generic;
using System.Linq;

namespace ZaldeRix.PixCore
{
    /// <summary>
    /// This class holds a collection of available options where the application has to pick one of them.
    /// Used to generate ATD files with choice statement.
    /// </summary>
    [Serializable]
    public class ChoiceCollection : IChoice
    {
        #region Fields

        /// <summary>
        /// This attributes specifies if the selection check should evaluate all tags including those one, 
        /// which will not the same across the isis driver's customization.
        /// </summary>
        protected Boolean m_StrongCheck;

        /// <summary>
        /// Selected choice based on the curren configuration of the isis driver.
        /// </summary>
        protected IChoiceItem m_CurrentChoice;

        /// <summary>
        /// Conditions and options that application can pick.
        /// </summary>
        protected List<IChoiceItem> m_Choices = new List<IChoiceItem>(1);

        #endregion

        #region Methods

        /// <summary>
        /// Default constructor
        /// </summary>
        public ChoiceCollection()
        {}

        /// <summary>
        /// Short constructor to set the StrongCheck attribute at the initialization. 
        /// </summary>
        /// <param name="strongCheck">If true the selection check would evaluate all tags including those one, 
        /// which will not be the same across the isis driver's customization.</param>
        public ChoiceCollection(Boolean strongCheck)
        {
            m_StrongCheck = strongCheck;
        }

        /// <summary>
        /// Copy constructor.
        /// </summary>
        /// <param name="source"></param>
        public ChoiceCollection(ChoiceCollection source)
        {
            m_StrongCheck = source.StrongCheck;
            // Deep copy: each choice and the current choice are cloned. The copied Current is a
            // separate clone, not one of the items in the copied Choices.
            m_Choices = new List<IChoiceItem>(source.Choices.Count);
            foreach (var choice in source.Choices)
            {
                m_Choices.Add(choice.Clone());
            }
            if (source.Current != null)
            {
                m_CurrentChoice = source.Current.Clone();
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// This attributes specifies if the selection check should evaluate all tags including those one, 
        /// which might  not be the same across the isis driver's customization. It is supposed to be used 
        /// to differentiate windows and mac drivers.
        /// </summary>
        public virtual Boolean StrongCheck
        {
            get { return m_StrongCheck; }
        }

        /// <summary>
        /// Selected choice based on the current configuration of the isis driver.
        /// </summary>
        public virtual IChoiceItem Current
        {
            get { return m_CurrentChoice; }
        }

        /// <summary>
        /// Conditions and options that application can pick.
        /// </summary>
        public virtual IList<IChoiceItem> Choices
        {
            get { return m_Choices; }
        }

        #endregion

        /// <summary>
        /// Finds current choice based on the set of rules and configuration of the passed in isis driver.
        /// </summary>
        /// <param name="drv">Isis driver configuration that would be used for selecting the best option from 
        /// the list.</param>
        public virtual void SetupCurrentChoice(IIsisDriver drv)
        {
            // The order of m_Choices is the priority. The first choice whose conditions all match
            // becomes Current, and the rest are not examined.
            BaseIsisDriver drvimpl = new BaseIsisDriver(drv);
            // Cleared first, so Current stays null when no choice matches, including when the list
            // is empty.
            m_CurrentChoice = null;
            foreach (var choice in m_Choices)
            {
                Boolean res = true;
                // A choice with null or no conditions always matches. Placed early in the list, it
                // hides every choice after it, so it acts as a fallback only when last.
                if (choice.Conditions == null || choice.Conditions.Count == 0)
                {
                    m_CurrentChoice = choice;
                    return;
                }
                else
                {
                    foreach (var item in choice.Conditions)
                    {
                        try
                        {
                            if (item.Comparer == null)
                            {
                                // Without a comparer, the condition's tag must equal the driver's
                                // tag for the same id.
                                res = item.Tag.Equals(drvimpl.GetTag(item.Tag.TagId));
                            }
                            else
                            {
                                // A comparer result of 0 means a match, which allows looser
                                // matching than Equals.
                                res = item.Comparer.Compare(item.Tag, drvimpl.GetTag(item.Tag.TagId)) == 0;
                            }
                        }
                        catch (PixNotSupportedTagException)
                        {
                            // A tag the driver reports as unsupported counts as a failed condition
                            // and does not abort the search. Other exceptions propagate.
                            res = false;
                        }
                        if (!res)
                        {
                            // Stops at the first failed condition. All conditions of a choice must
                            // hold, as a logical AND.
                            break;
                        }
                    }
                    if (res)
                    {
                        m_CurrentChoice = choice;
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// Creates deep clone of this object.
        /// </summary>
        /// <returns>Created clone object.</returns>
        public virtual IChoice Clone()
        {
            return new ChoiceCollection(this);
        }

        /// <summary>
        /// Creates human readable version of this object.
        /// </summary>
        /// <returns>String representation.</returns>
        public override string ToString()
        {
            // Produces one line per choice, below a header that starts with a newline.
            String res = "\nChoice items:\n";
            foreach (var item in m_Choices)
            {
                res += item.ToString();
                res += "\n";
            }
            return res;
        }
    }
}
