using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Drawing;
using System.Runtime.Serialization;

using ZaldeRix.PixCore;
using ZaldeRix.PixImaging;
using ZaldeRix.PixScan;

namespace ZaldeRix.Annotation
{
    /// <summary>
    /// Provides methods to save and load annotations from files.
    /// </summary>
    public static class PixImageAnnotationStorage
    {
        #region Method.GetDocumentCount

        /// <summary>
        /// Gets document count in TIFF file.
        /// </summary>
        /// <param name="fileName">TIFF file.</param>
        public static int GetDocumentCount(string fileName)
        {
            // Passing null picks the IReplaceableIO overload.
            return GetDocumentCount(fileName, null);
        }

        /// <summary>
        /// Gets document count in TIFF file.
        /// </summary>
        /// <param name="fileName">TIFF file.</param>
        /// <param name="rio"><see cref="IReplaceableIO"/> for some IO target.</param>
        public static int GetDocumentCount(string fileName, IReplaceableIO rio)
        {
            // Page 0 is passed only to fill the storage information. The count does not depend on
            // it.
            return GetDocumentCount(new PixStorageInformation(fileName, 0, PixFileType.TIFF, null, rio));
        }

        /// <summary>
        /// Gets document count in TIFF file.
        /// </summary>
        /// <param name="info">Storage information that contains TIFF file name, image index,...</param>
        public static int GetDocumentCount(PixStorageInformation info)
        {
            // The driver is borrowed from a shared pool. The outer finally returns it even when
            // OpenFile throws, and CloseFile runs only once the file is open.
            ReadFileDriver driver = DriversManager.DriversPool.GetDriver<ReadFileDriver>();
            try
            {
                driver.OpenFile(info.FileName, info.RIO);
                try
                {
                    // The count is read before the inner finally closes the file.
                    return driver.ImagesCount;
                }
                finally
                {
                    driver.CloseFile();
                }
            }
            finally
            {
                DriversManager.DriversPool.ReleaseDriver(driver);
            }
        }

        /// <summary>
        /// Gets document count in image storage.
        /// </summary>
        /// <param name="storage">An image storage.</param>
        public static int GetDocumentCount(PixImageStorage storage)
        {
            if (storage == null)
                throw new ArgumentNullException("storage");

            // This counts the images already held by the storage and does not touch the file.
            return storage.Images.Count;
        }

        #endregion

        #region Method.Load

        /// <summary>
        /// Loads document with specified index from the TIFF file.
        /// </summary>
        /// <param name="fileName">A file name of the document to be read.</param>
        /// <returns>An annotation document.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public static AnnotationDocument Load(string fileName, int docIndex)
        {
            // Passing null selects the IReplaceableIO overload.
            return Load(fileName, docIndex, null);
        }

        /// <summary>
        /// Loads document with specified index from the TIFF file.
        /// </summary>
        /// <param name="fileName">A file name of the document to be read.</param>
        /// <param name="rio">REPLACEABLE_IO for some IO target.</param>
        /// <returns>An annotation document.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public static AnnotationDocument Load(string fileName, int docIndex, IReplaceableIO rio)
        {
            return Load(new PixStorageInformation(fileName, docIndex, PixFileType.TIFF, null, rio));
        }

        /// <summary>
        /// Loads document with specified index from the image storage.
        /// </summary>
        /// <param name="storage">A image storage that contains annotation.</param>
        /// <returns>An annotation document.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public static AnnotationDocument Load(PixImageStorage storage, int docIndex)
        {
            if (storage == null)
                throw new ArgumentNullException("storage");

            return Load(new PixStorageInformation(storage.FileName,
                                                  docIndex,
                                                  storage.FileType,
                                                  null,
                                                  storage.RIO));
        }

