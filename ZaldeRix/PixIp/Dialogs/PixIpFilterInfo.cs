/*
 * Describes one filter type by its internal name, display name and description, and records once,
 * at construction, whether a settings dialog exists for it. Instances cannot change after
 * construction; Clone copies the fields. Creating or configuring a filter is handed to PixIpFilter
 * and PixIpFilterManager by Name.
 */
using System;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixIp.Dialogs
{
    public class PixIpFilterInfo : IPixIpFilterConfigInfo
    {
        #region private fields

        private readonly String m_Name;
        private readonly String m_DisplayName;
        private readonly String m_Description;
        private readonly bool m_Configurable;

        #endregion

        #region public constructors and clone contructors

        public PixIpFilterInfo(String name, String displayName, String descriptions)
        {
            m_Name = name;
            m_DisplayName = displayName;
            m_Description = descriptions;
            // Computed once here through a reflection scan in PixIpFilterManager, so later reads
            // of Configurable are cheap.
            m_Configurable = PixIpFilterManager.IsConfigurable(name);
        }

        /// <summary>
        /// Copies the stored Configurable flag instead of recomputing it, so cloning avoids another
        /// scan.
        /// </summary>
        private PixIpFilterInfo(PixIpFilterInfo other)
        {
            m_Name = other.Name;
            m_DisplayName = other.DisplayName;
            m_Configurable = other.Configurable;
            m_Description = other.m_Description;
        }

        #endregion

        #region public properties

        public String Name
        {
            get
            {
                return m_Name;
            }
        }

        public String Description
        {
            get
            {
                return m_Description;
            }
        }

        public String DisplayName
        {
            get
            {
                return m_DisplayName;
            }
        }

        public bool Configurable
        {
            get
            {
                return m_Configurable;
            }
        }

        #endregion

        #region public methods

        /// <summary>
        /// Returns the edited filter when the dialog is confirmed, or null when it is cancelled or
        /// no dialog exists for this Name.
        /// </summary>
        public PixIpFilter ShowConfigurationDialog(PixIpFilterConfigDialogParams configParams, PixIpFilter filter)
        {
            return PixIpFilterManager.ConfigureFilter(this, configParams, filter);
        }

        public IPixIpFilterConfigInfo Clone()
        {
            return new PixIpFilterInfo(this);
        }

        public PixIpFilter CreateFilter()
        {
            return PixIpFilter.CreateFilter(Name);
        }

        #endregion
    }
}
