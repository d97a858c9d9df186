using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Windows.Forms;
using ZaldeRix.PixCore;
using ZaldeRix.WinControls;

namespace ZaldeRix.PixIp.Dialogs
{
    /// <summary>
    /// PixIpConfigForm dialog window.
    /// </summary>
	public partial class PixIpConfigForm : Form
	{
		#region Datas

	    ZaldeRix.WinControls.PixRegion m_Region;
		PixIpFilterInfoListItem m_CurrentFilterInfo;
		PixImage m_CurrentPixImage;
        readonly int m_MaxFilterCount;
        bool m_Expanded = true;

	    /// <summary>
	    /// The current preview state used to initialize PixIpConfigForm
	    /// </summary>
	    readonly PreviewState m_PreviewState;
        /// <summary>
        /// The preview full window state would not match with the previious non-expanded state. i.e not binary equivalent.
        /// So record the prevoius cmpressed state and reset to this state from maximized state.
        /// </summary>
	    int m_PreviouseHeigh;
        const int m_MaxWindowsHeight = 10000;

		readonly PixIpFilterManager m_FilterManager = new PixIpFilterManager();
		ToolTip m_ToolTipListFilters;
	    //bool variable used to check if Drag and Drop method is required or not.
		bool  b_DragAndDrop = false;
	    int m_indexFilter = -1;
	    int m_FirstSelectedElement;
	    bool m_DestinationDrag;
	    bool m_SourcesDrag;
        string m_FilePath = string.Empty;

	    #endregion

        #region Events

        /// <summary>
        /// Occurs when the list of configured filters has been applied.
        /// </summary>
        public event EventHandler<FilterListAppliedEventArgs> FilterListApplied;

        #endregion

        #region Contructors

        /// <summary>
        /// Initializes a new instance of the PixIpConfigForm. 
        /// </summary>
        public PixIpConfigForm()
            : this(null, string.Empty, PreviewState.ShowFilterPreview, 0)
        {
        }

        /// <summary>
        /// Initializes a new instance of the PixIpConfigForm with a maximum filter count.
        /// </summary>
        /// <param name="previewState">A value that describes how the image of all filters should be shown</param>
        /// <param name="maxFilterCount">The maximum filter count.</param>
        public PixIpConfigForm(PreviewState previewState, int maxFilterCount)
            : this(null, string.Empty, previewState, maxFilterCount)
        {
        }

        /// <summary>
        /// Initializes a new instance of the PixIpConfigForm with an image, preview state and maximum filter count.
        /// </summary>
        /// <param name="image">The image on that the filters should be previewed.</param>
        /// <param name="previewState">A value that describes how the image of all filters should be shown.</param>
        /// <param name="maxFilterCount">The maximum filter count.</param>
        public PixIpConfigForm(PixImage image, PreviewState previewState, int maxFilterCount)
            : this(image, string.Empty, previewState, maxFilterCount)
        {
        }

        /// <summary>
        /// Initializes a new instance of the PixIpConfigForm with an image path, preview state and maximum filter count.
        /// </summary>
        /// <param name="imagePath">The path of the image on that the filters should be previewed</param>
        /// <param name="previewState">A value that describes how the image of all filters should be shown.</param>
        /// <param name="maxFilterCount">The maximum filter count.</param>
        public PixIpConfigForm(string imagePath, PreviewState previewState, int maxFilterCount): this(null, imagePath, previewState, maxFilterCount)
        {
        }

        private PixIpConfigForm(PixImage image, string imagePath, PreviewState previewState, int maxFilterCount)
        {
            InitializeComponent();
            m_MaxFilterCount = maxFilterCount;
            FilePath = imagePath;
            // The caller's image is cloned so the preview never changes the caller's object.
            if (image != null) m_PreviewAllFilters.Image = image.Clone();
            m_PreviewState = previewState;
            // Expanded starts as true, so this setter changes the layout only for a preview state
            // that collapses the dialog.
            Expanded = m_PreviewState == PreviewState.ShowFiltersStackPreview ||
                       m_PreviewState == PreviewState.ShowFullFiltersStackPreview;
            buttonPreview.Visible = (m_PreviewState != PreviewState.DoNotShowPreview);
            InitFilters();
            UpdateControls();

            listFiltersDest.AllowDrop = true;
        }
     