        /// <summary>
        /// Loads document from the specified storage information.
        /// </summary>
        /// <param name="info">Storage information that contains annotation.</param>
        /// <returns>An annotation document.</returns>
        [SuppressMessage("Microsoft.Maintainability", "CA1502:AvoidExcessiveComplexity")]
        public static AnnotationDocument Load(PixStorageInformation info)
        {
            // This value is overwritten after the file opens. If OpenFile throws, the exception
            // leaves the method first.
            var opts = AnnotationStorageFormat.Custom;
            ITag tag;
            // These 300 dpi and 1000 by 2000 defaults are used when the page lacks resolution or
            // size tags.
            PointF referenceDpi = new PointF(300, 300);
            Size referenceSize = new Size(1000, 2000);

            ReadFileDriver driver = DriversManager.DriversPool.GetDriver<ReadFileDriver>();

            try
            {
                driver.OpenFile(info.FileName, info.RIO);

                try
                {
                    //this will "go to" required page
                    driver.PageNo = info.PageNumber;

                    // The custom tag is tried first and is read as Bintags. The classic tag is the
                    // fallback and is read as Custom. If neither exists, opts stays Bintags, so
                    // the exception below names the custom tag id.
                    opts = AnnotationStorageFormat.Bintags;
                    tag = driver.IFTags.Page.Get(TagId.PixTifAnnotationCustom);
                    if (tag == null)
                    {
                        tag = driver.IFTags.Page.Get(TagId.PixTifAnnotationClassic);
                        if (tag != null)
                            opts = AnnotationStorageFormat.Custom;
                    }

                    //Obtaining resolution of the image
                    ITag infoTag = driver.IFTags.Page.Get(TagId.XResolution);
                    if (infoTag != null)
                        referenceDpi.X = (float)(Rational) infoTag.Value;
                    infoTag = driver.IFTags.Page.Get(TagId.YResolution);
                    if (infoTag != null)
                        referenceDpi.Y = (float)(Rational) infoTag.Value;

                    //Obtaining size of the image
                    infoTag = driver.IFTags.Page.Get(TagId.ImageLength);
                    if (infoTag != null)
                        referenceSize.Height = Convert.ToInt32(infoTag.Value);
                    infoTag = driver.IFTags.Page.Get(TagId.ImageWidth);
                    if (infoTag != null)
                        referenceSize.Width = Convert.ToInt32(infoTag.Value);
                }
                finally
                {
                    driver.CloseFile();
                }
            }
            finally
            {
                DriversManager.DriversPool.ReleaseDriver(driver);
            }

            // The tag is checked only after the file is closed, and only byte-valued tags are
            // accepted.
            if (tag == null || tag.ValueType != typeof(byte))
                throw new PixNotSupportedTagException(resources.TagNotFound, opts == AnnotationStorageFormat.Bintags?TagId.PixTifAnnotationCustom:TagId.PixTifAnnotationClassic);

            byte[] bytes = new byte[tag.Length];
            for (int i = 0; i < tag.Length; i++)
                bytes[i] = (byte)tag.Values[i];

            // This is a read-only stream over the copied tag bytes.
            using (MemoryStream stream = new MemoryStream(bytes, 0, bytes.Length, false))
            {
                // The loader receives the page's dpi and size, or the defaults above when the tags
                // are missing.
                AnnotationSerializationContext annotSerialContext = new AnnotationSerializationContext(info);
                annotSerialContext.ImageDpi = referenceDpi;
                annotSerialContext.ImageSize = referenceSize;
                return CommonAnnotationStorage.Load(stream, new StreamingContext(StreamingContextStates.File,
                    annotSerialContext), opts);
            }
        }

        #endregion

        #region Method.Save

        /// <summary>
        /// Saves annotation document to the TIFF file at specified position.
        /// </summary>
        /// <param name="document">An annotation to be saved.</param>
        /// <param name="fileName">A target file name.</param>
        /// <param name="docIndex">A zero-based index of the image into which the document is saved.</param>
        public static void Save(AnnotationDocument document, string fileName, int docIndex)
        {
            // null cannot bind to bool, so this resolves to the IReplaceableIO overload with
            // insert false.
            Save(document, fileName, docIndex, null); 
        }

        /// <summary>
        /// Saves annotation document to the TIFF file at specified position.
        /// </summary>
        /// <param name="document">An annotation to be saved.</param>
        /// <param name="fileName">A target file name.</param>
        /// <param name="docIndex">A zero-based index of the image into which the document is saved.</param>
        /// <param name="insert">When save annotations allows you to create new image if it did not exists.</param>
        public static void Save(AnnotationDocument document, string fileName, int docIndex, bool insert)
        {
            Save(document, fileName, docIndex, insert, null);
        }

        /// <summary>
        /// Saves annotation document to the TIFF file at specified position.
        /// </summary>
        /// <param name="document">An annotation to be saved.</param>
        /// <param name="fileName">A target file name.</param>
        /// <param name="docIndex">A zero-based index of the image into which the document is saved.</param>
        /// <param name="rio">REPLACEABLE_IO for some IO target.</param>
        public static void Save(AnnotationDocument document, string fileName, int docIndex, IReplaceableIO rio)
        {
            Save(document, fileName, docIndex, false, rio);
         }

        /// <summary>
        /// Saves annotation document to the TIFF file at specified position.
        /// </summary>
        /// <param name="document">An annotation to be saved.</param>
        /// <param name="fileName">A target file name.</param>
        /// <param name="docIndex">A zero-based index of the image into which the document is saved.</param>
        /// <param name="insert">When save annotations allows you to create new image if it did not exists.</param>
        /// <param name="rio">REPLACEABLE_IO for some IO target.</param>
        public static void Save(AnnotationDocument document, string fileName, int docIndex, bool insert, IReplaceableIO rio)
        {
            Save(document, new PixStorageInformation(fileName, docIndex, PixFileType.TIFF, null, rio), insert);
         }

