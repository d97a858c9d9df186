/*
 * Keeps a processor's filter list in step with the back-reference each filter holds to that
 * processor. Inserting or replacing refuses null, filters already attached to a processor, and the
 * processor itself, then attaches the new filter. Replacing, removing and clearing detach the
 * filters that leave the list. The processor field is not serialized and is restored through the
 * internal Processor setter, which also re-attaches every filter.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;

namespace ZaldeRix.PixIp
{
  [Serializable]
  [DefaultMember("Item")]
  internal class PixIpFilterCollection: Collection<PixIpFilter>
  {
    /////////////////////////////////////////////////////////////////////////
    // Constructors
    
    public PixIpFilterCollection(PixIpFilterProcessor processor)
    {
      if (processor == null)
        throw new ArgumentNullException();

      this.m_Processor = processor;
    }

    /////////////////////////////////////////////////////////////////////////
    // Operations

    protected override void InsertItem(int index, PixIpFilter newItem)
    {
      if (newItem == null)
        throw new ArgumentNullException();

      // A non-null Processor means the filter already belongs to some list, so one filter instance
      // sits in at most one processor at a time.
      if (newItem.Processor != null)
        throw new ArgumentException(PixIpStrings.String("FilterIsAlreadyInsertedInProcessor"), "newItem");

      PixIpFilterProcessor processorTag = m_Processor;
      // Comparing by reference refuses adding a processor to its own filter list.
      if ((object)processorTag == (object)newItem)
        throw new ArgumentException(PixIpStrings.String("CannotAddProcessorToItsFilterList"), "newItem");

      newItem.Processor = processorTag;
      base.InsertItem(index, newItem);
    }

    protected override void SetItem(int index, PixIpFilter newItem)
    {
      if (newItem == null)
        throw new ArgumentNullException();

      // The new filter is checked before replacing, and the old item's Processor reference is
      // cleared when it is replaced.
      PixIpFilter oldItem = base.Items[index];
      // Putting the same filter back into its own slot is allowed even though its Processor is
      // already set.
      if (newItem.Processor != null && (object)newItem != (object)oldItem)
        throw new ArgumentException(PixIpStrings.String("FilterIsAlreadyInsertedInProcessor"), "newItem");

      PixIpFilterProcessor processorTag = m_Processor;
      if ((object)processorTag == (object)newItem)
        throw new ArgumentException(PixIpStrings.String("CannotAddProcessorToItsFilterList"), "newItem");

      // The old item is detached before the new one is attached; when both are the same object,
      // this order leaves it attached.
      oldItem.Processor = null;
      newItem.Processor = processorTag;
      base.SetItem(index, newItem);
    }

    protected override void RemoveItem(int index)
    {
      // Detaching lets a removed filter be inserted into another processor later.
      base.Items[index].Processor = null;
      base.RemoveItem(index);
    }

    protected override void ClearItems()
    {
      foreach (PixIpFilter filter in base.Items)
        filter.Processor = null;

      base.ClearItems();
    }

    /////////////////////////////////////////////////////////////////////////
    // Properties

    internal PixIpFilterProcessor Processor
    {
      set
      {
        // Because m_Processor is not serialized, it is null after deserialization until this
        // setter runs. The setter rebinds every filter, and unlike the constructor it accepts
        // null.
        this.m_Processor = value;
        foreach (PixIpFilter filter in base.Items)
          filter.Processor = value;
      }
    }

    /////////////////////////////////////////////////////////////////////////
    // Data members

    [NonSerialized]
    private PixIpFilterProcessor m_Processor;
  }
}
