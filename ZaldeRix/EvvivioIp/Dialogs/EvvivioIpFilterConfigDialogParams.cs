using ZaldeRix.EvvivioImaging;

namespace ZaldeRix.EvvivioIp.Dialogs {
    /// <summary>
    /// Interface of object that contains all parameters necessary for correct operation of configuration dialogs for filters.
    /// </summary>
    public class EvvivioIpFilterConfigDialogParams {
        #region Construction and Destruction
        /// <summary>
        /// Creates object without actual parameters.
        /// </summary>
        public EvvivioIpFilterConfigDialogParams() : this(null, string.Empty) {
        }
        /// <summary>
        /// Creates object with new parameters.
        /// </summary>
        public EvvivioIpFilterConfigDialogParams(EvvivioImage image, string imagePath) {
            // Both values are stored as given, with no copy or check. The parameterless
            // constructor passes a null image and an empty path, so callers must allow for both
            // before handing them to a dialog.
            Image = image;
            ImagePath = imagePath;
        }
        #endregion

        #region Public interfaces

        /// <summary>
        /// Gets or sets image.
        /// </summary>
        public EvvivioImage Image {
            get {return m_Image;}
            set {m_Image = value;}
        }

        /// <summary>
        /// Gets or sets path to image.
        /// </summary>
        public string ImagePath {
            get {return m_ImagePath;}
            set {m_ImagePath = value;}
        }
        #endregion

        #region Private area
        /// <summary>
        /// Member field.
        /// </summary>
        private EvvivioImage m_Image;
        /// <summary>
        /// Member field.
        /// </summary>
        private string m_ImagePath;

        #endregion
    }
}