        #endregion

        #region Properties

        /// <summary>
        /// Sets or get the expand state of PixIpConfigForm
        /// </summary>
        public bool Expanded
        {
            get { return m_Expanded; }
            set
            {
                if (m_Expanded != value)
                {
                    m_Expanded = value;

                    // Only an expanded dialog applies filter changes to the preview; collapsing
                    // stops recomputing the image that cannot be seen.
                    m_PreviewAllFilters.ApplyFilterChanging = m_Expanded;
                    if (m_PreviewAllFilters.ApplyFilterChanging && m_PreviewAllFilters.Image != null)
                    {
                        m_PreviewAllFilters.ApplyFilter(FilterProcessor);
                    }

                    // Save the window height, width for non-maximized condisions
                    if (WindowState == FormWindowState.Normal)
                    {
                        m_PreviouseHeigh = Size.Height;
                    }
				
                    // Change the window height , width and visibility of preview control window
                    if (m_Expanded)
                    {
                        previewPanel.Visible = true;

                        //To resize window to original size
                        MaximumSize = new Size(0, 0);
                        // The minimum width grows and shrinks by the preview panel's minimum
                        // width, so expand and collapse must alternate; the guard on m_Expanded
                        // keeps them from running twice in a row.
                        MinimumSize = new Size(MinimumSize.Width + previewPanel.MinimumSize.Width, MinimumSize.Height);
                        Size = new Size(Size.Width, m_PreviouseHeigh);

                        buttonPreview.Text = Properties.Resources.CollapsedForm;
                    }
                    else
                    {
                        previewPanel.Visible = false;

                        // Expand the window horizontally to hide the preview control window
                        MinimumSize = new Size(MinimumSize.Width - previewPanel.MinimumSize.Width, MinimumSize.Height);

                        // Expand the window maximum height for the maximum width condition
                        MaximumSize = new Size(MinimumSize.Width, m_MaxWindowsHeight);
                        Size = new Size(MinimumSize.Width, m_PreviouseHeigh);

                        buttonPreview.Text = Properties.Resources.ExpandedForm;
                    }

                    // Cycling a maximized window through Normal and back makes it take the new
                    // size limits; hiding it meanwhile suppresses the resize animation.
                    if (WindowState == FormWindowState.Maximized)
                    {
                        Hide();// To remove minimize maximize animation                    
                        WindowState = FormWindowState.Normal;
                        WindowState = FormWindowState.Maximized;
                        Show();// To remove minimize maximize animation  
                        Focus();
                    }
                }
            }
        }


        /// <summary>
        /// Gets or sets the current selected region of the previewed image. Region is null in case of no Region is Selected.
        /// </summary>
        public PixRegion CurrentRegion
        {
            get { return m_Region; }
            set { m_Region = value; }
        }

        /// <summary>
        /// Gets or sets the current file path of the previewed image. Image will get reset to cloned image every time file path is set to a certain path
        /// and will remain the same when no path is not provided(or string.empty is provided) and image file doesn't exist anymore. 
        /// This is mainly for the usage of UI when we take the control of the file management as a document and need it to updates on FilePath during processed of configured filters.
        /// </summary>
        public string FilePath
        {
            get
            {
                return m_FilePath;
            }

            set
            {
                // An empty path or one equal to the current path ignoring case leaves the image as
                // it is; the path is stored before loading, so it changes even if the load fails
                // and the message is shown.
                if (!string.IsNullOrEmpty(value) && string.Compare(m_FilePath, value, StringComparison.OrdinalIgnoreCase) != 0)
                {
                    try
                    {
                        m_FilePath = value;
                        m_PreviewAllFilters.Image = new PixImage(value);
                    }
                    catch (PixException e)
                    {
                        MessageBox.Show(e.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.None,
                                        MessageBoxDefaultButton.Button1, (MessageBoxOptions) 0);
                    }
                }
            }
        }


