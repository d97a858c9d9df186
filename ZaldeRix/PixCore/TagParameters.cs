using System;
using System.Drawing;

namespace ZaldeRix.PixCore
{
    /// <summary>
    /// Carries a user save callback and an opaque argument that is handed back to it on each call.
    /// </summary>
    public class SaveTagParameters
    {
        #region Fields

        /// <summary>
        /// Not read or changed here; it is passed through to the callback unchanged.
        /// </summary>
        protected object m_saveParams;
        protected Save m_saveFunc;

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor for parameters of 'saveValue' user function 
        /// </summary>
        /// <param name="saveParams">Parameters for callback function of save user routine</param>
        /// <param name="saveFunc">Delegate to user saving routine</param>
        public SaveTagParameters(
            object saveParams, 
            Save saveFunc
            )
        {
            // Neither argument is checked, so a null callback is kept and must be tested before
            // invoking it.
            m_saveParams = saveParams;
            m_saveFunc = saveFunc;
        }

        #endregion

        #region Events

        /// <summary>
        /// Delegate for 'saveValue' user function
        /// </summary>
        /// <param name="section">Ini section name from which load tag to this driver</param>
        /// <param name="tag">Tag name which is asked to save </param>
        /// <param name="tagValue">The value of the tag </param>
        /// <param name="saveParams">Additional parameter from the user </param>
        public delegate void Save(
            string section,
            string tag,
            string tagValue,
            object saveParams
            );
        #endregion

        #region Properties

        /// <summary>
        /// Gets the additional parameter for save function
        /// </summary>
        public object SaveParams
        {
            get { return m_saveParams; }
        }

        /// <summary>
        /// Gets the delegate for user function which save values 
        /// </summary>
        public Save SaveFunc
        {
            get { return m_saveFunc; }
        }
        #endregion
    }

    /// <summary>
    /// Carries a user load callback and an opaque argument that is handed back to it on each call.
    /// </summary>
    public class LoadTagParameters
    {
        #region Fields

        protected object m_loadParams;
        protected Load m_loadFunc;

        #endregion

        #region Constructors

        /// <summary>
        /// Default constructor for parameters of 'loadValue' user function 
        /// </summary>
        /// <param name="loadParams">Parameters for callback function of load user routine</param>
        /// <param name="loadFunc">Delegate to user loading routine</param>
        public LoadTagParameters(
            object loadParams,
            Load loadFunc
            )
        {
            m_loadParams = loadParams;
            // Neither argument is checked, so a null callback is kept and must be tested before
            // invoking it.
            m_loadFunc = loadFunc;
        }

        #endregion

        #region Events

        /// <summary>
        /// Delegate for 'loadValue' user function
        /// </summary>
        /// <param name="section">Ini section name from which loads this driver</param>
        /// <param name="tag">Tag name which driver want to load </param>
        /// <param name="defaultValue">The default value of the tag from component (different from default tag value)</param>
        /// <param name="tagValue">[In-Out-] Real value of the tag</param>
        /// <param name="loadParams">Return additional parameter from the
        /// function to where we load value from file</param>
        /// <returns>None</returns>
        public delegate void Load(
            string section,
            string tag,
            string defaultValue,
            ref string tagValue,
            object loadParams
            );
        #endregion

        #region Properties

        /// <summary>
        /// Gets the additional parameter for load function
        /// </summary>
        public object LoadParams
        {
            get { return m_loadParams; }
        }

        /// <summary>
        /// Gets the delegate for user function which load values 
        /// </summary>
        public Load LoadFunc
        {
            get { return m_loadFunc; }
        }
        #endregion
    }

    public sealed class ConfigurationDialogParameter
    {
        #region Fields
        /// <summary>
        /// Starts as IntPtr.Zero; the constructor always overwrites it.
        /// </summary>
        private System.IntPtr m_Parent = new System.IntPtr();
        private DialogType m_DialogType;
        private bool m_EnableDialogResult;
        private bool m_EnableAreaPreview;
        private AreaPreviewPaint m_AreaPreviewPaint;
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor for dialog to be called
        /// </summary>
        /// <param name="parent">Window handle of dialog parent window</param>
        /// <param name="dialogType">Type of configuration dialog window</param>
        public ConfigurationDialogParameter(System.IntPtr parent, DialogType dialogType)
        {
            // Assigned through the properties, which store the values directly.
            this.Parent = parent;
            this.DialogType = dialogType;
        }


        #endregion

        #region Public Properties
        /// <summary>
        /// Gets and sets window handle of dialog parent window
        /// </summary>
        public System.IntPtr Parent
        {
            get { return m_Parent; }
            set { m_Parent = value; }
        }

        /// <summary>
        /// Gets and sets type of configuration dialog window
        /// </summary>
        public DialogType DialogType
        {
            get { return m_DialogType; }
            set { m_DialogType = value; }
        }

        /// <summary>
        /// Set separately from AreaPreviewPaintDelegate; neither setter changes the other.
        /// </summary>
        public bool EnableAreaPreview
        {
            get { return m_EnableAreaPreview; }
            set { m_EnableAreaPreview = value; }
        }

        /// <summary>
        /// Delegate to callback function that paint cropping area inside driver
        /// </summary>
        public ConfigurationDialogParameter.AreaPreviewPaint AreaPreviewPaintDelegate
        {
            // May be null; code that paints the preview must check it before calling.
            get { return m_AreaPreviewPaint; }
            set { m_AreaPreviewPaint = value; }
        }

        /// <summary>
        /// Dialog paint strategy of cropping area
        /// </summary>
        /// <param name="graphics">Graphics instance into which draw</param>
        /// <param name="clipRect">Rectangle within which draws the driver</param>
        /// <param name="destRect">The actual destination rectangle of preview image</param>
        public delegate void AreaPreviewPaint(Graphics graphics,
            System.Drawing.Rectangle clipRect,
            System.Drawing.Rectangle destRect);
        #endregion

    }

}
