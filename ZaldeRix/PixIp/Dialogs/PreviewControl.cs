using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Text;
using System.Windows.Forms;

using ZaldeRix.PixCore;
using ZaldeRix.PixImaging;
using ZaldeRix.PixScan;
using ZaldeRix.WinControls;


namespace ZaldeRix.PixIp.Dialogs
{
    /// <summary>
    /// This is the user control for preview image and apply filter.
    /// </summary>
    public partial class PreviewControl : UserControl
    {
        #region Member Variables and Propertios
        public event EventHandler<ImageChangedEventArgs> ImageResolutionChanged;
        public event EventHandler<FilterChangedEventArgs> FilterChanged;
        public event EventHandler ImageChanged;
        private readonly System.Collections.Generic.Stack<PixIpFilter> m_UndoFiltersStack = new System.Collections.Generic.Stack<PixIpFilter>();
        private readonly System.Collections.Generic.Stack<PixIpFilter> m_RedoFiltersStack = new System.Collections.Generic.Stack<PixIpFilter>();
        private PixImage m_Image;
        private Rational m_CurrentXResolution = Rational.Zero;
        private Rational m_CurrentYResolution = Rational.Zero;
        /// <summary>
        /// When false, SetFilter and undo/redo still record history, but the view image is not
        /// reprocessed.
        /// </summary>
        private bool m_ApplyFilterChanging = true;
        private readonly RegionsInputHandler m_RegionHandler = new RegionsInputHandler();

        private const double MaxZoom = 4;//  The maxmum zoom.
        private const double MinZoom = 0.001;// The minmum zoom.
        private const int CornerRectangleSize = 5;

        /// <summary>
        /// Used for a new region when the current filter carries none.
        /// </summary>
        private static readonly Rectangle DefaultRectangel = new Rectangle(0, 0, 300, 300);

        /// <summary>
        /// Renders a byte array as space-separated two-digit uppercase hex, for example {0x0A,
        /// 0xFF} becomes "0A FF". The format string is ignored, and any argument other than byte[]
        /// (including null) gives an empty string.
        /// </summary>
        private class ByteArrayToHexStringFormat : IFormatProvider, ICustomFormatter
        {
            public object GetFormat(Type formatType)
            {
                // Returning itself for ICustomFormatter makes AppendFormat route every argument
                // through Format below.
                if (formatType == typeof(ICustomFormatter))
                    return this;

                return null;
            }

            public string Format(string fmt, object arg, IFormatProvider formatProvider)
            {
                string result = string.Empty;
                StringBuilder builder = new StringBuilder();

                byte[] byteArray = arg as byte[];
                if (null != byteArray)
                {
                    Array.ForEach(byteArray, delegate(byte b)
                                                 {
                                                     builder.AppendFormat(" {0:X2}", b);
                                                 });
                    
                    result = builder.ToString().Trim();
                }

                return result;
            }
        }

        /// <summary>
        /// Gets or sets CurrentRegion. Setting replaces the region shown in the view.
        /// </summary>
        private PixRegion CurrentRegion
        {
            get
            {
                return GetCurrentRegion() as PixRegion;
            }
            set
            {
                // RegionsInputHandler.Create does not add the region it makes, so the new region
                // is added here in place of the old one.
                PixRegion currentRegion = GetCurrentRegion();
                if (null != currentRegion)
                    m_RegionHandler.Remove(currentRegion);
                if (null != value)
                    m_RegionHandler.Add(value);
            }
        }

        /// <summary>
        /// Gets or Sets the visibility of the Region support.
        /// </summary>
        public bool RegionSupport
        {
            get { return this.setRegionToolStripMenuItem.Visible; }
            set { this.setRegionToolStripMenuItem.Visible = value; }
        }


        /// <summary>
        ///  Gets or Sets whether the View can change the ResultImage.
        /// </summary>
        public bool ApplyFilterChanging
        {
            get { return m_ApplyFilterChanging; }
            set { m_ApplyFilterChanging = value; }
        }

        private const int TransparentRectangleValue = 10;//  ( (255-200) / 255) * 50.