        /// <summary>
        /// Gets PixImage from the previewImage control.
        /// </summary>
        public PixImage Image
        {
            get { return m_PreviewAllFilters.Image; }
        }
			
        /// <summary>
        /// Represent a propety Filters to set/get our Filters from outside of the 
        /// PixIpFilterConfigForm.
        /// </summary>
        public PixIpFilterProcessor FilterProcessor
        {
            get
            {
                return ListBoxManager.CreateFilterProcessor(listFiltersDest.Items);          
            }
            set
            {
                // Setting the processor replaces the whole list; null leaves it empty.
                ListBoxManager.RemoveAllFilters(listFiltersDest);
                if (value != null)
                {
                    // Incoming filters are matched against the available filters.
                    ListBoxManager.AddFilters(value, listFiltersDest.Items, new ReadOnlyCollection<IPixIpFilterConfigInfo>(m_FilterManager.AvailableFilters));
                }
                UpdateControls();
            }
        }

        /// <summary>
        /// Returns name list of available filters currently loaded in DLLs
        /// </summary>
        [Obsolete("Use AvailableFiltersInfo property instead", true)]
        public string[] AvailableFilters
        {
            get
            {
                List<IPixIpFilterConfigInfo> filtersInfo = new List<IPixIpFilterConfigInfo>(AvailableFiltersInfo);
                List<string> filtersName = filtersInfo.ConvertAll(delegate(IPixIpFilterConfigInfo info)
                {
                    return info.Name;
                });
                return filtersName.ToArray();
            }
        }

        /// <summary>
        /// Returns list of available filters processed by IpConfig.dll.
        /// </summary>
        public Collection<IPixIpFilterConfigInfo> AvailableFiltersInfo
        {
            get { return new Collection<IPixIpFilterConfigInfo>(m_FilterManager.AvailableFilters); }
        }

		#endregion

        #region Initializers

		void InitFilters()
		{
            ListBoxManager.FillFilterSourceList(listFiltersSrc.Items, AvailableFiltersInfo);
            if (listFiltersSrc.Items.Count > 0)
			{
				listFiltersSrc.SetSelected(0, true);
			}
		}
        #endregion

        #region Buttons handlers

        void buttonAdd_Click(object sender, EventArgs e)
        {
            // A limit of 0 means the number of filters is unlimited.
            if (m_MaxFilterCount != 0 && (listFiltersDest.Items.Count >= m_MaxFilterCount))
            {
                return;
            }

            ListBoxManager.AddFilters(listFiltersSrc.SelectedItems, listFiltersDest, -1, m_MaxFilterCount);

            UpdateControls();
            ApplySettings();
        }

        static void ReturnFocus(Control button)
        {
            //Returns focus from disabled button to the main form since tab navigation doesn't work.
            if (button.Enabled)
            {
                button.Focus();
            }
        }


        void buttonRemove_Click(object sender, EventArgs e)
        {
            ListBoxManager.RemoveFilters(listFiltersDest);
            UpdateControls();
            ReturnFocus(buttonRemove);
            ApplySettings();
        }

        void buttonRemoveAll_Click(object sender, EventArgs e)
        {
            ListBoxManager.RemoveAllFilters(listFiltersDest);
            UpdateControls();
            ApplySettings();
        }

