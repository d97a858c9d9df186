/*
 * Wraps a filter description for display in a filter list box, adding its own editable display
 * name and the filter object that holds that item's settings. Name, Description and Configurable
 * come from the wrapped info, while DisplayName and FilterObject belong to the item. As a result,
 * several items of one filter type can carry different labels and settings.
 */
using ZaldeRix.PixCore;
using ZaldeRix.PixIp.Dialogs.Properties;

namespace ZaldeRix.PixIp.Dialogs
{
    /// <summary>
    /// A structure class that hold information about an object listed in a filter list.
    /// </summary>
    internal class PixIpFilterInfoListItem : IPixIpFilterConfigInfo
    {
        #region private fields

        private readonly IPixIpFilterConfigInfo m_FilterInfo;
        private string m_DisplayName;
        private PixIpFilter m_Filter;

        #endregion

        #region public constructors

        /// <summary>
        /// The display name starts as the info's own and a fresh filter is created, so a new item
        /// has default settings.
        /// </summary>
        public PixIpFilterInfoListItem(IPixIpFilterConfigInfo filterInfo)
        {
            m_FilterInfo = filterInfo;
            m_DisplayName = filterInfo.DisplayName;
            m_Filter = filterInfo.CreateFilter();
        }

        #endregion

        #region public methods

        /// <summary>
        /// Opens the settings dialog on the current filter and keeps the result only if the dialog
        /// returned one; the return value tells the caller whether FilterObject was replaced.
        /// </summary>
        public bool ConfigureFilter(PixImage image, string imagePath)
        {
            var isModified = false;

            var filterObject = ShowConfigurationDialog(new PixIpFilterConfigDialogParams(image, imagePath), FilterObject);
            if (filterObject != null)
            {
                FilterObject = filterObject;
                isModified = true;
            }

            return isModified;
        }

        /// <summary>
        /// ListBox shows items through ToString, so the unique display name is what the user sees.
        /// </summary>
        public override string ToString()
        {
            return DisplayName;
        }

        #endregion

        #region public properties

        public PixIpFilter FilterObject
        {
            get
            {
                return m_Filter;
            }
            set
            {
                m_Filter = value;
            }
        }

        #endregion

        #region IPixIpFilterConfigInfo Members

        public string Name
        {
            get
            {
                return m_FilterInfo.Name;
            }
        }

        public string Description
        {
            get
            {
                return m_FilterInfo.Description;
            }
        }

        public string DisplayName
        {
            get
            {
                return m_DisplayName;
            }
            set
            {
                m_DisplayName = value;
            }
        }

        public bool Configurable
        {
            get
            {
                return m_FilterInfo.Configurable;
            }
        }

        public PixIpFilter ShowConfigurationDialog(PixIpFilterConfigDialogParams configParams, PixIpFilter filter)
        {
            return m_FilterInfo.ShowConfigurationDialog(configParams, filter);
        }

        /// <summary>
        /// The clone wraps a cloned info, so it gets the base display name and a new default filter
        /// rather than this item's label and settings; callers that need those must copy them
        /// separately.
        /// </summary>
        public IPixIpFilterConfigInfo Clone()
        {
            return new PixIpFilterInfoListItem(m_FilterInfo.Clone());
        }

        public PixIpFilter CreateFilter()
        {
            return m_FilterInfo.CreateFilter();
        }

        #endregion
    }
}