        /// <summary>
        /// Gets or Sets the PixImage.
        /// </summary>
        public PixImage Image
        {
            get
            {
                return m_Image;
            }

            set
            {
                // A null value keeps the current image and view but still clears and collapses the
                // results list.
                if (null != value)
                {
                    m_Image = value;
                    // The view gets a clone while m_Image keeps the instance. UpdateViewImage
                    // disposes the previous view image, so the two must never share an object.
                    UpdateViewImage(m_Image.Clone());

                }

                // Clears the result texts.
                this.listViewResults.Items.Clear();
                ShowFilterResults(false);
            }
        }

        /// <summary>
        /// Sets the path of the PixImage.
        /// </summary>
        public string ImagePath
        {
            set
            {
                if (!string.IsNullOrEmpty(value))
                    ChangeImageByPath(value);
            }
        }

        /// <summary>
        /// Gets the PixView.
        /// </summary>
        public PixView View
        {
            get { return this.pixView; }
        }

        /// <summary>
        /// Gets whether the filter state are changed or not
        /// True:  the state isn't change as first apply the filter, or the case isn't the designer mode.
        /// False: the states is chanaged if user does anything
        /// </summary>
        internal bool FilterStateChanged
        {
            get
            {
                // True only while the undo stack holds more than one entry, which UpdateControls
                // keeps in step.
                return this.undoToolStripMenuItem.Enabled;
            }
        }

        #endregion

        /// <summary>
        ///  Constructor.
        /// </summary>
        public PreviewControl()
        {
            InitializeComponent();
            // With AllowCreate off, the mouse can only move or resize an existing region. New
            // regions come from the menu through CreateRegion.
            m_RegionHandler.RequiredModifiers = Keys.LButton;
            m_RegionHandler.AllowCreate = false;
            m_RegionHandler.Subscribe(pixView);
        }

        /// <summary>
        /// Sets the filter and push this filter to undo stack.
        /// </summary>
        public void SetFilter(PixIpFilter newFilter)
        {
            // The undo stack's top is always the current filter and its bottom entry is the
            // starting state. Every call pushes a new entry, even if the filter is unchanged.
            m_UndoFiltersStack.Push(newFilter.Clone() as PixIpFilter);

            // ApplyFilter throws without a source image, so it is only called once an image
            // exists.
            if (null != m_Image && ApplyFilterChanging)
                ApplyFilter(newFilter);

            PixIpFilterManager.FilterChanged(newFilter, FilterState.PreviewChange);

            // Any new setting discards redo history, so redo only replays filters undone since the
            // last SetFilter.
            m_RedoFiltersStack.Clear();

            UpdateControls();
        }

        /// <summary>
        /// Gets new image for processing 
        /// </summary>
        /// <returns></returns>
        public PixImage GetResultImage()
        {
            // Returns a clone because the view's own image is disposed the next time the view
            // image is replaced.
            if (null != pixView.Image)
                return pixView.Image.Clone() as PixImage;
            else
                return null;

        }
        /// <summary>
        /// Apply the new filter and show the result image in PixView.
        /// </summary>
        public void ApplyFilter(PixIpFilter newFilter)
        {
            if (ApplyFilterChanging == false)
                return;

            if (null == m_Image)
                throw new ArgumentNullException(Properties.Resources.NullImageException);

            if (null == newFilter)
                throw new ArgumentNullException(Properties.Resources.NullFilterException);
            
            // Check whether the new filter has region
            if (null != newFilter.Region)
            {
                if (null != pixView.Image)
                {
                    // The filter's region is turned into a view rectangle using the view image's
                    // resolution. It is skipped while the view has no image.
                    CurrentRegion = new PixRegion(newFilter.Region.GetRectangle(pixView.Image.XResolution, pixView.Image.YResolution));    
                }


            }
            else if(null != CurrentRegion)
            {
                RemoveRegion();
            }


            PixIpFilterProcessor processor = new PixIpFilterProcessor();
            // Only an exact PixIpFilterProcessor is run as given. Any other filter, including a
            // subclass of the processor, is wrapped as the single entry of a new processor.
            if(newFilter.GetType() == processor.GetType())
            { 
                processor = newFilter.Clone() as PixIpFilterProcessor;    
            }
            else
            {
                processor.FilterList.Add(newFilter.Clone() as PixIpFilter);
            }

            // With nothing to run, the view falls back to a clone of the source image and the
            // results list is collapsed.
            if (processor.FilterList.Count > 0)
            {
                RunImageProcessor(processor);
            }
            else
            {
                if (null != this.m_Image)
                {
                    UpdateViewImage(m_Image.Clone());
                    ShowFilterResults(false);
                }
            }
        }