        void buttonConfigure_Click(object sender, EventArgs e)
        {
            if (listFiltersDest.SelectedItems.Count == 1)
            {
                PixImage image = Image;
                PixIpFilterProcessor filter = new PixIpFilterProcessor();
                // The chain is run only up to the selected filter, so the configuration dialog
                // shows the image exactly as it arrives at that filter; later filters are left
                // out.
                for (int i = 0; i < listFiltersDest.SelectedIndex; ++i)
                {
                    PixIpFilterInfoListItem filterInfo = (PixIpFilterInfoListItem)listFiltersDest.Items[i];
                    if (filterInfo != null)
                    {
                        // Filters are cloned so running this partial chain leaves the configured
                        // filter objects untouched.
                        filter.FilterList.Add(filterInfo.FilterObject.Clone());
                    }
                }

                if (Image != null && filter.FilterList.Count > 0)
                {
                    PixIpImageResult resultImage = null;
                    try
                    {
                        Cursor.Current = Cursors.WaitCursor;
                        resultImage = filter.Run(Image.Clone());                            
                    }
                    catch (PixException ex)
                    {
                        MessageBox.Show(ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.None,
                                        MessageBoxDefaultButton.Button1, (MessageBoxOptions) 0);
                    }
                    finally
                    {
                        Cursor.Current = Cursors.Default;
                        // If the partial run fails or returns no image, image stays the
                        // unprocessed preview image and configuration still goes ahead.
                        if (resultImage != null && resultImage.Image != null)
                        {
                            image = resultImage.Image;
                        }
                    }
                }

                PixIpFilterInfoListItem selectedFilter = (PixIpFilterInfoListItem)listFiltersDest.SelectedItems[0];                
                // A copy of the filter is kept before configuring so an UndoChanges notification
                // can restore its previous settings.
                m_CurrentFilterInfo = (PixIpFilterInfoListItem)selectedFilter.Clone();
                m_CurrentPixImage = m_PreviewAllFilters.GetResultImage();

                //Pass region selection from UI to the IpConfig.dll
                if (m_Region != null && selectedFilter.FilterObject != null && selectedFilter.FilterObject.Region == null)
                {
                    try
                    {
                        selectedFilter.FilterObject.Region = new PixIpRegion(m_Region.PageRectangle);
                    }
                    catch (NotSupportedException)
                    {
                    }
                }

                // The change handler is attached only around ConfigureFilter and only for the
                // state compared with 0 with an image present, so live previews during
                // configuration reach this dialog and nowhere else; it must be detached right
                // after, because FilterObjectChanged is static.
                if (0 == m_PreviewState && image != null)
                {
                    PixIpFilterManager.FilterObjectChanged +=
                        new EventHandler<FilterAppliedEventArgs>(PixIpFilterManager_FilterObjectChanged);
                }

                bool result = selectedFilter.ConfigureFilter(image, FilePath);

                if (0 == m_PreviewState && image != null)
                {
                    PixIpFilterManager.FilterObjectChanged -=
                        new EventHandler<FilterAppliedEventArgs>(PixIpFilterManager_FilterObjectChanged);
                }

                ReturnFocus(buttonConfigure);

                if (result)
                {
                    ApplySettings();
                }
            }
        }

        /// <summary>
        /// An EventHandler delegate that is called when a filter properties are changing
        /// </summary>
        void PixIpFilterManager_FilterObjectChanged(object sender, FilterAppliedEventArgs e)
        {
            if (listFiltersDest.SelectedItems.Count == 1)
            {
                PixIpFilterInfoListItem selectedFilter = (PixIpFilterInfoListItem)listFiltersDest.SelectedItems[0];
                // UndoChanges puts back the copy saved before configuring and either reruns the
                // chain or restores the saved result image.
                if (FilterState.UndoChanges == e.GetFilterState)
                {
                    selectedFilter.FilterObject = m_CurrentFilterInfo.FilterObject;
                    if (m_PreviewAllFilters.FilterStateChanged && (m_PreviewAllFilters.Image != null))
                    {
                        m_PreviewAllFilters.ApplyFilter(FilterProcessor);
                    }
                    else if (m_CurrentPixImage != null)
                    {
                        m_PreviewAllFilters.Image = m_CurrentPixImage;
                    }
                    return;
                }
                else if (FilterState.PreviewChange == e.GetFilterState)
                {
                    selectedFilter.FilterObject = e.FilterObject;
                    if (m_PreviewAllFilters.Image != null)
                    {
                        m_PreviewAllFilters.ApplyFilter(FilterProcessor);
                    }
                }
            }
        }

