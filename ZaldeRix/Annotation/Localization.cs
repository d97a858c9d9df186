/*
 * Supplies localized text for component-model attributes and for message and label strings.
 * ResourceExtractor opens a ResourceManager for a base name and assembly on first use. The
 * optimized localizers run text through PixLocalizer.Loc and remember only the last input and
 * result. They recompute when the input differs or when LocalizationOptimizer.NeedRelocalization
 * sees a new PixLocalizer.Language or CultureInfo.CurrentCulture. The description and display-name
 * attributes keep a resource name and resolve it on each read, while the category attribute
 * fetches its resource text in its constructor and localizes that text later. The PixAnn
 * attributes fix the base name and assembly, AnnStrings wraps single Resources entries, and
 * ResNames holds resource-name constants.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using ZaldeRix.Annotation.Properties;
using System.Resources;

namespace ZaldeRix.Annotation
{
    /******************************** ResourceExtractor class ***************************************/
    // Purpose: helper class must be used in optimized and not optimized versions of string
    // localization.
    /************************************************************************************************/
    internal class ResourceExtractor
    {
        /// <summary>
        /// Built on the first GetResourceString call rather than in the constructor, so creating an
        /// extractor loads no resources; null until then, which is exactly what Initialized tests.
        /// </summary>
        ResourceManager m_ResourceMan;
        /// <summary>
        /// Root name of the resource set, handed unchanged to the ResourceManager; the PixAnn
        /// attributes pass "ZaldeRix.Annotation.Properties.Resources".
        /// </summary>
        string m_baseName;
        /// <summary>
        /// Only its Assembly is used: it chooses the assembly whose embedded resources the
        /// ResourceManager reads.
        /// </summary>
        Type   m_resourceAssemblyLocation;
        /*************************************** ResourceExtractor ************************************/
        // Purpose: constructor
        /**********************************************************************************************/
        internal ResourceExtractor(string baseName, Type resourceAssemblyLocation)
        {
            m_resourceAssemblyLocation = resourceAssemblyLocation;
            m_baseName = baseName;
            // Null marks the manager as not yet built; GetResourceString creates it on demand.
            m_ResourceMan = null;
        }
        /**********************************  GetResourceString ****************************************/
        // Purpose: returns the string corresponding to passed resource name in current locale
        /**********************************************************************************************/
        internal string GetResourceString(string resourceName)
        {         
            // The first call on an extractor pays for creating the ResourceManager, and every
            // later call on the same extractor reuses it.
            if(!Initialized())
            {
                m_ResourceMan = new ResourceManager(
                    m_baseName,
                    m_resourceAssemblyLocation.Assembly);
            }
            // ResourceManager.GetString looks the name up for the current UI culture, falling back
            // through parent cultures to the neutral resources, and returns null when no entry has
            // that name; a missing resource set shows up here as an exception, not in the
            // constructor.
            return m_ResourceMan.GetString(resourceName);
        }

        /// <summary>
        /// Once the manager exists it is never set back to null, so one manager serves the
        /// extractor for its whole lifetime.
        /// </summary>
        private bool Initialized()
        {
            return m_ResourceMan != null;
        }
    }
    /******************************** LocalizationOptimizer class **********************************/
    // Purpose: this class is base for any optimized classes/routines in localization area 
    /***********************************************************************************************/
    internal class LocalizationOptimizer
    {
        /// <summary>
        /// Last PixLocalizer.Language value seen by NeedRelocalization; starts at 0.
        /// </summary>
        int            m_currentLocalizerLocale;
        /// <summary>
        /// Last CultureInfo.CurrentCulture seen; it starts as null, and CurrentCulture can never be
        /// null. The first NeedRelocalization call therefore always reports true, so derived
        /// localizers always compute on their first request.
        /// </summary>
        CultureInfo    m_currentCulture;
        /********************************** LocalizationOptimizer ************************************/
        // Purpose: constructor
        /*********************************************************************************************/
        internal LocalizationOptimizer()
        {
            m_currentLocalizerLocale = 0;
            m_currentCulture = null;
        }

        /******************************************** NeedRelocalization ******************************/
        // Purpose: checks if there is a need to relocalize data
        // Returns: true if there is a need to relocalize data, false if data is still localized
        /**********************************************************************************************/
        protected bool NeedRelocalization()
        {
            // Both checks run on every call, with no early return, so both remembered values are
            // refreshed together. A call that returns true has already recorded the new state, and
            // the next call with no further change returns false. A change is thus reported only
            // once, and the caller must relocalize immediately on a true result.
            bool needRelocalization = false;
            if(m_currentLocalizerLocale != PixLocalizer.Language)
            {
                m_currentLocalizerLocale = PixLocalizer.Language;
                needRelocalization = true;
            }
        
            // then compare current culture
            if(m_currentCulture != CultureInfo.CurrentCulture)
            {
                // CultureInfo does not overload ==, so this compares object references. Assigning
                // a different CultureInfo object with the same name still counts as a change and
                // causes one relocalization.
                m_currentCulture = CultureInfo.CurrentCulture;
                needRelocalization = true;
            }
            return needRelocalization;
        }
    }
    /********************************* OptimizedResourceLocalizer class ****************************/
    // Purpose: optimized version of resource localizer. It relocalizes resources if the
    // localizer language or the current culture has changed
    /***********************************************************************************************/
    internal class OptimizedResourceLocalizer : LocalizationOptimizer
    {
        /// <summary>
        /// Together with m_lastResourceValue this forms a one-entry cache keyed on the resource
        /// name. Repeating one name returns the stored value until the language or culture changes,
        /// while alternating between two names recomputes on every call.
        /// </summary>
        string      m_lastResourceName;     // resource name that was extracted last time
        /// <summary>
        /// Holds the text after both the resource lookup and PixLocalizer.Loc, so a cache hit skips
        /// both steps.
        /// </summary>
        string      m_lastResourceValue;    // last value even for other dictionary type  
        /// <summary>
        /// Each localizer owns its extractor, so each instance opens its own ResourceManager on
        /// first use.
        /// </summary>
        ResourceExtractor resourceExtractor; 

        /************************************* OptimizedResourceLocalizer ********************************/
        // Purpose: constructor
        /************************************************************************************************/
        internal OptimizedResourceLocalizer(string baseName, Type resourceAssemblyLocation)
        {
            // Empty start values give the name comparison a non-null baseline; even a first
            // request for an empty name is still computed, because NeedRelocalization returns true
            // on the first call.
            m_lastResourceName = "";
            m_lastResourceValue = "";
            resourceExtractor = new ResourceExtractor(baseName, resourceAssemblyLocation);
        }

        /************************************* GetResourceString ****************************************/
        // Purpose: returns string value corresponding to resource name taken from passed dictionary
        /************************************************************************************************/
        internal string GetResourceString(string resourceName)
        {
            // if language has changed or resources for other control are requested -
            // check for new localization for string in control
            if(NeedRelocalization() || m_lastResourceName != resourceName)
            {
                // NeedRelocalization is on the left of || so it runs on every call and keeps the
                // tracked language and culture current even when a name change alone forces a
                // refresh. With the operands swapped, it would be skipped on name changes and
                // would trigger one more refresh later. For example, requests for "PropSize",
                // "PropSize" and "PropText" with no culture change compute, reuse, then compute
                // again.
                m_lastResourceValue = 
                    PixLocalizer.Loc(resourceExtractor.GetResourceString(resourceName));
                // The name is recorded only after the lookup and Loc return, so if either throws,
                // the next request for the same name retries instead of pairing the new name with
                // an old value.
                m_lastResourceName = resourceName;
            }
            return m_lastResourceValue;
        }
    }
    /**************************** OptimizedStringLocalizer class ************************************/
    // Purpose: optimized version of string localizer. It relocalizes strings if the
    // localizer language or the current culture has changed
    /************************************************************************************************/
    internal class OptimizedStringLocalizer : LocalizationOptimizer
    {
        /// <summary>
        /// A one-entry cache like OptimizedResourceLocalizer's, but keyed on the source text
        /// itself; there is no resource lookup, and the text goes straight to PixLocalizer.Loc.
        /// </summary>
        private string m_lastSourceString;
        private string m_lastLocalizedString;
        /************************************* OptimizedStringLocalizer *********************************/
        // Purpose: constructor
        /************************************************************************************************/
        internal OptimizedStringLocalizer()
        {
            m_lastLocalizedString = "";
            m_lastSourceString = "";
        }
        /************************************* LocalizeString ****************************************/
        // Purpose: returns string corresponding to source string.
        /*********************************************************************************************/
        internal string LocalizeString(string sourceString)
        {
            // Same ordering as in OptimizedResourceLocalizer: NeedRelocalization is evaluated
            // first on every call so the tracked language and culture stay current. A null
            // sourceString differs from the initial empty string and is therefore localized rather
            // than taken from the cache.
            if(NeedRelocalization() || m_lastSourceString != sourceString)
            {
                m_lastLocalizedString = 
                    PixLocalizer.Loc(sourceString);
                // Stored after Loc returns, so a throwing Loc leaves the previous source and
                // result pair intact.
                m_lastSourceString = sourceString;
            }
            return m_lastLocalizedString;
        }
    }
    /********************************** PixLocalizerDescriptionAttribute class ******************************/
    // Purpose: Exectends DescriptionAttibute adding localization functionality to member variable
    /********************************************************************************************************/
    internal class PixLocalizerDescriptionAttribute : DescriptionAttribute
    {
        /// <summary>
        /// Each attribute instance owns its localizer, and with it its own ResourceManager and
        /// cache. Since the attribute always asks for the same name, the cache only refreshes when
        /// the language or culture changes.
        /// </summary>
        private OptimizedResourceLocalizer m_Localizer;

        /// <summary>
        /// The resource name, not display text, goes to the base constructor, so DescriptionValue
        /// holds the key that the Description getter looks up.
        /// </summary>
        public PixLocalizerDescriptionAttribute(
            string resourceName,
            string baseName,
            Type resourceAssemblyLocation) : base(resourceName)
        {
            m_Localizer = new OptimizedResourceLocalizer(baseName, resourceAssemblyLocation);
        }
        public override string Description
        {
            get
            {
                // Each read goes through the cached localizer: the first read loads the resource,
                // and later reads return the same string until PixLocalizer.Language or the
                // current culture changes. Reading DescriptionValue directly yields the resource
                // name, not the text.
                return m_Localizer.GetResourceString(DescriptionValue);
            }
        }
    }
    /******************************* PixLocalizerCategoryAttribute class ************************************/
    // Purpose: supports localized text for category names
    /***********************************************************************************************************/
    internal class PixLocalizerCategoryAttribute : CategoryAttribute
    {
        /// <summary>
        /// Receives resource text already fetched in the constructor, not a resource name, so it
        /// only applies PixLocalizer.Loc.
        /// </summary>
        private OptimizedStringLocalizer m_Localizer;

        /// <summary>
        /// Unlike the description and display-name attributes, the resource is looked up here
        /// during construction by a temporary ResourceExtractor, using the culture current at that
        /// moment. The category value stored in the base is therefore resource text, and this
        /// ResourceManager is not kept.
        /// </summary>
        public PixLocalizerCategoryAttribute(
            string resourceName,
            string baseName,
            Type resourceAssemblyLocation) : 
            base(new ResourceExtractor(baseName, resourceAssemblyLocation).GetResourceString(resourceName))
        {
            m_Localizer = new OptimizedStringLocalizer();
        }
        protected override string GetLocalizedString(string value)
        {
            // CategoryAttribute passes its stored category text here to get the text it shows. The
            // text runs through PixLocalizer.Loc, and the last result is reused unless the text,
            // language or culture changed.
            return m_Localizer.LocalizeString(value);
        }
    }
    /********************************** PixLocalizerDisplayNameAttribute class ******************************/
    // Purpose: Exectends DisplayNameAttribute adding localization functionality to member variable
    /********************************************************************************************************/
    internal class PixLocalizerDisplayNameAttribute : DisplayNameAttribute
    {
        /// <summary>
        /// Same arrangement as PixLocalizerDescriptionAttribute: DisplayNameValue keeps the
        /// resource name, and DisplayName resolves it through a per-instance cached localizer.
        /// </summary>
        private OptimizedResourceLocalizer m_Localizer;

        public PixLocalizerDisplayNameAttribute(
            string resourceName,
            string baseName,
            Type resourceAssemblyLocation) : base(resourceName)
        {
            m_Localizer = new OptimizedResourceLocalizer(baseName, resourceAssemblyLocation);
        }

        public override string DisplayName
        {
            get
            {
                // Looked up on each read; the cache keeps repeated reads cheap until the language
                // or culture changes.
                return m_Localizer.GetResourceString(DisplayNameValue);
            }
        }
    }
    /********************************** PixAnnDescriptionAttribute class ******************************/
    // Purpose: Exectends PixLocalizerDescriptionAttibute passing 
    // ZaldeRix.Annotation.Properties.Resources base name as parameter
    /********************************************************************************************************/
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Method |
        AttributeTargets.Property |
        AttributeTargets.Event)]
    internal sealed class PixAnnDescriptionAttribute : PixLocalizerDescriptionAttribute
    {
        /// <summary>
        /// Passing the attribute's own type makes the ResourceManager read from the assembly that
        /// declares this attribute, under the fixed base name.
        /// </summary>
        public PixAnnDescriptionAttribute(string resourceName) : 
            base (resourceName, "ZaldeRix.Annotation.Properties.Resources", typeof(PixAnnDescriptionAttribute))
        {
        }
    }

    /******************************** PixAnnCategoryAttribute class ******************************/
    // Purpose: Exectends PixLocalizerCategoryAttribute passing 
    // ZaldeRix.Annotation.Properties.Resources base name as parameter
    /********************************************************************************************************/
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Method |
        AttributeTargets.Property |
        AttributeTargets.Event)]
    internal sealed class PixAnnCategoryAttribute : PixLocalizerCategoryAttribute
    {
        /// <summary>
        /// The category resource is resolved while this constructor runs, which happens whenever
        /// the runtime creates the attribute instance, for example when attributes are read through
        /// reflection.
        /// </summary>
        public PixAnnCategoryAttribute(string resourceName) : 
            base (resourceName, "ZaldeRix.Annotation.Properties.Resources", typeof(PixAnnCategoryAttribute))
        {
        }
    }

    /********************************** PixAnnDisplayNameAttribute class **********************************/
    // Purpose: Exectends PixLocalizerDisplayNameAttribute passing 
    // ZaldeRix.Annotation.Properties.Resources base name as parameter
    /********************************************************************************************************/
    [AttributeUsage(
        AttributeTargets.Class |
        AttributeTargets.Method |
        AttributeTargets.Property |
        AttributeTargets.Event)]
    internal sealed class PixAnnDisplayNameAttribute : PixLocalizerDisplayNameAttribute
    {
        /// <summary>
        /// Fixes the same base name and assembly as the other two PixAnn attributes, so all three
        /// read the same resource set.
        /// </summary>
        public PixAnnDisplayNameAttribute(string resourceName) : 
            base (resourceName, "ZaldeRix.Annotation.Properties.Resources", typeof(PixAnnDisplayNameAttribute))
        {
        }
    }

    /********************************** Annotation strings class *******************************/
    // Purpose: provides localized string access
    /*****************************************************************************************/
    internal static class AnnStrings
    {
        /// <summary>
        /// Each property reads its Resources entry and runs it through PixLocalizer.Loc on every
        /// access, with no caching, so the text always reflects the language at the moment of the
        /// call.
        /// </summary>
        public static string DocumentModificationDenied
        {
            get
            {
                return PixLocalizer.Loc(Resources.ExcDocModificationDenied);
            }
        }
        public static string ItemModificationDenied
        {
            get
            {
                return PixLocalizer.Loc(Resources.ExcItemModificationDenied);
            }
        }
        public static string AlreadyAttached
        {
            get
            {
                return PixLocalizer.Loc(Resources.ExcAlreadyAttached);
            }
        }
        public static string InvalidArgumentItem
        {
            get
            {
                return PixLocalizer.Loc(Resources.ExcInvalidArgumentItem);
            }
        }
        public static string InvalidArgument
        {
            get
            {
                return PixLocalizer.Loc(Resources.ExcInvalidArgument);
            }
        }
        public static string InvalidPropertyValue
        {
            get
            {
                return PixLocalizer.Loc(Resources.ExcInvalidPropertyValue);
            }
        }
        public static string NotSupportedOperation
        {
            get
            {
                return PixLocalizer.Loc(Resources.ExcNotSupportedOperation);
            }
        }
        public static string InvalidWangSerialObject
        {
            get
            {
                return PixLocalizer.Loc(Resources.ExcInvalidWangSerialObject);
            }
        }
        public static string EmptyStream
        {
            get
            {
                return PixLocalizer.Loc(Resources.ExcEmptyStream);
            }
        }
        public static string InvalidWangStreamData
        {
            get
            {
                return PixLocalizer.Loc(Resources.ExcInvalidWangStreamData);
            }
        }
        public static string InvalidPixelStreamData
        {
            get
            {
                return PixLocalizer.Loc(Resources.ExcInvalidPixelStreamData);
            }
        }
        public static string InvalidImageFormat
        {
            get
            {
                return PixLocalizer.Loc(Resources.ExcInvalidImageFormat);
            }
        }
        public static string InvalidImageColorFormat
        {
            get
            {
                return PixLocalizer.Loc(Resources.ExcInvalidImageColorFormat);
            }
        }
        public static string DocumentNotAssigned
        {
            get
            {
                return PixLocalizer.Loc(Resources.ExcDocumentNotAssigned);
            }
        }
        public static string ItemToCreateNotAssigned
        {
            get
            {
                return PixLocalizer.Loc(Resources.ExcItemToCreateNotAssigned);
            }
        }
        /// <summary>
        /// The property name differs from the resource it reads, ExcInsufficientPerm; search by the
        /// resource name when renaming either.
        /// </summary>
        public static string InsufficientPermissions
        {
            get
            {
                return PixLocalizer.Loc(Resources.ExcInsufficientPerm);
            }
        }
        public static string PropValNone
        {
            get
            {
                return PixLocalizer.Loc(Resources.PropValNone);
            }
        }
        public static string PropValEllipse
        {
            get
            {
                return PixLocalizer.Loc(Resources.PropValEllipse);
            }
        }
        public static string PropValBracedNone
        {
            get
            {
                return PixLocalizer.Loc(Resources.PropValBracedNone);
            }
        }
        public static string PropValPoints
        {
            get
            {
                return PixLocalizer.Loc(Resources.PropValPoints);
            }
        }
        public static string PropValTabs
        {
            get
            {
                return PixLocalizer.Loc(Resources.PropValTabs);
            }
        }
        public static string PropValBracedUntitled
        {
            get
            {
                return PixLocalizer.Loc(Resources.PropValBracedUntitled);
            }
        }
        public static string CollEditCaption
        {
            get
            {
                return PixLocalizer.Loc(Resources.CollEditCaption);
            }
        }
        public static string CollEditMembers
        {
            get
            {
                return PixLocalizer.Loc(Resources.CollEditMembers);
            }
        }
        public static string CollEditProperties
        {
            get
            {
                return PixLocalizer.Loc(Resources.CollEditProperties);
            }
        }
        public static string CollEditAdd
        {
            get
            {
                return PixLocalizer.Loc(Resources.CollEditAdd);
            }
        }
        public static string CollEditRemove
        {
            get
            {
                return PixLocalizer.Loc(Resources.CollEditRemove);
            }
        }
        public static string CollEditOK
        {
            get
            {
                return PixLocalizer.Loc(Resources.CollEditOK);
            }
        }
        public static string CollEditCancel
        {
            get
            {
                return PixLocalizer.Loc(Resources.CollEditCancel);
            }
        }
        public static string PropRight
        {
            get
            {
                return PixLocalizer.Loc(Resources.PropRight);
            }
        }
        public static string PropLeft
        {
            get
            {
                return PixLocalizer.Loc(Resources.PropLeft);
            }
        }
        public static string PropCenter
        {
            get
            {
                return PixLocalizer.Loc(Resources.PropCenter);
            }
        }
        public static string PropTop
        {
            get
            {
                return PixLocalizer.Loc(Resources.PropTop);
            }
        }
        public static string PropBottom
        {
            get
            {
                return PixLocalizer.Loc(Resources.PropBottom);
            }
        }
        public static string PropPortrait
        {
            get
            {
                return PixLocalizer.Loc(Resources.PropPortrait);
            }
        }
        public static string PropLandscape
        {
            get
            {
                return PixLocalizer.Loc(Resources.PropLandscape);
            }
        }
        public static string PropRotated180
        {
            get
            {
                return PixLocalizer.Loc(Resources.PropRotated180);
            }
        }
        public static string PropRotated270
        {
            get
            {
                return PixLocalizer.Loc(Resources.PropRotated270);
            }
        }
        public static string PropPortM
        {
            get
            {
                return PixLocalizer.Loc(Resources.PropPortM);
            }
        }
        public static string PropLandM
        {
            get
            {
                return PixLocalizer.Loc(Resources.PropLandM);
            }
        }
        public static string PropRotated180M
        {
            get
            {
                return PixLocalizer.Loc(Resources.PropRotated180M);
            }
        }
        public static string PropRotated270M
        {
            get
            {
                return PixLocalizer.Loc(Resources.PropRotated270M);
            }
        }
        public static string PropNone
        {
            get
            {
                return PixLocalizer.Loc(Resources.PropNone);
            }
        }
        public static string PropFixedItemOrientation
        {
            get
            {
                return PixLocalizer.Loc(Resources.PropFixedItemOrientation);
            }
        }
        public static string PropFixedItemScaling
        {
            get
            {
                return PixLocalizer.Loc(Resources.PropFixedItemScaling);
            }
        }
        public static string PropFixedItemScaleAndOrientation
        {
            get
            {
                return PixLocalizer.Loc(Resources.PropFixedItemScaleAndOrientation);
            }
        }

        // resource names enumerator class
        internal static class ResNames
        {
            /// <summary>
            /// Each value equals its own identifier and is the resource entry name that gets looked
            /// up. Renaming an identifier alone leaves the lookup unchanged, but any changed value
            /// must still match an entry in the resource set.
            /// </summary>
            public const string DescAnnotationItemControl = "DescAnnotationItemControl";
            public const string DescLineProperties = "DescLineProperties";
            public const string DescControlSelectionState = "DescControlSelectionState";
            public const string DescDragBoxesSize = "DescDragBoxesSize";
            public const string DescAnnotationHostControl = "DescAnnotationHostControl";
            public const string DescControlWorkingMode = "DescControlWorkingMode";
            public const string DescControlWorkingModeToSwitchAfterItemCreated = 
                "DescControlWorkingModeToSwitchAfterItemCreated";
            public const string DescAllowsToSelectionFrame = "DescAllowsToSelectionFrame";
            public const string DescDeterminesItemsVisible = "DescDeterminesItemsVisible";
            public const string DescSetsALayerName = "DescSetsALayerName";
            public const string DescBackgroundColorOfItem = "DescBackgroundColorOfItem";
            public const string DescCaptionOfTheItem = "DescCaptionOfTheItem";
            public const string DescSizeOfTheItem = "DescSizeOfTheItem";
            public const string DescCoordinatesOfUpperLeftCorner = "DescCoordinatesOfUpperLeftCorner";
            public const string DescBorderLineProps = "DescBorderLineProps";
            public const string DescItemCornerRoundingProps = "DescItemCornerRoundingProps";
            public const string DescPointsOfTheLine = "DescPointsOfTheLine";
            public const string DescHeadArrowTipProps = "DescHeadArrowTipProps";
            public const string DescTailArrowTipProps = "DescTailArrowTipProps";
            public const string DescImagePropsOfItem = "DescImagePropsOfItem";
            public const string DescImageMargins = "DescImageMargins";
            public const string DescPopupTextPropsOfItem = "DescPopupTextPropsOfItem";
            public const string DescItemScalingAndTotationOptions = "DescItemScalingAndTotationOptions";
            public const string CatBehavior = "CatBehavior";
            public const string CatAppearance = "CatAppearance";
            public const string CatLayout = "CatLayout";
            public const string PropVisible = "PropVisible";
            public const string PropBackColor = "PropBackColor";
            public const string PropRounded = "PropRounded";
            public const string PropLayer = "PropLayer";
            public const string PropText = "PropText";
            public const string PropLine = "PropLine";
            public const string PropCaption = "PropCaption";
            public const string PropOptions = "PropOptions";
            public const string PropPoints = "PropPoints";
            public const string PropSize = "PropSize";
            public const string PropRelative = "PropRelative";
            public const string PropHeadTip = "PropHeadTip";
            public const string PropLocation = "PropLocation";
            public const string PropHorizontalAnchor = "PropHorizontalAnchor";
            public const string PropTailTip = "PropTailTip";
            public const string PropVerticalAnchor = "PropVerticalAnchor";
            public const string PropImage = "PropImage";
            public const string PropOffset = "PropOffset";
            public const string PropMargin = "PropMargin";
            public const string PropColor = "PropColor";
            public const string PropFontInfo = "PropFontInfo";
            public const string PropOrientation = "PropOrientation";
            public const string PropHorizontalAlignment = "PropHorizontalAlignment";
            public const string PropVerticalAlignment = "PropVerticalAlignment";
            public const string PropName = "PropName";
            public const string PropStyle = "PropStyle";
            public const string PropWidthScale = "PropWidthScale";
            public const string PropWidth = "PropWidth";
            public const string PropDashStyle = "PropDashStyle";
            public const string PropClosed = "PropClosed";
            public const string PropFrameColor = "PropFrameColor";
            public const string PropFrameWidth = "PropFrameWidth";
            public const string PropFillColor = "PropFillColor";
            public const string PropAngle = "PropAngle";
            public const string PropLength = "PropLength";
            public const string PropUseDropout = "PropUseDropout";
            public const string PropDropoutColor = "PropDropoutColor";
            public const string PropDefault = "PropDefault";
            public const string PropTabs = "PropTabs";
            public const string PropBorder = "PropBorder";
            public const string PropHeight = "PropHeight";
            public const string PropBold = "PropBold";
            public const string PropItalic = "PropItalic";
            public const string PropValue = "PropValue";
        }
    }
}