        /// <summary>
        /// removes the Region.
        /// </summary>
        public void RemoveRegion()
        {
            PixRegion currentRegion = CurrentRegion;
            if(null != currentRegion)
            {
                this.m_RegionHandler.Remove(currentRegion);
                // Pushes a filter without a region, so removing the region can be undone.
                this.FilterRegionChanged(null);
            }
            
            // Runs even when there was no region, so the icon always ends in the unselected state.
            this.setRegionToolStripMenuItem.Image = ZaldeRix.PixIp.Dialogs.Properties.Resources.SelectRegion;
        }

        /// <summary>
        /// Run Image Processor.
        /// </summary>
        /// <param name="processor"> 
        ///     The Image Processor.
        ///     It maybe a single filter,such as "PixIpDustRemoval", or it maybe a processor that composed of several filters.
        /// </param>
        private void RunImageProcessor(PixIpFilterProcessor processor)
        {
            if (null == processor)
                return;

            if (null == m_Image)
                return;

            PixIpImageResult result = null;

            try
            {
                Cursor.Current = Cursors.WaitCursor;
                result = processor.Run(m_Image);
            }
            catch (PixException exception)
            {
                string message = string.Empty;
                PixFilterException filterException = exception as PixFilterException;
                if (null != filterException)
                {
                    message += filterException.FilterName + ":\n\r"; 
                }

                MessageBox.Show(message + exception.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, 0);
            }
            finally
            {
                // This also runs when Run threw. Then result is still null and the view keeps its
                // previous image. Exceptions other than PixException still reset the cursor here
                // and then propagate.
                Cursor.Current = Cursors.Default;

                // Check if the image processor has been run sucessfully. 
                // No matter true or false has returned, as long as there are results, we still show the result.
                if (null != result)
                {
                    // Updates results string.
                    if (null != result.Results)
                        UpdateImageProcessingResults(result);

                    // Updates processed image.
                    if (null != result.Image)
                        UpdateViewImage(result.Image);
                    else if (null != this.m_Image)
                        UpdateViewImage(this.m_Image.Clone() as PixImage);
                }
            }
        }
   
        /// <summary>
        /// Sets filter's Region.
        /// </summary>
        /// <param name="region">
        ///             The filter region
        /// </param>
        private void FilterRegionChanged(PixIpRegion region)
        {
            // Region edits need a current filter to attach to. With an empty undo stack they are
            // ignored.
            if (this.m_UndoFiltersStack.Count < 1)
                return;
            
            // Works on a clone, so the current undo entry is unchanged unless SetFilter pushes the
            // edited one.
            PixIpFilter newFilter = this.m_UndoFiltersStack.Peek().Clone() as PixIpFilter;
            
            try
            {
                // Only a real change pushes an undo entry. Repeated mouse-ups over an unmoved
                // region add nothing.
                if (!RegionsEqual(region, newFilter.Region))
                {
                    newFilter.Region = region;
                    SetFilter(newFilter);

                    // SetFilter has already notified the filter manager. This additionally raises
                    // FilterChanged for listeners of this control.
                    FilterStateChanges(newFilter);
                }
            }
            catch (NotSupportedException)
            {
                // Not all filters support region, so one got exception is not a big thing.
            }
        }