        void buttonOk_Click(object sender, EventArgs e)
        {
            m_PreviewAllFilters.FilterChanged -= FilterStateChanged;
            DialogResult = DialogResult.OK;
        }

        void buttonCancel_Click(object sender, EventArgs e)
        {
            m_PreviewAllFilters.FilterChanged -= FilterStateChanged;
            DialogResult = DialogResult.Cancel;
        }

        void moveUpButton_Click(object sender, EventArgs e)
        {
            ListBoxManager.MoveSelected(listFiltersDest, -1);
            ReturnFocus(moveUpButton);
            ApplySettings();
            UpdateControls();
        }

        void moveDownButton_Click(object sender, EventArgs e)
        {
            ListBoxManager.MoveSelected(listFiltersDest, 1);
            ReturnFocus(moveDownButton);
            ApplySettings();
            UpdateControls();
        }

        void listFiltersSrc_DoubleClick(object sender, EventArgs e)
        {
            buttonAdd_Click(sender, e);
        }

        void listFiltersDest_SelectedIndexChanged(object sender, EventArgs e)
        {
            //Do not update during drag and drop functionality. Will interfeer with the process.
            if (!b_DragAndDrop)
                UpdateControls();
        }

        void listFiltersSrc_SelectedIndexChanged(object sender, EventArgs e)
        {
            UpdateControls();
        }

        void listFiltersDest_DoubleClick(object sender, EventArgs e)
        {
            if (buttonConfigure.Enabled)
            {
                buttonConfigure_Click(sender, e);
            }
        }

        #endregion

        #region Forms handlers

