/*
 * Shows a modal dialog that lists scanners under ISIS and TWAIN category nodes, lets the user pick
 * one, and turns the pick into a ScanDriver. Construction builds the controls, then fills the
 * tree: UpdateScannerList runs a ProgressForm to collect either connected or installed scanners,
 * drops prohibited drivers, marks unlicensed models as demo, and adds each through AddScannerNode.
 * While "only connected" is checked, the form listens to the static
 * ScanDriversManager.ConnectedScannerChanged event, and plug or unplug events edit the tree on the
 * UI thread through ChangeScannerList. OK or a double-click calls SelectCurrentScanner, which
 * stores the driver that the ScanDriver property returns.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.Globalization;
using ZaldeRix.PixCore;
using ZaldeRix.PixScan;


namespace ZaldeRix.Dialogs
{
    class PixSelectScanner : Form
    {
        /// <summary>
        /// Holds the most recent progress form; its ScannerInfos are read after its modal
        /// ShowDialog returns.
        /// </summary>
        ProgressForm m_progressForm;
        /// <summary>
        /// Set only by a successful SelectCurrentScanner; stays null until then, and a failed
        /// attempt leaves the earlier value.
        /// </summary>
        ScanDriver m_ScanDriver;
        bool m_ShowOnlyConnected;
        /// <summary>
        /// One-shot rebuild flag: OnInitDialog and the checkbox handler set it, and
        /// UpdateScannerList clears it before rebuilding, so a second call without a new toggle
        /// does nothing.
        /// </summary>
        bool m_UpdateIfNeeded;
        /// <summary>
        /// Index at which a new ISIS category is inserted, so it goes in front of any TWAIN
        /// category that already exists.
        /// </summary>
        const int defaultIsisDriversIndex = 0;
        const int defaultTwainDriversIndex = 1;
        /// <summary>
        /// Driver name of the TWAIN item that created the TWAIN category; later TWAIN items from
        /// any other driver are not added.
        /// </summary>
        private string twainDriverName = "";
        /// <summary>
        /// When null, every model counts as licensed; otherwise the model name must match an entry,
        /// ignoring case under the current culture.
        /// </summary>
        private string[] m_LicensedScanners;
        /// <summary>
        /// When null, nothing is filtered out; otherwise a driver whose name matches an entry,
        /// ignoring case, is skipped.
        /// </summary>
        private string[] m_ProhibitedScanners;
        /// <summary>
        /// The scanner named to the constructor, selected when the checkbox handler builds the
        /// list before any node is selected.
        /// </summary>
        private string m_ScannerName = "";

        private IContainer components;
        private Button btnOK;
        private Button btnCancel;
        private CheckBox checkBoxOnlyConnected;
        /// <summary>
        /// Root nodes are categories without a Tag; each child is a scanner node whose Tag is a
        /// ScannerInfoItem and whose Name and Text are its DisplayName.
        /// </summary>
        private TreeView m_ScannerTreeView;

        /// <summary>
        /// Immutable value kept in each scanner node's Tag, carrying the driver name, model and
        /// platform that ScanDriversManager.GetDriver needs.
        /// </summary>
        private struct ScannerInfoItem
        {
            private readonly string m_ScannerModelName;
            private readonly string m_DriverName;
            private readonly bool m_LicensedForCCT;
            private readonly DriverPlatform m_DriverPlatform;


            public ScannerInfoItem(string driverName, string scannerModelName, bool licensedForCCT, DriverPlatform driverPlatform)
            {
                m_LicensedForCCT = licensedForCCT;
                m_DriverName = driverName;
                m_ScannerModelName = scannerModelName;
                m_DriverPlatform = driverPlatform;
            }

            /// <summary>
            /// Returns only the model name, while the tree shows DisplayName.
            /// </summary>
            public override string ToString()
            {
                return m_ScannerModelName;
            }

            public string DriverName
            {
                get
                {
                    return m_DriverName;
                }
            }

            /// <summary>
            /// Node text and key: model "M" on NativeX86 gives "M (32 bit)", and an unlicensed item
            /// gives "M (32 bit) (&lt;demo caption&gt;)". Every platform other than NativeX86 reads
            /// "64 bit".
            /// </summary>
            public string DisplayName
            {
                get
                {
                    string tempString = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", m_ScannerModelName, m_DriverPlatform == DriverPlatform.NativeX86 ? "32 bit" : "64 bit");
                    if (!m_LicensedForCCT)
                    {
                        tempString = string.Format(CultureInfo.InvariantCulture, "{0} ({1})", tempString, PixLocalizer.Loc(Resources.DemoCaption));
                    }
                    return tempString;
                }
            }

            public string ScannerModelName
            {
                get
                {
                    return m_ScannerModelName;
                }
            }

            public DriverPlatform DriverPlatform
            {
                get
                {
                    return m_DriverPlatform;
                }
            }

        }

        /// <summary>
        /// Orders categories and scanner nodes alike by text using ordinal comparison that ignores
        /// case, so category order follows the localized captions, not the insertion index.
        /// </summary>
        private class NodeSorter : IComparer
        {
            public int Compare(object x, object y)
            {
                TreeNode tx = (TreeNode)x;
                TreeNode ty = (TreeNode)y;

                // Compare the node texts, ignoring case.
                return string.Compare(tx.Text, ty.Text, StringComparison.OrdinalIgnoreCase);
            }
        }

        public PixSelectScanner()
        {
            OnInitDialog("", false);
        }

        public PixSelectScanner(string scannerName)
        {
            OnInitDialog(scannerName, false);
        }

        public PixSelectScanner(string scannerName, bool connectedStatus)
        {
            OnInitDialog(scannerName, connectedStatus);
        }

        /// <summary>
        /// The arrays are stored before OnInitDialog because building the list reads them; the
        /// other constructors leave both null.
        /// </summary>
        public PixSelectScanner(string scannerName, bool connectedStatus, string[] prohibitedScanners, string[] licensedScanners)
        {
            m_ProhibitedScanners = prohibitedScanners;
            m_LicensedScanners = licensedScanners;
            OnInitDialog(scannerName, connectedStatus);
        }


        /// <summary>
        /// When connectedStatus is true, the setter changes Checked, which raises CheckedChanged.
        /// That handler subscribes to plug events and builds the list itself, with scannerName
        /// selected.
        /// </summary>
        void OnInitDialog(string scannerName, bool connectedStatus)
        {
            InitializeComponent();
            m_UpdateIfNeeded = true;
            m_ScannerName = scannerName;
            ShowOnlyConnectedScanners = connectedStatus;
            UpdateScannerList(scannerName);
        }


        /// <summary>
        /// Case-insensitive substring test for "TWAIN"; AddScannerNode passes the model name, not
        /// the driver name, so a model such as "X TWAIN 2" counts as TWAIN.
        /// </summary>
        static bool IsTwainDriver(string scannerName)
        {
            return scannerName.ToUpperInvariant().Contains("twain".ToUpperInvariant());
        }
        /// <summary>
        /// Add a new scanner infomation item in the tree
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        TreeNode AddScannerNode(ScannerInfoItem item)
        {
            TreeNode newNode;

            // Scanner nodes get a regular font because UpdateScannerList makes the tree font bold,
            // so only the category nodes stay bold.
            newNode = new TreeNode(item.DisplayName)
            {
                Name = item.DisplayName,
                Tag = item,
                NodeFont = new System.Drawing.Font(m_ScannerTreeView.Font, FontStyle.Regular)
            };

            if (IsTwainDriver(item.ScannerModelName))
            {
                // Only Twain drivers get a Twain category node.
                string twainKey = PixLocalizer.Loc(Resources.TWAINCaption);
                TreeNode[] twainNodes = m_ScannerTreeView.Nodes.Find(twainKey, false);

                int twainIndex;
                if (twainNodes.Length == 0)
                {
                    // The TWAIN category is appended after existing roots, and the driver of the
                    // item that creates it becomes the only accepted TWAIN driver.
                    twainIndex = m_ScannerTreeView.Nodes.Add(new TreeNode(twainKey) { Name = twainKey });
                    twainDriverName = item.DriverName;
                }
                else
                {
                    twainIndex = twainNodes[0].Index;
                }

                // If the first TWAIN item came from driver "A", a later TWAIN item from driver "B"
                // takes the else branch and the method returns null; an empty recorded name
                // accepts any driver.
                if (String.IsNullOrEmpty(twainDriverName) || item.DriverName == twainDriverName)
                {
                    m_ScannerTreeView.Nodes[twainIndex].Nodes.Add(newNode);
                    m_ScannerTreeView.Nodes[twainIndex].Expand();
                }
                else
                {
                    // avoid twain driver landing in Isis category
                    newNode = null;
                }
            }
            else
            {
                string isisKey = PixLocalizer.Loc(Resources.ISISCaption);
                TreeNode[] isisNodes = m_ScannerTreeView.Nodes.Find(isisKey, false);

                int isisIndex = defaultIsisDriversIndex;
                // When no ISIS category exists, it is inserted at index 0 and isisIndex keeps that
                // value.
                if (m_ScannerTreeView.Nodes.Find(isisKey, false).Length == 0)
                {
                    m_ScannerTreeView.Nodes.Insert(isisIndex, new TreeNode(isisKey) { Name = isisKey });
                }
                else
                {
                    isisIndex = isisNodes[0].Index;
                }
                m_ScannerTreeView.Nodes[isisIndex].Nodes.Add(newNode);
                m_ScannerTreeView.Nodes[isisIndex].Expand();
            }

            return newNode;
        }

        /// <summary>
        /// Returns the first child of the first root, or null if the tree or that root is empty;
        /// after sorting, that root is whichever category text sorts first.
        /// </summary>
        TreeNode GetFirstScannerNode()
        {
            // Assume that one ISIS node  
            TreeNode result = null;
            if ((m_ScannerTreeView.Nodes.Count > 0) && (m_ScannerTreeView.Nodes[0].Nodes.Count > 0))
            {
                result = m_ScannerTreeView.Nodes[0].Nodes[0];
            }
            return result;
        }

        /// <summary>
        /// Remove empty categories in the tree
        /// </summary>
        void RemoveEmptyCategories()
        {
            for (int i = 0; i < m_ScannerTreeView.Nodes.Count; i++)
            {
                if (m_ScannerTreeView.Nodes[i].Nodes.Count == 0)
                {
                    m_ScannerTreeView.Nodes.Remove(m_ScannerTreeView.Nodes[i]);
                }
            }
        }

        /// <summary>
        /// IsLicensedForCCT
        /// </summary>
        /// <returns></returns>
        bool VerifyLicenseForCCT(string scannerName)
        {
            bool isLicensedForCCT = false;

            foreach (string t in m_LicensedScanners)
            {
                if (t.Equals(scannerName, StringComparison.CurrentCultureIgnoreCase))
                {
                    isLicensedForCCT = true;
                    break;
                }
            }

            return isLicensedForCCT;
        }

        /// <summary>
        /// IsProhibitedDriver
        /// </summary>
        /// <returns></returns>
        bool CheckIfDriverProhibited(string scannerName)
        {
            bool isProhibitedDriver = false;

            foreach (string scanner in m_ProhibitedScanners)
            {
                if (scanner.Equals(scannerName, StringComparison.CurrentCultureIgnoreCase))
                {
                    isProhibitedDriver = true;
                    break;
                }
            }

            return isProhibitedDriver;
        }

        /// <summary>
        /// Rebuilds the whole tree from a fresh scan. selectedScanner is compared, ignoring case,
        /// with each driver name and each model name; the last added node that matches becomes the
        /// selection, otherwise the first scanner node is selected.
        /// </summary>
        void UpdateScannerList(string selectedScanner)
        {
            if (m_UpdateIfNeeded)
            {
                m_UpdateIfNeeded = false; // Make sure we only update when user selects Only Connected/All

                // Bring up the Progress Form to gather ScannerInfo
                m_progressForm = new ProgressForm(ShowOnlyConnectedScanners ? ScannerType.ConnectedScanners : ScannerType.InstalledScanners);
                // Before the dialog is visible (during construction), the progress form is shown
                // without an owner; afterwards this form owns it.
                if (Visible)
                {
                    m_progressForm.ShowDialog(this);
                }
                else
                {
                    m_progressForm.ShowDialog();
                }

                m_ScannerTreeView.BeginUpdate();
                m_ScannerTreeView.Nodes.Clear();
                // Makes the tree font bold on every rebuild, starting from the current font;
                // category nodes take this font and scanner nodes override it.
                Font newFont = new Font(m_ScannerTreeView.Font, FontStyle.Bold);
                m_ScannerTreeView.Font = newFont;

                TreeNode newNode;
                TreeNode selectedNode = null;


                // DriverInformation and Driver platform together uniquely describe the scanner
                foreach (ScannerInfo scannerInfo in m_progressForm.ScannerInfos)
                {
                    // If the scannerInfo is prohibited, we do not want it added to the list
                    if (m_ProhibitedScanners != null ? CheckIfDriverProhibited(scannerInfo.DriverInformation.Name) : false)
                    {
                        continue;
                    }
                    var isLicensed = m_LicensedScanners != null ? VerifyLicenseForCCT(scannerInfo.ScannerModelName) : true;
                    
                    ScannerInfoItem item = new ScannerInfoItem(scannerInfo.DriverInformation.Name, scannerInfo.ScannerModelName, isLicensed, scannerInfo.DriverInformation.DriverPlatform);
                    newNode = AddScannerNode(item);
                    if ((selectedScanner.ToUpperInvariant() == scannerInfo.DriverInformation.Name.ToUpperInvariant()) ||
                        (selectedScanner.ToUpperInvariant().CompareTo(scannerInfo.ScannerModelName.ToUpperInvariant()) == 0))
                    {
                        // newNode is null for a TWAIN item that was not added, so ?? keeps an
                        // earlier match instead of clearing it.
                        selectedNode = newNode ?? selectedNode;
                    }
                }
                // Empty categories are removed before sorting, so GetFirstScannerNode later reads
                // a populated root.
                RemoveEmptyCategories();

                //Sort TreeNode items
                m_ScannerTreeView.TreeViewNodeSorter = new NodeSorter();
                m_ScannerTreeView.Sort();
                //Expand TreeNodes
                m_ScannerTreeView.ExpandAll();

                // The selection is set after EndUpdate, once the sorted tree has been laid out.
                m_ScannerTreeView.EndUpdate();
                if (selectedNode == null)
                {
                    selectedNode = GetFirstScannerNode();
                }
                if (selectedNode != null)
                {
                    m_ScannerTreeView.SelectedNode = selectedNode;
                }
            }
        }

        // This delegate enables asynchronous calls for setting
        // the text property on the TreeView control
        delegate void SetTextCallback(ScannerInfoItem item, ScannerAction pluggedState);
        /// <summary>
        /// May be called from the thread that raises ScanDriversManager events. If so, BeginInvoke
        /// queues the same call on the tree's UI thread and returns, and the second pass does the
        /// work. A plugged scanner is added without re-sorting.
        /// </summary>
        void ChangeScannerList(ScannerInfoItem item, ScannerAction pluggedState)
        {
            lock (this)
            {
                if (m_ScannerTreeView != null)
                {
                    // InvokeRequired required compares the thread ID of the 
                    // calling thread to the thread ID of the creating thread. 
                    // If these threads are different, it returns true. 
                    if (m_ScannerTreeView.InvokeRequired)
                    {
                        m_ScannerTreeView.BeginInvoke(new SetTextCallback(ChangeScannerList), new object[] { item, pluggedState });
                        return;
                    }
                    if (pluggedState == ScannerAction.Plugged)
                    {
                        // Add the newly plgged in scanner
                        AddScannerNode(item);
                    }
                    else
                    {
                        // Remove the unplugged scanner
                        TreeNode[] nodes = m_ScannerTreeView.Nodes.Find(item.DisplayName, true);
                        if (nodes != null)
                        {
                            if (nodes.Length > 0)
                            {
                                m_ScannerTreeView.Nodes.Remove(nodes[0]);
                                RemoveEmptyCategories();
                            }
                        }
                    }

                    // Removing the selected node leaves no selection, so the first scanner is
                    // selected again if one remains.
                    if (m_ScannerTreeView.SelectedNode == null)
                    {
                        TreeNode selectedNode = GetFirstScannerNode();
                        if (selectedNode != null)
                        {
                            m_ScannerTreeView.SelectedNode = selectedNode;
                        }
                    }
                }
            }
        }

        void ScanDriversManager_ConnectedScannerChanged(object sender, ConnectedScannerChangedEventArgs e)
        {
            // Builds the item the same way UpdateScannerList does, so DisplayName matches for the
            // later removal lookup.
            var isLicensed = m_LicensedScanners!=null?VerifyLicenseForCCT(e.ModelName):true;
            ChangeScannerList(new ScannerInfoItem(e.DriverName, e.ModelName, isLicensed, e.DriverPlatform), e.PluggedState);
        }

        /// <summary>
        /// First asks for the driver by driver name and model. If that model is not found, it
        /// retries by driver name alone. On a PixException it shows the message and returns false,
        /// and m_ScanDriver keeps its previous value.
        /// </summary>
        bool SelectCurrentScanner()
        {
            bool result = false;

            if (m_ScannerTreeView.SelectedNode != null)
            {
                // The cast holds because BeforeSelect cancels selection of the Tag-less root
                // nodes.
                ScannerInfoItem scannerInfoItem = (ScannerInfoItem)m_ScannerTreeView.SelectedNode.Tag;

                try
                {
                    m_ScanDriver = ScanDriversManager.GetDriver(scannerInfoItem.DriverName, scannerInfoItem.ScannerModelName, false, scannerInfoItem.DriverPlatform);
                    result = true;
                }
                catch (PixScannerNotFoundException)
                {
                    // When the scanner model is no longer in registry (after restart of ZaldeRix.net), we need to select the driver.
                    try
                    {
                        m_ScanDriver = ScanDriversManager.GetDriver(scannerInfoItem.DriverName, false, scannerInfoItem.DriverPlatform);
                        result = true;
                    }
                    catch (PixException e)
                    {
                        MessageBox.Show(e.Message);
                    }
                }
                catch (PixException e)
                {
                    MessageBox.Show(e.Message);
                }
            }

            return result;
        }

        // <summary> Selected scan driver</summary>
        public ScanDriver ScanDriver
        {
            get
            {
                return m_ScanDriver;
            }
        }

        /// <summary>
        /// The setter changes the checkbox, and a change raises CheckedChanged, which subscribes or
        /// unsubscribes and rebuilds the list; setting the same value raises no event and does not
        /// rebuild.
        /// </summary>
        public bool ShowOnlyConnectedScanners
        {
            get
            {
                return m_ShowOnlyConnected;
            }
            set
            {
                m_ShowOnlyConnected = value;
                checkBoxOnlyConnected.Checked = value;
            }
        }

        /// <summary>
        /// Depth-first, pre-order search that returns the first node whose Tag is a ScannerInfoItem
        /// with exactly this driver name; category nodes fail the is test and only their children
        /// are searched. Throws on a null collection or an empty name.
        /// </summary>
        TreeNode FindScannerByDriverName(TreeNodeCollection nodes, string driverName)
        {
            if (nodes == null)
            {
                throw new ArgumentNullException("nodes");
            }

            if (String.IsNullOrEmpty(driverName))
            {
                throw new ArgumentNullException("driverName");
            }

            TreeNode result = null;
            for (int i = 0; i < nodes.Count; i++)
            {
                if (nodes[i].Tag is ScannerInfoItem && ((ScannerInfoItem)nodes[i].Tag).DriverName == driverName)
                {
                    result = nodes[i];
                    break;
                }

                result = FindScannerByDriverName(nodes[i].Nodes, driverName);
                if (result != null)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// m_ScanDriver is non-null here only when this instance is shown again after an earlier
        /// successful selection; the tree is then moved to a node with that driver name if the
        /// current selection has a different driver.
        /// </summary>
        private void PixSelectScanner_Shown(object sender, EventArgs e)
        {
            PixDialogLocalizer.LocalizeForm(this);

            // Selects the current scanner from PixScanner if it is available.
            // The current selection may not be the current scanner selection if the selected scanner list is changed while PixSelectScanner is shown
            if (m_ScanDriver != null)
            {
                // Searches for driver name bcause the scanner model can be changed in engine registry so it could not be found with a given driver name and model.
                var treeNode = m_ScannerTreeView.SelectedNode;
                if (treeNode == null || ((ScannerInfoItem)treeNode.Tag).DriverName != m_ScanDriver.DriverName)
                {
                    TreeNode currentDriverNode = FindScannerByDriverName(m_ScannerTreeView.Nodes, m_ScanDriver.DriverName);
                    if (currentDriverNode != null)
                    {
                        m_ScannerTreeView.SelectedNode = currentDriverNode;
                    }
                }
            }
            m_ScannerTreeView.Focus();
        }

        private void BtnOK_Click(object sender, EventArgs e)
        {
            if (!SelectCurrentScanner())
            {
                // btnOK's DialogResult is OK, so a click would close the form; setting None keeps
                // it open after a failed selection.
                DialogResult = DialogResult.None;
            }
        }

        private void checkBoxOnlyConnected_CheckedChanged(object sender, EventArgs e)
        {
            m_UpdateIfNeeded = true;
            if (checkBoxOnlyConnected.Checked)
            {
                m_ShowOnlyConnected = true;
                ScanDriversManager.ConnectedScannerChanged += ScanDriversManager_ConnectedScannerChanged;
            }
            else
            {
                m_ShowOnlyConnected = false;
                ScanDriversManager.ConnectedScannerChanged -= ScanDriversManager_ConnectedScannerChanged;
            }

            // Passes the selected node's Name, which is its DisplayName, or the constructor's
            // scanner name when nothing is selected.
            UpdateScannerList(m_ScannerTreeView.SelectedNode != null ? m_ScannerTreeView.SelectedNode.Name : m_ScannerName);
        }

        private void PixSelectScanner_FormClosing(object sender, FormClosingEventArgs e)
        {
            // event subscription needs to be removed as ScanDriversManager is static and does exist beyond this dialog
            if (checkBoxOnlyConnected.Checked)
            {
                ScanDriversManager.ConnectedScannerChanged -= ScanDriversManager_ConnectedScannerChanged;
            }
        }

        private void m_ScannerTreeView_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            // Prevent selection of any Root node (like: ISIS Scanners, Twain Scanners)
            if (e.Node.Parent == null)
            {
                e.Cancel = true;
            }
        }

        private void m_ScannerTreeView_DoubleClick(object sender, EventArgs e)
        {
            // Closes with OK only when a driver was obtained; otherwise the dialog stays open.
            if (SelectCurrentScanner())
            {
                DialogResult = DialogResult.OK;
            }
        }

        private void m_ScannerTreeView_BeforeCollapse(object sender, TreeViewCancelEventArgs e)
        {
            //Prevent collapse of Tree Nodes
            e.Cancel = true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Once this has run, CheckedChanged is wired, so any later programmatic change to Checked
        /// triggers a rebuild. AcceptButton and CancelButton tie Enter and Escape to OK and Cancel.
        /// </summary>
        private void InitializeComponent()
        {
            this.btnOK = new Button();
            this.btnCancel = new Button();
            this.checkBoxOnlyConnected = new CheckBox();
            this.m_ScannerTreeView = new TreeView();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = DialogResult.OK;
            this.btnOK.Location = new Point(88, 323);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new Size(94, 28);
            this.btnOK.TabIndex = 1;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new EventHandler(this.BtnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = DialogResult.Cancel;
            this.btnCancel.Location = new Point(188, 324);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new Size(94, 26);
            this.btnCancel.TabIndex = 2;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // checkBoxOnlyConnected
            // 
            this.checkBoxOnlyConnected.AutoSize = true;
            this.checkBoxOnlyConnected.Location = new Point(12, 296);
            this.checkBoxOnlyConnected.Name = "checkBoxOnlyConnected";
            this.checkBoxOnlyConnected.Size = new Size(175, 17);
            this.checkBoxOnlyConnected.TabIndex = 3;
            this.checkBoxOnlyConnected.Text = "&Show only connected scanners";
            this.checkBoxOnlyConnected.UseVisualStyleBackColor = true;
            this.checkBoxOnlyConnected.CheckedChanged += new EventHandler(this.checkBoxOnlyConnected_CheckedChanged);
            // 
            // m_ScannerTreeView
            // 
            this.m_ScannerTreeView.FullRowSelect = true;
            this.m_ScannerTreeView.Location = new Point(12, 12);
            this.m_ScannerTreeView.Margin = new Padding(2, 3, 3, 3);
            this.m_ScannerTreeView.Name = "m_ScannerTreeView";
            this.m_ScannerTreeView.ShowLines = false;
            this.m_ScannerTreeView.ShowPlusMinus = false;
            this.m_ScannerTreeView.ShowRootLines = false;
            this.m_ScannerTreeView.Size = new Size(344, 278);
            this.m_ScannerTreeView.TabIndex = 4;
            this.m_ScannerTreeView.BeforeCollapse += new TreeViewCancelEventHandler(this.m_ScannerTreeView_BeforeCollapse);
            this.m_ScannerTreeView.BeforeSelect += new TreeViewCancelEventHandler(this.m_ScannerTreeView_BeforeSelect);
            this.m_ScannerTreeView.DoubleClick += new EventHandler(this.m_ScannerTreeView_DoubleClick);
            // 
            // PixSelectScanner
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new Size(368, 362);
            this.Controls.Add(this.m_ScannerTreeView);
            this.Controls.Add(this.checkBoxOnlyConnected);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PixSelectScanner";
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Scanner Selection";
            this.FormClosing += new FormClosingEventHandler(this.PixSelectScanner_FormClosing);
            this.Shown += new EventHandler(this.PixSelectScanner_Shown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