        /// <summary>
        /// Checks if to regions are same
        /// </summary>
        /// <param name="region1"></param>
        /// <param name="region2"></param>
        /// <returns></returns>
        static private bool RegionsEqual( PixIpRegion region1, PixIpRegion region2)
        {
            // Same reference or both null counts as equal, and exactly one null counts as
            // different. Otherwise Height, Width, X and Y must all match by GetValue.
            if (region1 != region2)
            {
                if (null != region1 && null != region2)
                {
                    if (region1.Height.GetValue() == region2.Height.GetValue())
                    {
                        if (region1.Width.GetValue() == region2.Width.GetValue())
                        {
                            if (region1.X.GetValue() == region2.X.GetValue())
                            {
                                if (region1.Y.GetValue() == region2.Y.GetValue())
                                    return true;
                            }
                        }
                    }
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Notices that the filter's state have been changed by preview filter.
        /// </summary>
        private void FilterStateChanges(PixIpFilter filter)
        {
            EventHandler<FilterChangedEventArgs> FilterChangedEvent = FilterChanged;
            if (null != FilterChangedEvent)
            {
                FilterChangedEventArgs e = new FilterChangedEventArgs(filter);
                FilterChanged(this, e);
            }
        }
        
        #region  Private methods

        /// <summary>
        /// Occurs when the Image.XResolution or Image.YResolution did not match to the PixView.
        /// </summary>
        /// <param name="XResolution"></param>
        /// <param name="YResolution"></param>
        private void OnImageResolutionChanged(Rational XResolution, Rational YResolution)
        {
            EventHandler<ImageChangedEventArgs> Handler = ImageResolutionChanged;
            if (null != Handler)
            {
                ImageChangedEventArgs e = new ImageChangedEventArgs(XResolution, YResolution);
                Handler(this, e);
            }
        }

        private void OnImageChanged()
        {
            if(null != ImageChanged)
                ImageChanged(this, new EventArgs());
        }

        /// <summary>
        /// Determine whether the Filter Results are shown in ListView or not.
        /// </summary>
        private void ShowFilterResults(bool isShown)
        {
            // While the results list is shown, the view is taken out of the tab order.
            this.pixView.TabStop = !isShown;
            this.PreviewSplitContainer.Panel2Collapsed = !isShown;
        }

        /// <summary>
        ///Updates Result ListView.
        /// </summary>
        private void UpdateImageProcessingResults(PixIpImageResult imageResult)
        {
            // Clears the prior result texts.
            this.listViewResults.Items.Clear();
            bool isFilterResultShown = false;

            // For each Results
            foreach (KeyValuePair<PixIpFilter, PixIpResult> pair in imageResult.Results)
            {
                PixIpFilter filter = pair.Key;
                PixIpResult result = pair.Value;

                // No result is generated.
                if (pair.Value.Count == 0)
                    continue;

                // DigitalStamp results are never listed and never make the results list visible.
                if (string.Compare(filter.Name, "DigitalStamp", StringComparison.OrdinalIgnoreCase) == 0)
                    continue;

                // Set only when a filter actually adds lines. If none does, the list is collapsed
                // below.
                isFilterResultShown = true;

                // Shows filter name.
                this.listViewResults.Items.Add(String.Format(CultureInfo.CurrentCulture, "{0} filter results:", filter.Name));

                // For each Filter's Result
                foreach (KeyValuePair<string, object> pair2 in result)
                {
                    this.listViewResults.Items.Add(String.Format(CultureInfo.CurrentCulture, "- {0}:", pair2.Key));

                    //**************************************************************************************//
                    //** Hard code something here, cos there is no powerfull method for show our results **//
                    //** in list box. Terrible!!                                                           **//
                    //**************************************************************************************//

                    // Show barcode list
                    if ("BarcodeList" == pair2.Key)
                    {
                        
                        BarcodeList bcList = pair2.Value as BarcodeList;
                        // A value of another type under this key adds no item lines, only the "-
                        // key:" header.
                        if (bcList == null)
                            continue;

                        foreach (Barcode bc in bcList)
                        {
                            StringBuilder bcBuilder = new StringBuilder();

                            bcBuilder.Append("[");
                            bcBuilder.AppendFormat("Type = {0};", bc.Type);
                            bcBuilder.AppendFormat(" PosX = {0};", bc.PosX);
                            bcBuilder.AppendFormat(" PosY = {0};", bc.PosY);
                            bcBuilder.AppendFormat(" Width = {0};", bc.Width);
                            // Height is listed under the label Length.
                            bcBuilder.AppendFormat(" Length = {0};", bc.Height);
                            bcBuilder.AppendFormat(" Confidence = {0}", bc.Confidence);
                            bcBuilder.AppendFormat(" Text = \"{0}\";", bc.Text);
                            // Data is formatted through the hex formatter above, not through
                            // ToString.
                            bcBuilder.AppendFormat(new ByteArrayToHexStringFormat(), " Data = \"{0}\"", bc.Data);
                            bcBuilder.Append("]");

                            this.listViewResults.Items.Add(bcBuilder.ToString());
                        }


                        if (bcList.Count == 0)
                        {
                            this.listViewResults.Items.Add("No barcodes found");
                        }
                    }
                    else if ("ColorMarks" == pair2.Key)
                    {

                        List<ColorMark> markList = pair2.Value as List<ColorMark>;
                        if (markList == null)
                            continue;

                        foreach (ColorMark mark in markList)
                        {
                            StringBuilder markBuilder = new StringBuilder();

                            markBuilder.Append("[");
                            markBuilder.AppendFormat("Left = {0};", mark.Left);
                            markBuilder.AppendFormat(" Right = {0};", mark.Right);
                            markBuilder.AppendFormat(" Top = {0};", mark.Top);
                            markBuilder.AppendFormat(" Bottom = {0};", mark.Bottom);
                            markBuilder.AppendFormat(" Color = {0};", mark.Color);
                            markBuilder.Append("]");

                            this.listViewResults.Items.Add(markBuilder.ToString());
                        }

                        if (markList.Count == 0)
                        {
                            this.listViewResults.Items.Add("No marks found");
                        }

                    }
                    //** End of hard code. Terrible!!  **//


                    // Shows result data.
                    else
                    {
                        // Any other key is shown through its value's string form in the current
                        // culture.
                        this.listViewResults.Items.Add(String.Format(CultureInfo.CurrentCulture, " {0}", pair2.Value));
                    }

                }

                // A blank line separates the groups of different filters.
                this.listViewResults.Items.Add(String.Empty);
            }

            // Determine if Results ListView will show or not.
            ShowFilterResults(isFilterResultShown);
        }

        /// <summary>
        /// Gets the PixRegion
        /// </summary>
        /// <returns>
        ///     if there is no PixRegion return null
        /// </returns>
        private PixRegion GetCurrentRegion()
        {
            // Only the first region from the handler is used. The control works with one region at
            // a time.
            IEnumerator<PixRegion> it = m_RegionHandler.GetEnumerator();

            it.Reset();

            // Get first one
            it.MoveNext();

            return it.Current;
        }

        /// <summary>
        /// Creates the region if there is no one.
        /// </summary>
        private void CreateRegion()
        {
            if (null == CurrentRegion)
            {
                // Prefers the current filter's own region. Only when it has none is a default-size
                // region created and recorded as a new filter setting.
                if (m_UndoFiltersStack.Count > 0 && null != m_UndoFiltersStack.Peek().Region)
                {
                    //-- show the preview rectangle on the image
                    PixIpFilter filter = m_UndoFiltersStack.Peek();
                    CurrentRegion = new PixRegion(filter.Region.GetRectangle(pixView.Image.XResolution, pixView.Image.YResolution));
                    

                }
                else
                {
                    CurrentRegion = m_RegionHandler.Create(DefaultRectangel) as PixRegion;

                    FilterRegionChanged(new PixIpRegion(CurrentRegion.PageRectangle));
                }
            }
            
            // RemoveRegion switches this icon back to SelectRegion.
            this.setRegionToolStripMenuItem.Image = ZaldeRix.PixIp.Dialogs.Properties.Resources.RegionSelected;
            
        }

        /// <summary>
        /// Show OpenFileDialog.
        /// </summary>
        /// <returns> The path of the choiced file.If user press "Cancel", return string.Empty. </returns>
        private static string ShowOpenFileDialog()
        {
            string returnPath = string.Empty;

            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Multiselect = false;

            StringBuilder temp1 = new StringBuilder();
            StringBuilder temp2 = new StringBuilder();
            // For extensions tif and png the result is
            // "<AllImageFiles>|*.tif;*.png;|<name>|*.tif|<name>|*.png|<AllFiles>|*.*". Each temp2
            // entry starts with "|", so it joins directly after temp1.
            foreach (KeyValuePair<PixFileType, Packaging> info in PixImageStorage.SupportedReadFormats.FileTypes)
            {
                temp2.AppendFormat("|{0}|*.{1}", info.Value.Name, info.Value.FileExtension);
                temp1.AppendFormat("*.{0};", info.Value.FileExtension);
            }

            if (!string.IsNullOrEmpty(temp2.ToString()))
            {
                openFileDialog.Filter = ZaldeRix.PixIp.Dialogs.Properties.Resources.AllImageFiles + "|" + temp1.ToString();
            }

            if (!string.IsNullOrEmpty(temp2.ToString()))
            {
                openFileDialog.Filter += temp2.ToString();
            }

            string str = string.Empty;
            // Adds the separator only when image formats were listed. Otherwise All Files is the
            // only entry.
            if (!string.IsNullOrEmpty(openFileDialog.Filter))
            { str += "|"; }

            str += ZaldeRix.PixIp.Dialogs.Properties.Resources.AllFiles + "|*.*";

            openFileDialog.Filter += str;
           

            if (openFileDialog.ShowDialog() == DialogResult.OK)
                returnPath = openFileDialog.FileName;

            // Empty on Cancel, which ChangeImageByPath treats as nothing to do.
            return returnPath;
        }

        /// <summary>
        /// Change PixImage by new path.
        /// </summary>
        private bool ChangeImageByPath(string path)
        {
            bool result = false;

            if (!string.IsNullOrEmpty(path))
            {
                try
                {
                    // The old image is captured first and disposed only after the view holds the
                    // new one. If loading throws, m_Image is untouched and false is returned.
                    PixImage tempImage = m_Image;
                    PixImage newImage = new PixImage(path);

                    // Only updates view image. 
                    UpdateViewImage(newImage.Clone());

                    // Replace the image and dispose.
                    m_Image = newImage;

                    // Guards against disposing the image that was just loaded.
                    if (null != tempImage && tempImage != newImage)
                        tempImage.Dispose();

                    result = true;
                }
                catch (PixException exception)
                {
                    UpdateControls();
                    MessageBox.Show(exception.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, 0);
                    result = false;
                }
            }

            return result;
        }

        /// <summary>
        /// Updates PixView with given PixImage.
        /// </summary>
        /// <param name="image"> The image should be shown in PixView.</param>
        private void UpdateViewImage(PixImage image)
        {
            if (image != null)
            {
                try
                {
                    // The view takes ownership of the given image. The one it replaces is disposed
                    // after the swap, unless it is the same object.
                    PixImage orignalImage = pixView.Image;
                    pixView.Image = image;
                    pixView.Smoothing = true;

                    // Updates CurrentRegion.
                    if (this.CurrentRegion == null)
                    {
                        if (m_UndoFiltersStack.Count > 0)
                        {
                            PixIpFilter filter = m_UndoFiltersStack.Peek();
                            if (null != filter.Region)
                            {
                                CurrentRegion = new PixRegion(filter.Region.GetRectangle(pixView.Image.XResolution, pixView.Image.YResolution));
                            }
                        }
                    }                  

                    // Dispose orignalImage if it's not used by pixView.
                    if (null != orignalImage && orignalImage != image)
                        orignalImage.Dispose();

                    // Updates the current XResolution and YResolution.
                    if ((double)m_CurrentXResolution != (double)image.XResolution || (double)m_CurrentYResolution != (double)image.YResolution)
                    {
                        m_CurrentXResolution = image.XResolution;
                        m_CurrentYResolution = image.YResolution;
                        OnImageResolutionChanged(m_CurrentXResolution, m_CurrentYResolution);
                    }

                    OnImageChanged();
                    this.pixView.UpdateView();
                }
                catch (PixException exception)
                {
                    MessageBox.Show(exception.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, 0);
                }

                // Runs even after a PixException, so the menu state matches whatever the view
                // ended up showing.
                UpdateControls();
            }
        }

        /// <summary>
        /// Updates control state.
        /// </summary>
        private void UpdateControls()
        {
            if (this.pixView.Image == null)
            {
                this.zoomInToolStripMenuItem.Enabled = this.zoomOutToolStripMenuItem.Enabled =
                    this.zoomInToolStripMenuItem.Enabled = this.actualSizeToolStripMenuItem.Enabled =
                    this.fitToPageToolStripMenuItem.Enabled = this.setRegionToolStripMenuItem.Enabled = false;
            }
            else
            {
                this.zoomInToolStripMenuItem.Enabled = this.actualSizeToolStripMenuItem.Enabled
                                                        = this.fitToPageToolStripMenuItem.Enabled
                                                        = this.setRegionToolStripMenuItem.Enabled = true;
                // Only XScale is checked; the zoom handlers always set X and Y to the same value.
                // Zooming doubles from 1 to 2 to 4, and at 4 zoom in is disabled.
                this.zoomInToolStripMenuItem.Enabled = (double)this.pixView.Scale.XScale.Numerator / (double)this.pixView.Scale.XScale.Denominator < MaxZoom;
                // Halving from 1, the tenth step gives about 0.00098. That is not above 0.001, so
                // zoom out is disabled there.
                this.zoomOutToolStripMenuItem.Enabled = ((double)this.pixView.Scale.XScale.Numerator) / ((double)this.pixView.Scale.XScale.Denominator) > MinZoom;

            }

            // Undo needs at least two entries: the top is the current filter and the one beneath
            // it is what undo returns to. The bottom entry is never popped.
            this.undoToolStripMenuItem.Enabled = m_UndoFiltersStack.Count > 1;
            this.redoToolStripMenuItem.Enabled = m_RedoFiltersStack.Count > 0;
        }

        #endregion

        #region Event handlers

        void previewControl_RegionChanged(System.Drawing.Rectangle filterRectangle, bool useRegion)
        {
            CurrentRegion = new PixRegion(new System.Drawing.Rectangle(filterRectangle.Location, filterRectangle.Size));

            // Clearing useRegion drops the region from both the view and the current filter.
            if (useRegion)
                FilterRegionChanged(new PixIpRegion(filterRectangle));
            else
               RemoveRegion();
        }

        /// <summary>
        /// Event handler. Called by FileOpenToolStripMenuItem for open image.
        /// </summary>
        private void fileOpenToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            string path = ShowOpenFileDialog();
            // Reapplies the current filter, if SetFilter has given one, to the new image.
            if (ChangeImageByPath(path))
                if (ApplyFilterChanging && m_UndoFiltersStack.Count > 0)
                    ApplyFilter(m_UndoFiltersStack.Peek());
        }

        /// <summary>
        /// Event handler. Called by ZoomInToolStripMenuItem for zooming in PixView's rate.
        /// </summary>
        private void zoomInToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            double newScale = (double)pixView.Scale.XScale.Numerator / (double)pixView.Scale.XScale.Denominator * 2.0;
            pixView.Scale = new Scaling((Rational)newScale, (Rational)newScale);
            pixView.Smoothing = true;

            UpdateControls();
        }

        /// <summary>
        /// Event handler. Called by ZoomOutToolStripMenuItem for zooming out PixView's rate.
        /// </summary>
        private void zoomOutToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            double newScale = ((double)pixView.Scale.XScale.Numerator) / ((double)pixView.Scale.XScale.Denominator) / 2.0;
            pixView.Scale = new Scaling((Rational)newScale, (Rational)newScale);
            pixView.Smoothing = true;

            UpdateControls();
        }