        void PixIpConfigForm_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Escape)
            {
                m_PreviewAllFilters.FilterChanged -= FilterStateChanged;
                DialogResult = DialogResult.Cancel;
            }
        }

        void PixIpConfigForm_Shown(object sender, EventArgs e)
        {
            // Load available filters with current filter manager
            ListBoxManager.FillFilterSourceList(listFiltersSrc.Items, AvailableFiltersInfo);
            if (listFiltersSrc.Items.Count > 0)
            {
                listFiltersSrc.SetSelected(0, true);
            }

            // The Shown handler subscribes to the preview's FilterChanged; the OK, Cancel and
            // Escape handlers unsubscribe so the closing dialog no longer reacts to preview
            // changes.
            m_PreviewAllFilters.Text = this.Text;
            m_PreviewAllFilters.FilterChanged += FilterStateChanged;
            ApplySettings();

            // Listeners are notified once more for a preset chain; ApplySettings has already
            // raised the event once.
            if (FilterProcessor.FilterList.Count != 0)
            {
                FilterListChanged();
            }
        }

        #endregion

        #region list boxes hadlers

        void listFilters_MouseMove(object sender, MouseEventArgs e)
        {
            ListBox listBox = sender as ListBox;
            if (listBox != null)
            {
                int index = listBox.IndexFromPoint(e.X, e.Y);
                // The tooltip is rebuilt only when the pointer moves onto another item, and the
                // old one is disposed first so tooltips do not pile up.
                if (index >= 0 && index != m_indexFilter)
                {
                    m_indexFilter = index;
                    if (m_ToolTipListFilters != null)
                    {
                        m_ToolTipListFilters.RemoveAll();
                        m_ToolTipListFilters.Dispose();
                    }
                    m_ToolTipListFilters = new ToolTip();
                    m_ToolTipListFilters.AutoPopDelay = 5000;
                    m_ToolTipListFilters.InitialDelay = 1000;
                    m_ToolTipListFilters.ReshowDelay = 500;
                    m_ToolTipListFilters.ShowAlways = true;
                    m_ToolTipListFilters.SetToolTip(listBox, ((IPixIpFilterConfigInfo)listBox.Items[index]).Description);
                }
            }
        }

        void listFiltersSrc_MouseDown(object sender, MouseEventArgs e)
        {
            // Only a plain single click starts a drag; Shift, Control and double clicks fall
            // through so multi-selection and double click to add keep working.
            if (e.Clicks == 1 && ModifierKeys != Keys.Shift && ModifierKeys != Keys.Control)
            {
                Collection<IPixIpFilterConfigInfo> selectedFilters = new Collection<IPixIpFilterConfigInfo>();
                foreach (PixIpFilterInfoListItem sourceFilter in listFiltersSrc.SelectedItems)
                {
                    // Copies stop once the destination would reach m_MaxFilterCount; a value of 0
                    // means no limit, as in every other count check in this class.
                    if (m_MaxFilterCount != 0 && (listFiltersDest.Items.Count + selectedFilters.Count >= m_MaxFilterCount))
                    {
                        break;
                    }
                    // Each dragged filter gets a name that is unique within the destination list,
                    // so the same filter can be added more than once.
                    selectedFilters.Add(ListBoxManager.CreateFilterWithUniqueName(sourceFilter,listFiltersDest));
                }
                if (selectedFilters.Count != 0)
                {
                    m_SourcesDrag = true;
                    m_DestinationDrag = false;
                    m_FirstSelectedElement = -1;
                    listFiltersSrc.DoDragDrop(selectedFilters, DragDropEffects.Copy);
                }
            }
            else 
            {
                UpdateControls();
            }
        }

        void listFilters_MouseUp(object sender, MouseEventArgs e)
        {
            //when up, change the BOOL variable to false to avoid any issue with SelectedIndexChange Event
            b_DragAndDrop = false;
        }


        void listFiltersDest_MouseDown(object sender, MouseEventArgs e)
        {
            if (e.Clicks == 1 && ModifierKeys != Keys.Shift && ModifierKeys != Keys.Control)
            {
                Collection<IPixIpFilterConfigInfo> selectedFilters = new Collection<IPixIpFilterConfigInfo>();
                foreach (IPixIpFilterConfigInfo destFilter in listFiltersDest.SelectedItems)
                {
                    selectedFilters.Add(destFilter);
                }
                if (selectedFilters.Count != 0)
                {
                    m_DestinationDrag = true;
                    // The index of the first selected item before the drag is kept so DragDrop and
                    // DragLeave can tell whether the drag actually moved anything.
                    m_FirstSelectedElement = listFiltersDest.SelectedIndices.Count > 0 ? listFiltersDest.SelectedIndices[0] : -1;
                    listFiltersDest.DoDragDrop(selectedFilters, DragDropEffects.Move);
                }
            }
            else
            {
                UpdateControls();
            }
        }

        void UpdateListDestination(IList<IPixIpFilterConfigInfo> selectedFilters, Point point)
        {
            if (selectedFilters == null) return;
            // The first DragOver of a drag from the source list clears the destination selection,
            // so the new filters are appended rather than treated as an existing selection to
            // move.
            if (m_SourcesDrag)
            {
                m_SourcesDrag = false;
                listFiltersDest.ClearSelected();
            }
            listFiltersDest.BeginUpdate();
            ArrayList indexes = new ArrayList();
            if (listFiltersDest.SelectedIndices.Count > 0)
            {
                foreach (int index in listFiltersDest.SelectedIndices)
                {
                    indexes.Add(index);
                }
            }
            else
            {
                int indexAdded = listFiltersDest.Items.Count;
                for (int i = 0; i < selectedFilters.Count;i++)
                {
                    indexes.Add(indexAdded++);
                }
            }

            int dropPosition = listFiltersDest.IndexFromPoint(listFiltersDest.PointToClient(point));
            // indexes is never empty here: it holds either the current destination selection or
            // one slot per dragged filter appended after the last item, so a drop from the source
            // list always lands past the end first and is then moved to the drop position.
            int firstItem = (int)indexes[0];
            int lastItem = (int)indexes[indexes.Count - 1];
            // A drop below the last row has no item index, so it is treated as a drop on the last
            // item, or on slot 0 for an empty list.
            if (dropPosition < 0)
            {
                dropPosition = listFiltersDest.Items.Count > 0 ? listFiltersDest.Items.Count - 1 : 0;
            }

            // A drop inside the current selection range changes nothing, which keeps repeated
            // DragOver calls over the same spot from reordering the list again.
            if ((dropPosition < firstItem || dropPosition > lastItem) || listFiltersDest.Items.Count == 0)
            {
                listFiltersDest.ClearSelected();

                if (dropPosition < firstItem)
                {
                    for (int i = 0; i < indexes.Count; i++)
                    {
                        // Moving up keeps the relative gaps between selected items: each one
                        // shifts by dropPosition - firstItem, e.g. indexes 4,5 dropped at 1 become
                        // 1,2.
                        int index = (int)(indexes[i]) + dropPosition - firstItem;
                        // An item already in the list is removed before being reinserted, so a
                        // move never duplicates an entry; items dragged from the source list are
                        // not yet contained and are only inserted.
                        if (listFiltersDest.Items.Contains(selectedFilters[i])) { listFiltersDest.Items.Remove(selectedFilters[i]); }
                        listFiltersDest.Items.Insert(index, selectedFilters[i]);
                        listFiltersDest.SetSelected(index, true);
                    }
                }
                else if (dropPosition > lastItem)
                {
                    // Walk backwards when moving down so that removing an earlier item does not
                    // shift the slots of items still to be placed; each one shifts by dropPosition
                    // - lastItem, e.g. indexes 1,2 dropped at 4 become 3,4.
                    for (int i = indexes.Count - 1; i >= 0; i--)
                    {
                        int index = (int)(indexes[i]) + dropPosition - lastItem;
                        if (listFiltersDest.Items.Contains(selectedFilters[i])) { listFiltersDest.Items.Remove(selectedFilters[i]); }
                        listFiltersDest.Items.Insert(index, selectedFilters[i]);
                        listFiltersDest.SetSelected(index, true);
                    }
                }
                else
                {
                    // Reached only when the destination list is empty, so the dragged filters are
                    // inserted from the top in their dragged order.
                    for (int j = 0; j < indexes.Count; j++)
                    {
                        listFiltersDest.Items.Insert(j, selectedFilters[j]);
                        listFiltersDest.SetSelected(j, true);
                    }
                }
            }
            listFiltersDest.EndUpdate();   
        }

        void listFiltersDest_DragDrop(object sender, DragEventArgs e)
        {
            b_DragAndDrop = true;
            if (e.Data.GetDataPresent(typeof(Collection<IPixIpFilterConfigInfo>)))
            {
                UpdateListDestination((Collection<IPixIpFilterConfigInfo>)e.Data.GetData(typeof(Collection<IPixIpFilterConfigInfo>)), new Point(e.X, e.Y));
                UpdateControls();

                // ApplySettings runs only when the first selected item ended up at a new index, so
                // a drop back on the original position does not rerun the preview or notify
                // listeners.
                if (listFiltersDest.SelectedIndices.Count > 0 && m_FirstSelectedElement != listFiltersDest.SelectedIndices[0])
                {
                    ApplySettings();
                }
            }
        }

        void listFiltersDest_DragOver(object sender, DragEventArgs e)
        {
            b_DragAndDrop = true;
            if (e.Data.GetDataPresent(typeof(Collection<IPixIpFilterConfigInfo>)))
            {
                // DragOver already inserts and moves the dragged filters as the pointer moves, so
                // the list shows the result live; DragDrop then only confirms the final position.
                UpdateListDestination((Collection<IPixIpFilterConfigInfo>)e.Data.GetData(typeof(Collection<IPixIpFilterConfigInfo>)), new Point(e.X, e.Y));
                if (m_DestinationDrag)
                {
                    e.Effect = DragDropEffects.Move;
                }
                else
                {
                    e.Effect = DragDropEffects.Copy;
                }
            }
        }

        void listFiltersDest_DragLeave(object sender, EventArgs e)
        {
            // A copy drag from the source list that leaves the destination before dropping has
            // already inserted its filters during DragOver, so they are removed again here; a move
            // drag within the destination keeps its items.
            if (b_DragAndDrop && !m_DestinationDrag && listFiltersDest.SelectedIndices.Count > 0 && m_FirstSelectedElement != listFiltersDest.SelectedIndices[0])
            {
                Collection<IPixIpFilterConfigInfo> selectedFilters = new Collection<IPixIpFilterConfigInfo>();
                foreach (IPixIpFilterConfigInfo destFilter in listFiltersDest.SelectedItems)
                {
                    selectedFilters.Add(destFilter);
                }
                foreach (IPixIpFilterConfigInfo removeFilter in selectedFilters)
                {
                    listFiltersDest.Items.Remove(removeFilter);
                }
                m_FirstSelectedElement = -1;
            }
            b_DragAndDrop = false;
            UpdateControls();   
        }
        #endregion

        #region Preview state

        /// <summary>
        /// Expand/collapse the window size on each press.
        /// </summary>
        void buttonPreview_Click(object sender, EventArgs e)
        {
            Expanded = !m_Expanded;
        }

        /// <summary>
        /// An EventHandler delegate that is called  when the filter has been changed. 
        /// Use it to set and run the filter and to update control buttons.
        /// </summary>        
        void FilterStateChanged(object sender, FilterChangedEventArgs e)
        {
            FilterProcessor = (PixIpFilterProcessor) e.Filter;
            FilterListChanged();
        }

        void UpdateControls()
        {
            bool isSelected = listFiltersSrc.Items.Count > 0;
            listFiltersSrc.Enabled = isSelected;

            // Add stays disabled once the destination holds m_MaxFilterCount filters, unless the
            // limit is 0.
            isSelected = listFiltersSrc.Items.Count > 0 && listFiltersSrc.SelectedItems.Count != 0 && (m_MaxFilterCount == 0 || listFiltersDest.Items.Count < m_MaxFilterCount);
            buttonAdd.Enabled = isSelected;

            isSelected = listFiltersDest.Items.Count > 0 && listFiltersDest.SelectedItems.Count != 0;
            buttonRemove.Enabled = isSelected;

            isSelected = listFiltersDest.Items.Count > 0;
            buttonRemoveAll.Enabled = isSelected;

            // Configure needs exactly one selected item that reports itself as configurable.
            isSelected = listFiltersDest.SelectedItems.Count == 1 && ((IPixIpFilterConfigInfo)listFiltersDest.SelectedItems[0]).Configurable;
            buttonConfigure.Enabled = isSelected;

            // SelectedIndex is the first selected index, so Move up is disabled once any selection
            // starts at the top.
            isSelected = listFiltersDest.Items.Count > 1 && listFiltersDest.SelectedIndex > 0;
            moveUpButton.Enabled = isSelected;

            // Move down is disabled when the last item is among those selected.
            isSelected = listFiltersDest.Items.Count > 1 && !listFiltersDest.SelectedIndices.Contains(listFiltersDest.Items.Count - 1);
            moveDownButton.Enabled = isSelected;
        }

        /// <summary>
        /// A FilterListApplied event is triggered with a parameter of each newly added/removed/edited filter.
        /// </summary>
        private void FilterListChanged()
        {
            EventHandler<FilterListAppliedEventArgs> handler = FilterListApplied;
            if (handler != null)
            {
                FilterListAppliedEventArgs eventArgs = new FilterListAppliedEventArgs(FilterProcessor);
                FilterListApplied(this, eventArgs);
            }
        }

        private void ApplySettings()
        {
            // The preview is fed the chain only when the preview button is shown; listeners are
            // notified in every case.
            if (buttonPreview.Visible)
            {
                m_PreviewAllFilters.SetFilter(FilterProcessor);
            }
            FilterListChanged();
        }

        #endregion
    }
}
