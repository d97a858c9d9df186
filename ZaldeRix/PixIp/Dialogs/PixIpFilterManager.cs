/*
 * Keeps a static catalog of known filters, with display names and descriptions from resources, and
 * per instance a list narrowed to the names PixIpFilter reports as available. Settings dialogs are
 * found by reflection: a type in this assembly marked with PixIpPropertyFrameAttribute for a
 * filter name is that filter's form. ConfigureFilter creates that form and shows it modally.
 * GetFilterInfo searches a collection by name without regard to case and hands out clones. The
 * event argument types below carry a changed filter and its state, a processor, or image
 * resolutions.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Reflection;
using System.Windows.Forms;
using ZaldeRix.PixCore;
using ZaldeRix.PixIp.Dialogs.Properties;

namespace ZaldeRix.PixIp.Dialogs
{
#pragma warning disable 1591
    public class PixIpFilterManager
    {
        #region static fields

        /// <summary>
        /// Catalog built by the static constructor; additions and GetFilterInfo lookups both run
        /// under m_StaticLock.
        /// </summary>
        private static readonly List<IPixIpFilterConfigInfo> m_AllFilters;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private static readonly Object m_StaticLock;

        #endregion

        #region private fields

        /// <summary>
        /// Per-instance subset of the catalog, in the order PixIpFilter reports the available
        /// names.
        /// </summary>
        private readonly List<IPixIpFilterConfigInfo> m_AvailableFilters;

        #endregion

        #region public constructors and static constructor

        static PixIpFilterManager()
        {
            m_AllFilters = new List<IPixIpFilterConfigInfo>();
            // The lock object must exist before InitAllFilters runs, because a lock statement on a
            // null object throws.
            m_StaticLock = new Object();

            InitAllFilters();
        }

        public PixIpFilterManager()
        {
            // Names with no catalog entry are left out of the list.
            m_AvailableFilters = InitAvailableFilters(PixIpFilter.GetAvailableFilters());
        }

        #endregion

        #region public events

        /// <summary>
        /// The event is static, so a single subscription receives every change raised through
        /// FilterChanged.
        /// </summary>
        public static event EventHandler<FilterAppliedEventArgs> FilterObjectChanged;

        #endregion

        #region public properties

        /// <summary>
        /// Returns the live list, so changes made by a caller show up in this manager.
        /// </summary>
        public List<IPixIpFilterConfigInfo> AvailableFilters
        {
            get
            {
                return m_AvailableFilters;
            }
        }

        #endregion

        #region private static methods

        /// <summary>
        /// Looks each available name up in a read-only view of the catalog; the view wraps
        /// m_AllFilters rather than copying it.
        /// </summary>
        private static List<IPixIpFilterConfigInfo> InitAvailableFilters(IEnumerable<String> availableFilters)
        {
            var allFiltersCopy = new ReadOnlyCollection<IPixIpFilterConfigInfo>(m_AllFilters);
            var result = new List<IPixIpFilterConfigInfo>();
            foreach(var availableFilter in availableFilters)
            {
                var filterInfo = GetFilterInfo(availableFilter, allFiltersCopy);
                //i.e. remove duplicating names from list
                if (filterInfo != null && !result.Contains(filterInfo))
                {
                    result.Add(filterInfo);
                }
            }
            
            return result;
        }

        /// <summary>
        /// Each new entry's constructor runs IsConfigurable, so every catalog entry costs one
        /// reflection scan of the assembly.
        /// </summary>
        private static void AddFilterInfo(String filterName, String filterDisplayName, String filterDescriptions)
        {
            lock (m_StaticLock)
            {
                m_AllFilters.Add(new PixIpFilterInfo(filterName, filterDisplayName, filterDescriptions));
            }
        }

        /// <summary>
        /// AddFilterInfo takes the same lock again inside this block; C# locks are reentrant on one
        /// thread, so the nesting does not deadlock.
        /// </summary>
        private static void InitAllFilters()
        {
            lock (m_StaticLock)
            {
                // Base PixIP filters.
                AddFilterInfo("BarcodeDetection", Resources.BarcodeDetectionName, Resources.BarcodeDetectionDescription);
                AddFilterInfo("ColorAdjustments", Resources.ColorAdjustmentsName, Resources.ColorAdjustmentsDescription);
                AddFilterInfo("BinaryDilation", Resources.BinaryDilationName, Resources.BinaryDilationDescription);
                AddFilterInfo("BinaryErosion", Resources.BinaryErosionName, Resources.BinaryErosionDescription);
                AddFilterInfo("BinaryHalftoneRemoval", Resources.BinaryHalftoneRemovalName, Resources.BinaryHalftoneRemovalDescription);
                AddFilterInfo("BinaryHoleRemoval", Resources.BinaryHoleRemovalName, Resources.BinaryHoleRemovalDescription);
                AddFilterInfo("BinaryInvert", Resources.BinaryInvertName, Resources.BinaryInvertDescription);
                AddFilterInfo("BinaryLineRemoval", Resources.BinaryLineRemovalName, Resources.BinaryLineRemovalDescription);
                AddFilterInfo("BinaryNoiseRemoval", Resources.BinaryNoiseRemovalName, Resources.BinaryNoiseRemovalDescription);
                AddFilterInfo("BinarySkeleton", Resources.BinarySkeletonName, Resources.BinarySkeletonDescription);
                AddFilterInfo("BinarySmoothing", Resources.BinarySmoothingName, Resources.BinarySmoothingDescription);
                AddFilterInfo("ColorContentDetection", Resources.ColorContentDetectionName, Resources.ColorContentDetectionDescription);
                AddFilterInfo("ColorDropout", Resources.ColorDropoutName, Resources.ColorDropoutDescription);
                AddFilterInfo("Deskew", Resources.DeskewName, Resources.DeskewDescription);
                AddFilterInfo("BlankPageDetection", Resources.BlankPageDetectionName, Resources.BlankPageDetectionDescription);
                AddFilterInfo("ColorAutoDetection", Resources.ColorAutoDetectionName, Resources.ColorAutoDetectionDescription);
                AddFilterInfo("Crop", Resources.CropName, Resources.CropDescription);
                AddFilterInfo("DigitalStamp", Resources.DigitalStampName, Resources.DigitalStampDescription);
                AddFilterInfo("BlackOverscanRemoval", Resources.BlackOverscanRemovalName, Resources.BlackOverscanRemovalDescription);
                AddFilterInfo("BinaryPatchcodeDetection", Resources.BinaryPatchcodeDetectionName, Resources.BinaryPatchcodeDetectionDescription);
                AddFilterInfo("Rotation", Resources.RotationName, Resources.RotationDescription);
                AddFilterInfo("Threshold", Resources.ThresholdName, Resources.ThresholdDescription);
                AddFilterInfo("BackgroundDropout", Resources.BackgroundDropoutName, Resources.BackgroundDropoutDescription);
                AddFilterInfo("ColorCodeDetection", Resources.ColorCodeDetectionName, Resources.ColorCodeDetectionDescription);
                AddFilterInfo("ScalingFilter", Resources.ScalingName, Resources.ScalingDescription);
            }
        }

        /// <summary>
        /// A filter counts as configurable exactly when GetFilterFormType finds a form type for its
        /// name.
        /// </summary>
        public static bool IsConfigurable(string filterName)
        {
            var isConfigurable = false;

            var formType = GetFilterFormType(filterName);
            if (formType != null)
            {
                isConfigurable = true;
            }

            return isConfigurable;
        }

        /// <summary>
        /// Creates the filter's form by its full type name, hands it the filter, image path and
        /// image, and shows it modally. The result is the form's FilterObject after OK. It is null
        /// on any other dialog result, when no form type exists, or when the instance is not both a
        /// Form and an IPixIpFilterForm.
        /// </summary>
        public static PixIpFilter ConfigureFilter(IPixIpFilterConfigInfo filterInfo, PixIpFilterConfigDialogParams configParams,
            PixIpFilter filter)
        {
            PixIpFilter result = null;

            var formType = GetFilterFormType(filterInfo.Name);
            if (formType != null)
            {
                // CreateInstance with only a type name uses the type's public parameterless
                // constructor.
                var instance = Assembly.GetAssembly(typeof (PixIpFilterManager)).CreateInstance(formType.FullName);
                var form = instance as Form;
                var formExternal = instance as IPixIpFilterForm;
                if (form != null && formExternal != null)
                {
                    // The caption is the display name followed by the localized Settings text.
                    form.Text = filterInfo.DisplayName + " - " + Resources.Settings;
                    formExternal.FilterObject = filter;
                    formExternal.ImagePath = configParams.ImagePath;
                    formExternal.Image = configParams.Image;
                    if (form.ShowDialog() == DialogResult.OK)
                    {
                        result = formExternal.FilterObject;
                    }
                    form.Close();
                }
            }

            return result;
        }

        #endregion

        #region internal static methods

        /// <summary>
        /// Raises the static FilterObjectChanged event with a null sender, since there is no
        /// instance, and does nothing while no handler is attached.
        /// </summary>
        internal static void FilterChanged(PixIpFilter filterObject, FilterState filterState)
        {
            var handler = FilterObjectChanged;
            if (handler != null)
            {
                var e = new FilterAppliedEventArgs(filterObject, filterState);
                FilterObjectChanged(null, e);
            }
        }

        /// <summary>
        /// Scans every type in this assembly for PixIpPropertyFrameAttribute declared on the type
        /// itself. It returns the first type whose FilterName equals filterName ignoring case, or
        /// null if none does. The scan is repeated on every call.
        /// </summary>
        private static Type GetFilterFormType(String filterName)
        {
            Type result = null;

            var types = Assembly.GetAssembly(typeof(PixIpFilterManager)).GetTypes();
            var attributeType = typeof(PixIpPropertyFrameAttribute);

            foreach (var type in types)
            {
                var attrs = type.GetCustomAttributes(attributeType, false);
                if (attrs.Length > 0)
                {
                    // Only the first attribute of that kind on a type is looked at.
                    var attr = attrs[0] as PixIpPropertyFrameAttribute;
                    if (attr != null && String.Compare(attr.FilterName, filterName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        result = type;
                        break;
                    }
                }
            }

            return result;
        }

        #endregion

        #region internal static methods

        /// <summary>
        /// Linear search by Name, ignoring case, held under the same static lock that catalog
        /// additions take. It returns a clone of the first match so the caller owns its object, or
        /// null when no name matches.
        /// </summary>
        internal static IPixIpFilterConfigInfo GetFilterInfo(string filterName, ReadOnlyCollection<IPixIpFilterConfigInfo> filterInfoCollection)
        {
            lock (m_StaticLock)
            {
                IPixIpFilterConfigInfo result = null;

                foreach (var iterFilter in filterInfoCollection)
                {
                    if (String.Compare(iterFilter.Name, filterName, StringComparison.OrdinalIgnoreCase) == 0)
                    {
                        result = iterFilter.Clone();
                        break;
                    }
                }

                return result;
            }
        }

        #endregion
    }

    #region FilterAppliedEventArgs

    /// <summary>
    /// Carries a filter and its FilterState to FilterObjectChanged handlers.
    /// </summary>
    public class FilterAppliedEventArgs : EventArgs
    {
        #region private fields

        /// <summary>
        /// DebuggerBrowsable Never hides these backing fields in the debugger, leaving the public
        /// properties to show the values.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly PixIpFilter m_FilterObject;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly FilterState m_FilterState;

        #endregion

        #region constructors

        public FilterAppliedEventArgs(PixIpFilter filterObject, FilterState filterState)
        {
            m_FilterObject = filterObject;
            m_FilterState = filterState;
        }
        #endregion

        #region public properties

        public PixIpFilter FilterObject
        {
            get
            {
                return m_FilterObject;
            }
        }

        public FilterState GetFilterState
        {
            get
            {
                return m_FilterState;
            }
        }
        #endregion
    }

    #endregion

    #region FilterListAppliledEventArgs

    /// <summary>
    /// Carries a PixIpFilterProcessor to event handlers.
    /// </summary>
    public class FilterListAppliedEventArgs : EventArgs
    {
        #region private fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly PixIpFilterProcessor m_FilterProcessor;

        #endregion

        #region constructors

        public FilterListAppliedEventArgs(PixIpFilterProcessor filterProcessor)
        {
            m_FilterProcessor = filterProcessor;
        }

        #endregion

        #region public properties

        public PixIpFilterProcessor FilterProcessor
        {
            get
            {
                return m_FilterProcessor;
            }
        }

        #endregion
    }

    #endregion

    #region FilterChangedEventArgs

    /// <summary>
    /// Carries a single PixIpFilter to event handlers.
    /// </summary>
    public class FilterChangedEventArgs : EventArgs
    {
        #region private fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly PixIpFilter m_Filter;

        #endregion

        #region constructors

        public FilterChangedEventArgs(PixIpFilter filter)
        {
            m_Filter = filter;
        }
        #endregion

        #region public properties

        public PixIpFilter Filter
        {
            get
            {
                return m_Filter;
            }
        }
        #endregion
    }
    #endregion

    #region ImageChangedEventArgs

    /// <summary>
    /// Carries horizontal and vertical resolutions as Rational values to event handlers.
    /// </summary>
    public class ImageChangedEventArgs : EventArgs
    {
        #region private fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Rational m_XResolution;
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private readonly Rational m_YResolution;

        #endregion

        #region constructors

        public ImageChangedEventArgs(Rational resolutionX, Rational resolutionY)
        {
            m_XResolution = resolutionX;
            m_YResolution = resolutionY;
        }
        #endregion

        #region public properties

        public Rational XResolution
        {
            get
            {
                return m_XResolution;
            }
        }
        public Rational YResolution
        {
            get
            {
                return m_YResolution;
            }
        }
        #endregion
    }
    #endregion
#pragma warning restore 1591
}