        /// <summary>
        /// Event handler. Called by ActualSizeToolStripMenuItem for showing image with Actual Size.
        /// </summary>
        private void actualSizeToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            pixView.ScaleMode = PixScaleMode.ActualSize;
            pixView.Smoothing = true;
            UpdateControls();
        }

        /// <summary>
        /// Event handler. Called by FitToPageToolStripMenuItem for Autofit of PixImage.
        /// </summary>
        private void fitToPageToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            pixView.ScaleMode = PixScaleMode.FitToView;
            pixView.Smoothing = true;
            UpdateControls();
        }

        /// <summary>
        /// Event handler. Called by SetRegionToolStripMenuItem for setting filter's region.
        /// </summary>
        private void setRegionToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            bool regionIsCreatedInThisMethod = false;
            // Remembers whether the region is new, so Cancel removes only a region this click
            // created. An existing region survives a cancelled dialog.
            if (null == CurrentRegion)
            {
                //-- create with the default size
                CreateRegion();
                regionIsCreatedInThisMethod = true;
            }

            if (null != CurrentRegion && null != pixView.Image)
            {
                // The dialog calls previewControl_RegionChanged for live changes while it is open.
                RegionSettingForm dialog = new RegionSettingForm(CurrentRegion.PageRectangle, (double)pixView.Image.XResolution,
                    pixView.Image.Width, pixView.Image.Height, previewControl_RegionChanged);
                //-- wait until dialog is closed
                DialogResult diaResult = dialog.ShowDialog();

                //-- drop the region again if the dialog was cancelled
                if(DialogResult.Cancel == diaResult && regionIsCreatedInThisMethod)
                {
                    RemoveRegion();
                }
            }

        }

        /// <summary>
        /// Event handler. Called by UndoToolStripMenuItem for undoing latest filter to previous filter.
        /// </summary>
        private void undoToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            // Keeps the bottom entry, so undo never empties the stack.
            if (m_UndoFiltersStack.Count < 2)
                return;

            m_RedoFiltersStack.Push(m_UndoFiltersStack.Pop());

            PixIpFilter filter = m_UndoFiltersStack.Peek();
            
            FilterStateChanges(filter);
            
            if (m_Image != null && ApplyFilterChanging)
                ApplyFilter(filter);

            // Once only the bottom entry remains, the manager is told UndoChanges, meaning the
            // starting state is back. Any deeper state is reported as PreviewChange.
            if (this.m_UndoFiltersStack.Count > 1)
            {
                PixIpFilterManager.FilterChanged(filter, FilterState.PreviewChange);
            }
            else
            {
                PixIpFilterManager.FilterChanged(filter, FilterState.UndoChanges);
            }


            UpdateControls();
        }

        /// <summary>
        /// Event handler. Called by RedoToolStripMenuItem for redoing the filter's operation that undid lastest.
        /// </summary>
        private void redoToolStripMenuItem_Click(object sender, System.EventArgs e)
        {
            if (m_RedoFiltersStack.Count < 1)
                return;

            // Unlike SetFilter, redo leaves the rest of the redo stack in place, so several undone
            // steps can be replayed in order.
            PixIpFilter filter = m_RedoFiltersStack.Pop();
            m_UndoFiltersStack.Push(filter);

            FilterStateChanges(filter);

            if (m_Image != null && ApplyFilterChanging)
                ApplyFilter(filter);

            PixIpFilterManager.FilterChanged(filter, FilterState.PreviewChange);             

            UpdateControls();
        }

        /// <summary>
        /// Mouse up event.
        /// <para> Sets the filter region. </para>
        /// </summary>
        private void pixView_MouseUp(object sender, MouseEventArgs e)
        {
            // After a drag, the region rectangle becomes the current filter's region. With no
            // region, this clears the filter's region, which only pushes an entry if the filter
            // had one.
            FilterRegionChanged(null == CurrentRegion ? null : new PixIpRegion(CurrentRegion.PageRectangle));
        }

        /// <summary>
        /// Event handler.
        /// </summary>
        private void PreviewControl_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Delete)
            {
                RemoveRegion();
            }
        }

        #endregion

  
    }
}
