using System;
using System.Drawing;
using ZaldeRix.PixImaging;

namespace ZaldeRix.Annotation
{
    /// <summary>
    /// The context object of a <see cref="System.Runtime.Serialization.StreamingContext"/> in
    /// which annotation documents are saved and loaded. It tells the formatters the image the
    /// document belongs to, and they report in it the format and version they used.
    /// </summary>
    public class AnnotationSerializationContext
    {
        private AnnotationStorageFormat m_Format = AnnotationStorageFormat.None;
        private Version m_Version = new Version();
        private PointF m_ImageDpi = new PointF(300, 300);
        private Size m_ImageSize = new Size(1000, 2000);
        private PixStorageInformation m_StorageInformation;

        public AnnotationSerializationContext()
        {
        }

        /// <param name="storageInformation">The image storage the document is saved with or loaded from.</param>
        public AnnotationSerializationContext(PixStorageInformation storageInformation)
        {
            m_StorageInformation = storageInformation;
        }

        /// <summary>
        /// Gets or sets the format of the stream.
        /// </summary>
        public AnnotationStorageFormat Format
        {
            get { return m_Format; }
            set { m_Format = value; }
        }

        /// <summary>
        /// Gets or sets the version the stream was written with.
        /// </summary>
        public Version Version
        {
            get { return m_Version; }
            set { m_Version = value; }
        }

        /// <summary>
        /// Gets or sets the resolution of the image; 300 by 300 unless set.
        /// </summary>
        public PointF ImageDpi
        {
            get { return m_ImageDpi; }
            set { m_ImageDpi = value; }
        }

        /// <summary>
        /// Gets or sets the size of the image; 1000 by 2000 unless set.
        /// </summary>
        public Size ImageSize
        {
            get { return m_ImageSize; }
            set { m_ImageSize = value; }
        }

        /// <summary>
        /// Gets the image storage given at construction, or null.
        /// </summary>
        public PixStorageInformation StorageInformation
        {
            get { return m_StorageInformation; }
        }
    }
}