        /// <summary>
        /// Saves annotation document to the image in the image storage.
        /// </summary>
        /// <param name="document">An annotation to be saved.</param>
        /// <param name="storage">An image storage.</param>
        /// <param name="docIndex">A zero-based index of the image into which the document is saved.</param>
        public static void Save(AnnotationDocument document, PixImageStorage storage, int docIndex) 
        {
            Save(document, storage, docIndex, false);
        }

        /// <summary>
        /// Saves annotation document to the image in the image storage.
        /// </summary>
        /// <param name="document">An annotation to be saved.</param>
        /// <param name="storage">An image storage.</param>
        /// <param name="docIndex">A zero-based index of the image into which the document is saved.</param>
        /// <param name="insert">When save annotations allows you to create new image if it did not exists.</param>
        public static void Save(AnnotationDocument document, PixImageStorage storage, int docIndex, bool insert)
        {
            if (storage == null)
                throw new ArgumentNullException("storage");

            Save(document, new PixStorageInformation(storage.FileName,
                                                  docIndex,
                                                  storage.FileType,
                                                  null,
                                                  storage.RIO), insert);
        }

        /// <summary>
        /// Saves annotation document into the image with image index in annotation information.
        /// </summary>
        /// <param name="document"></param>
        public static void Save(AnnotationDocument document)
        {
            // The null check comes before the document's storage information is read.
            if (document == null)
                throw new ArgumentNullException("document");

            PixStorageInformation info = document.StorageInformation;
            if (info == null)
                throw new ArgumentException(resources.IncorrectStorageInformation);

            // The document's own storage information is used, and no page is ever inserted.
            Save(document, info, false);
        }

        /// <summary>
        /// Saves annotation document to the image with image index in specified annotation information.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="info"></param>
        public static void Save(AnnotationDocument document, PixStorageInformation info)
        {
            Save(document, info, false);
        }

        /// <summary>
        /// Saves annotation document to the image with image index in specified annotation information.
        /// </summary>
        /// <param name="document"></param>
        /// <param name="info"></param>
        /// <param name="insert">When saves annotations allows you to create new image if it did not exists.</param>
        public static void Save(AnnotationDocument document, PixStorageInformation info, bool insert)
        {
            if (document == null)
                throw new ArgumentNullException("document");

            // The format is checked before a driver is taken from the pool, so a rejected call
            // holds no driver.
            if (info.FileType != PixFileType.TIFF && info.FileType != PixFileType.PDF)
                throw new BadImageFormatException(PixLocalizer.Loc(resources.InvalidImageFormatForAnnotation));

            WriteFileDriver driver = DriversManager.DriversPool.GetDriver<WriteFileDriver>();

            try
            {
                driver.OpenFile(info.FileName, info.FileType, OpenFileMode.EDIT_ALLOWED, info.RIO);

                try
                {
                    // A page is inserted when the index equals the current count (3 pages, index 3
                    // appends a fourth) or whenever insert is true. Otherwise the existing page at
                    // that index receives the annotations.
                    if (driver.ImagesCount == info.PageNumber || insert)
                    {
                        driver.InsertEmptyPage(info.PageNumber);
                        // The new page gets the document's reference width, length and resolution.
                        ITag tag = new Tag<int>(TagId.ImageWidth, document.ReferencedImageSize.Width);
                        driver.IFTags.Page.Set(tag);
                        tag = new Tag<int>(TagId.ImageLength, document.ReferencedImageSize.Height);
                        driver.IFTags.Page.Set(tag);
                        tag = new Tag<Rational>(TagId.XResolution, document.ReferencedDpi.X);
                        driver.IFTags.Page.Set(tag);
                        tag = new Tag<Rational>(TagId.YResolution, document.ReferencedDpi.Y);
                        driver.IFTags.Page.Set(tag);
                    }

                    // The page is selected after any insertion, so the tag lands on the page at
                    // the requested index.
                    driver.PageNo = info.PageNumber;

                    ITag rectTag;
                    using (MemoryStream stream = new MemoryStream())
                    {
                        CommonAnnotationStorage.Save(document, stream,
                            new StreamingContext(StreamingContextStates.File, new AnnotationSerializationContext(info)));
                        // The custom tag is always written, so Load reads it back as Bintags even
                        // when it was first loaded from the classic tag.
                        rectTag = new Tag<byte>(TagId.PixTifAnnotationCustom, new System.Collections.Generic.List<byte>(stream.ToArray()));
                    }

                    driver.IFTags.Page.Set(rectTag);
                }
                finally
                {
                    driver.CloseFile();
                }
            }
            finally
            {
                DriversManager.DriversPool.ReleaseDriver(driver);
            }
        }
        #endregion
    }
}
