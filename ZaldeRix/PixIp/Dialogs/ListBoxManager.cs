/*
 * Manages the Windows Forms list boxes of a filter-chain editor. It fills a source list with one
 * item per known filter and copies selected or processor-held filters into a destination list
 * under unique display names. It also removes and reorders selected destination items, and turns
 * the destination list back into a new PixIpFilterProcessor. The methods here clone every filter
 * object they move between a list item and a processor, so the two do not share one PixIpFilter.
 * Unique names come from adding the first free number to the base display name, among items of the
 * same filter.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Windows.Forms;
using ZaldeRix.PixIp.Dialogs.Properties;

namespace ZaldeRix.PixIp.Dialogs
{
    /// <summary>
    /// The helper class that perform the functions of filter list management and checks 
    /// the list objects for correctness.
    /// </summary>
    internal static class ListBoxManager
    {
        #region internal static methods

        internal static void FillFilterSourceList(ListBox.ObjectCollection filterListSourceItems,
                                                  Collection<IPixIpFilterConfigInfo> availableFilters)
        {
            // Clearing first lets the list be refilled repeatedly without duplicating entries.
            filterListSourceItems.Clear();
            foreach (var filterInfo in availableFilters)
            {
                // Each wrapper creates its own fresh filter object through the info's
                // CreateFilter.
                filterListSourceItems.Add(new PixIpFilterInfoListItem(filterInfo));
            }
        }

        internal static PixIpFilterProcessor CreateFilterProcessor(ListBox.ObjectCollection filterListObjects)
        {
            var filterProcessor = new PixIpFilterProcessor();
            // The foreach cast requires every item to be a PixIpFilterInfoListItem; any other item
            // throws InvalidCastException.
            foreach (PixIpFilterInfoListItem filter in filterListObjects)
            {
                // Cloning keeps later edits to list items from changing the processor, and the
                // processor's filters follow the list order.
                filterProcessor.FilterList.Add(filter.FilterObject.Clone());
            }

            return filterProcessor;
        }

        /// <summary>
        /// Builds "DisplayName N" with the smallest N from 1 that no item of the same Name already
        /// shows. Only items whose Name matches are checked, so different filters may reuse
        /// numbers. Example: if the base display name is "Crop" and two Crop items show "Crop 1"
        /// and "Crop 3", candidate 1 is taken and "Crop 2" is returned; with no Crop items the
        /// result is "Crop 1".
        /// </summary>
        private static string CreateUniqueFilterDisplayName(IPixIpFilterConfigInfo filterInfo, ListBox.ObjectCollection filterListDestItems)
        {
            var existingFilters = new List<IPixIpFilterConfigInfo>();
            foreach (IPixIpFilterConfigInfo filter in filterListDestItems)
            {
                if (filter.Name == filterInfo.Name)
                {
                    existingFilters.Add(filter);
                }
            }

            var result = string.Empty;

            // Trying Count + 1 candidates is enough: each existing item has one display name, so
            // it can block at most one number, and one of 1..Count+1 is always free.
            for (int i = 0; i <= existingFilters.Count; i++)
            {
                result = string.Format(CultureInfo.CurrentCulture, filterInfo.DisplayName + " {0}", i + 1);

                bool isUnique = true;
                foreach (IPixIpFilterConfigInfo filter in existingFilters)
                {
                    if (filter.DisplayName == result)
                    {
                        isUnique = false;
                        break;
                    }
                }

                if (isUnique)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Loads a processor's filters into the destination list. Each filter gets its catalog info
        /// by name, or a placeholder info when the name is unknown. It is then appended under a
        /// unique display name, with a clone of its configured settings.
        /// </summary>
        internal static void AddFilters(PixIpFilterProcessor processor, ListBox.ObjectCollection filterListDestItems,
            ReadOnlyCollection<IPixIpFilterConfigInfo> availableFilters)
        {
            foreach (var filter in processor.FilterList)
            {
                var filterInfo = PixIpFilterManager.GetFilterInfo(filter.Name, availableFilters);
                
                //i.e. the filter is user custom
                if (filterInfo == null)
                {
                    // A null or empty name falls back to the resource placeholder so the item
                    // still has a visible label.
                    var name = string.IsNullOrEmpty(filter.Name) ? Resources.UndefinedFilterName : filter.Name;
                    filterInfo = new PixIpFilterInfo(name, name, Resources.UndefinedFilterDescription);
                }
                
                // The new wrapper starts with a default filter from CreateFilter; the processor's
                // own filter replaces it below.
                var currentFilter = new PixIpFilterInfoListItem(filterInfo.Clone());
                // Naming happens before the Add, so several same-named filters from one processor
                // get increasing suffixes.
                currentFilter.DisplayName = CreateUniqueFilterDisplayName(currentFilter, filterListDestItems);

                currentFilter.FilterObject = filter.Clone();
                filterListDestItems.Add(currentFilter);
            }
        }

        /// <summary>
        /// Add filters to a specified destination list.
        /// </summary>
        /// <param name="selectedFiltersSource">List of the selected source filters.</param>
        /// <param name="filterListDest">A destination filter list.</param>
        /// <param name="position">A position to insert the filter.</param>
        /// <param name="maxFiltersNumber">Maximum number of the filters allowed to be applied.</param>
        internal static void AddFilters(ListBox.SelectedObjectCollection selectedFiltersSource, 
            ListBox filterListDest, int position, int maxFiltersNumber)
        {
            var destFiltersSelectedIndexes = filterListDest.SelectedIndices;

            // The insert point must be computed before ClearSelected clears the selection it
            // reads.
            int newSelectedPosition = 0;
            // A non-negative position wins and must not exceed Items.Count, or Insert throws.
            // Otherwise items go in at the last selected index, pushing that item down, and at
            // index 0 when nothing is selected. Example: position -1 with rows 1 and 3 selected
            // gives an insert point of 3.
            if (position > -1)
            {
                newSelectedPosition += position;
            }
            else if (destFiltersSelectedIndexes.Count != 0)
            {
                newSelectedPosition = destFiltersSelectedIndexes[destFiltersSelectedIndexes.Count - 1];
            }

            // Only the newly inserted items end up selected.
            filterListDest.ClearSelected();

            foreach (var sourceFilter in selectedFiltersSource)
            {
                // Zero means no limit; once the list holds maxFiltersNumber items the method
                // returns, keeping the items already inserted.
                if (maxFiltersNumber != 0 &&
                    filterListDest.Items.Count >= maxFiltersNumber)
                {
                    return;
                }

                filterListDest.Items.Insert(newSelectedPosition, CreateFilterWithUniqueName((PixIpFilterInfoListItem) sourceFilter, filterListDest));
                filterListDest.SetSelected(newSelectedPosition, true);
                // Advancing the index keeps the inserted items in the order of the source
                // selection.
                newSelectedPosition++;
            }
        }

        /// <summary>
        /// The clone restarts from the underlying info's display name, which is then numbered to be
        /// unique in filterListDest. Its fresh default filter is replaced by a clone of the
        /// source's configured filter, so settings carry over.
        /// </summary>
        internal static PixIpFilterInfoListItem CreateFilterWithUniqueName(PixIpFilterInfoListItem currentFilter, ListBox filterListDest)
        {
            var result = (PixIpFilterInfoListItem)currentFilter.Clone();
            result.DisplayName = CreateUniqueFilterDisplayName(result, filterListDest.Items);
            
            result.FilterObject = currentFilter.FilterObject.Clone();

            return result;
        }

        /// <summary>
        /// Removes every selected item and then selects a nearby one, so the list keeps a selection
        /// while it has items.
        /// </summary>
        internal static void RemoveFilters(ListBox filterListDest)
        {
            var startFilterPosition = 0;
            // SelectedIndex reports the first selected item, so the loop removes selected items
            // from the top until none is left; startFilterPosition ends as the index of the last
            // removal.
            while (filterListDest.SelectedIndex != -1)
            {
                startFilterPosition = filterListDest.SelectedIndex;
                filterListDest.Items.RemoveAt(filterListDest.SelectedIndex);
            }

            // The item now at that index is selected if it exists and the index is above zero.
            // Otherwise, including when the removed items were at the end, the first item is
            // selected, and an empty list is left unselected.
            if (startFilterPosition > 0 &&
                startFilterPosition < filterListDest.Items.Count)
            {
                filterListDest.SetSelected(startFilterPosition, true);
            }
            else
            {
                if (filterListDest.Items.Count != 0)
                {
                    filterListDest.SetSelected(0, true);
                }
            }
        }

        internal static void RemoveAllFilters(ListBox filterListDest)
        {
            filterListDest.Items.Clear();
        }

        /// <summary>
        /// Moves filters present in the list control to a specified direction.
        /// </summary>
        /// <param name="filterListDest">A destination filter list.</param>
        /// <param name="direction">A direction to move; a negative value moves the filters up.</param>
        /// <remarks>The method does not change an overall filter position in the list, 
        /// it changes only filter positions projected onto the selected ones.</remarks>
        internal static void MoveSelected(ListBox filterListDest, int direction)
        {
            // Only the sign of direction is used: negative moves the selected block up one row,
            // zero or positive moves it down one row; with no selection nothing happens.
            if (filterListDest.SelectedItems.Count < 1)
            {
                return;
            }

            //Fill in collections of selected objects and indexes.
            var selectedObjects = new Collection<IPixIpFilterConfigInfo>();
            // Objects and indices are copied first because ClearSelected and the Remove and Insert
            // calls below change SelectedItems and SelectedIndices.
            foreach (IPixIpFilterConfigInfo filter in filterListDest.SelectedItems)
            {
                selectedObjects.Add(filter);
            }

            var selectedIndices = new System.Collections.ArrayList();
            foreach (int index in filterListDest.SelectedIndices)
            {
                selectedIndices.Add(index);
            }

            //Determine newSelectedIndex with respect to a selected filter list.
            var firstSelectedIndex = (int)selectedIndices[0];
            var lastSelectedIndex = (int)selectedIndices[selectedIndices.Count - 1];

            // The target edge is one row past the first or last selected item; the first and last
            // entries of the index list are taken as the lowest and highest selected rows.
            var newSelectedIndex = (direction < 0) ? firstSelectedIndex - 1 : lastSelectedIndex + 1;

            //We need to check the lastSelectedIndex value because of 
            //possible program crushing in debugging mode.
            if (lastSelectedIndex > filterListDest.Items.Count - 1)
            {
                lastSelectedIndex = filterListDest.Items.Count - 1;
            }

            // Clamping to 0..Count-1 turns a move past either end into a no-op: moving up with row
            // 0 selected gives -1, clamped to 0, which is not below firstSelectedIndex, so no
            // reordering happens.
            if (newSelectedIndex < 0)
            {
                newSelectedIndex = 0;
            }

            if (newSelectedIndex > filterListDest.Items.Count - 1)
            {
                newSelectedIndex = filterListDest.Items.Count > 0 ? filterListDest.Items.Count - 1 : 0;
            }

            //Reorder items if it should be reordered and select moved items.
            if (newSelectedIndex < firstSelectedIndex || newSelectedIndex > lastSelectedIndex)
            {
                filterListDest.ClearSelected();

                // Every selected item shifts by the same offset, so gaps between selected items
                // are kept. Items are handled from the top down so that moving one never shifts a
                // selected item still waiting to move. Example: rows 2 and 4 selected, moving up
                // gives offset -1, so they go to rows 1 and 3.
                if (newSelectedIndex < firstSelectedIndex)
                {
                    for (int i = 0; i < selectedIndices.Count; i++)
                    {
                        int newObjectIndex = ((int)selectedIndices[i]) + newSelectedIndex - firstSelectedIndex;

                        if (filterListDest.Items.Contains(selectedObjects[i]))
                        {
                            filterListDest.Items.Remove(selectedObjects[i]);
                        }

                        filterListDest.Items.Insert(newObjectIndex, selectedObjects[i]);
                        filterListDest.SetSelected(newObjectIndex, true);
                    }
                }
                else if (newSelectedIndex > lastSelectedIndex)
                {
                    // Moving down runs from the bottom up for the same reason. Example: rows 1 and
                    // 3 selected in five rows gives offset +1, so row 3 goes to 4 first, then row
                    // 1 goes to 2.
                    for (int i = selectedIndices.Count - 1; i >= 0; i--)
                    {
                        int newObjectIndex = ((int)selectedIndices[i]) + newSelectedIndex - lastSelectedIndex;

                        if (filterListDest.Items.Contains(selectedObjects[i]))
                        {
                            filterListDest.Items.Remove(selectedObjects[i]);
                        }

                        filterListDest.Items.Insert(newObjectIndex, selectedObjects[i]);
                        filterListDest.SetSelected(newObjectIndex, true);
                    }
                }
            }
        }
        #endregion
    }
}
