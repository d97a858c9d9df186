using System;
using System.Diagnostics;

using ZaldeRix;





namespace ZaldeRix
{
    /// <summary>
    ///  Represents the event arguments associated with the PixImage.Flushing event.
    /// </summary>
    public class PixImageFlushingEventArgs : EventArgs
    {
        //
        //  Constructors
        //

        public PixImageFlushingEventArgs()
        {
            // Handlers must opt in: a Flushing event with no handler change leaves the annotation
            // document unsaved.
            m_SaveAnnotationDocument = false;
        }



        //
        //  Properties
        //

        //
        /// <summary>
        ///   Gets or sets a value indicating the annotation document should be saved-out along side the 
        ///  image when the parent PixImage is flushed to its PixStorage or released.
        /// </summary>
        /// <value>
        ///   Boolean value indicating whether to save-out the annotation document or not.
        /// </value>
        /// <remarks>
        ///  <para>
        ///    Usually this should be <b>true</b> because this is how  PixImage implementations  
        ///   save-out any annotations as these aren't stored within the image.
        ///  </para>
        /// </remarks>
        public bool SaveAnnotationDocument
        {
            // Plain stored flag with no side effects; whatever value the last handler sets is the
            // one the raiser sees after the event.
            get { return m_SaveAnnotationDocument; }
            set { m_SaveAnnotationDocument = value; }
        }



        //
        //  Private data fields.
        //

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        bool m_SaveAnnotationDocument;
     }                                  // public class PixImageFlushingEventArgs : EventArgs



    /// <summary>
    ///  Represents the event arguments associated with the PixImage.Loading event.
    /// </summary>
    public class PixImageLoadingEventArgs : EventArgs
    {
        //
        //  Constructors
        //

        public PixImageLoadingEventArgs()
        {
            // Defaults to false, so annotations are only loaded when a Loading handler sets this
            // to true.
            m_LoadAnnotationDocument = false;
        }



        //
        //  Properties
        //

        //
        /// <summary>
        ///   Gets or sets a value indicating the annotation document should be load-in along side the 
        ///  image when  above it is first referenced, such as by calling Initialize().
        /// </summary>
        /// <value>
        ///   Boolean value indicating whether to load-in the annotation document or not.
        /// </value>
        /// <remarks>
        ///  <para>
        ///    Usually this should be <b>true</b> because this is how  PixImage implementations  
        ///   load-in any annotations as these aren't stored within the image.
        ///  </para>
        ///  </remarks>
        public bool LoadAnnotationDocument
        {
            // Handlers may overwrite each other; the value left after all handlers run is the one
            // that counts.
            get { return m_LoadAnnotationDocument; }
            set { m_LoadAnnotationDocument = value; }
        }



        //
        //  Private data fields.
        //

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        bool m_LoadAnnotationDocument;
    }                                  // public class PixImageLoadingEventArgs : EventArgs



    /// <summary>
    ///  Represents the event arguments associated with a change of a PixImage.
    /// </summary>
    public class PixImageChangeEventArgs : EventArgs
    {
        //
        //  Constructors
        //

        public PixImageChangeEventArgs(PixImage image)
        {
            // The image is stored as given, including null, and cannot be replaced afterwards
            // since the field is readonly.
            m_Image = image;
        }



        //
        //  Properties
        //


        //
        /// <summary>
        ///  Gets the image associated with the change.
        /// </summary>
        public PixImage Image
        {
            get { return m_Image; }
        }


        //
        //  Private data fields.
        //


        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        readonly PixImage m_Image;
    }           // PixImageChangeEventArgs : EventArgs

}
