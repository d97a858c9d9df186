/*
 * Wraps one image file in two pooled driver pipes: a read pipe (ReadFileDriver to
 * ToPixImageDriver) that fills a PixImage from a page, and, when the file type is writable, a
 * write pipe (FromPixImageDriver to WriteFileDriver) that stores a PixImage into a page. The
 * static Load and Save methods build a short-lived instance under one shared static lock, run a
 * single pipe and dispose it again. Instances from Open or Create keep both pipes open until
 * Dispose. Append, Insert and Overwrite validate through the same checks as the static Save before
 * writing, while Move and Delete go straight to the write driver. Pipes are always opened
 * write-first, read-second, and closed together.
 */
using System;
using System.Collections.Generic;

using ZaldeRix.PixScan;

using ZaldeRix.PixImaging;

namespace ZaldeRix.PixImaging
{
	public class PixImageStorage : PixCore.DisposableObject
	{
		/// <summary>
		/// Both public Create overloads open with ReadWrite access, no sharing and
		/// OpenFileMode.ForceSingleImage, which the constructor passes on to the write driver as
		/// its open mode.
		/// </summary>
		public static PixImageStorage Create(string fileName, PixFileType fileType)
		{
			return Create(fileName, fileType, PixFileAccess.ReadWrite, PixFileShare.None, null);
		}
		public static PixImageStorage Create(string fileName, PixFileType fileType, PixCore.IReplaceableIO rio)
		{
			return Create(fileName, fileType, PixFileAccess.ReadWrite, PixFileShare.None, rio);
		}
		private static PixImageStorage Create(string fileName, PixFileType fileType, PixFileAccess accessMode, PixFileShare shareMode, PixCore.IReplaceableIO rio)
		{
			return new PixImageStorage(fileName, fileType, OpenFileMode.ForceSingleImage, accessMode, shareMode, rio);
		}

		/// <summary>
		/// Every Open overload defaults to ReadWrite access, PixFileShare.None and a null RIO;
		/// unlike Create, the file type is not given but read back from the file by the read
		/// driver.
		/// </summary>
		public static PixImageStorage Open(string fileName)
		{
			return Open(fileName, PixFileAccess.ReadWrite, PixFileShare.None, null);
		}
		public static PixImageStorage Open(string fileName, PixCore.IReplaceableIO rio)
		{
			return Open(fileName, PixFileAccess.ReadWrite, PixFileShare.None, rio);
		}
		public static PixImageStorage Open(string fileName, PixFileAccess accessMode)
		{
			return Open(fileName, accessMode, PixFileShare.None, null);
		}
		public static PixImageStorage Open(string fileName, PixFileAccess accessMode, PixCore.IReplaceableIO rio)
		{
			return Open(fileName, accessMode, PixFileShare.None, rio);
		}
		public static PixImageStorage Open(string fileName, PixFileAccess accessMode, PixFileShare shareMode)
		{
			return Open(fileName, accessMode, shareMode, null);
		}
		public static PixImageStorage Open(string fileName, PixFileAccess accessMode, PixFileShare shareMode, PixCore.IReplaceableIO rio)
		{
			return new PixImageStorage(fileName, accessMode, shareMode, rio);
		}

		/// <summary>
		/// Each get builds a new SupportedFormatsInformation; the flag is true here and false in
		/// SupportedWriteFormats, and the validation helpers below read the write set on every
		/// call.
		/// </summary>
		public static SupportedFormatsInformation SupportedReadFormats
		{
			get
			{
				return new SupportedFormatsInformation(true);
			}
		}


		public static SupportedFormatsInformation SupportedWriteFormats
		{
			get
			{
				return new SupportedFormatsInformation(false);
			}
		}


		/// <summary>
		/// Opens with ReadWrite access by default, even though it only counts images.
		/// </summary>
		public static int GetImagesCount(string fileName)
		{
			return GetImagesCount(fileName, PixFileAccess.ReadWrite, null);
		}
		public static int GetImagesCount(string fileName, PixCore.IReplaceableIO rio)
		{
			return GetImagesCount(fileName, PixFileAccess.ReadWrite, rio);
		}
		public static int GetImagesCount(string fileName, PixFileAccess accessMode, PixCore.IReplaceableIO rio)
		{
			if (fileName == null)
				throw new System.ArgumentNullException("fileName");

			// The driver is borrowed from the shared pool; the finally block closes it and hands
			// it back even when OpenFile throws, so a failed open never leaks a pooled driver.
			ReadFileDriver drv = DriversManager.DriversPool.GetDriver<ReadFileDriver>();
			try
			{
				drv.OpenFile(fileName, accessMode, rio);
				return drv.ImagesCount;
			}
			finally
			{
				drv.CloseFile();
				DriversManager.DriversPool.ReleaseDriver(drv);
			}
		}


		/// <summary>
		/// Builds storage information without loading pixels; both compression settings carry the
		/// driver's compression, but only the second keeps the driver's color format while the
		/// first has ColorFormat.Empty.
		/// </summary>
		public static PixStorageInformation LoadSettingsFromFile(string fileName, int pageNumber, PixCore.IReplaceableIO rio)
		{
			ReadFileDriver drv = DriversManager.DriversPool.GetDriver<ReadFileDriver>();
			try
			{
				// PageNo is assigned before FileType, Compression and ColorFormat are read for the
				// new information object.
				drv.OpenFile(fileName, rio); drv.PageNo = pageNumber;
				return new PixStorageInformation(fileName, pageNumber, drv.FileType, new PixCompressionSettings(ColorFormat.Empty, drv.Compression), new PixCompressionSettings(drv.ColorFormat, drv.Compression), rio);
			}
			finally
			{
				drv.CloseFile();
				DriversManager.DriversPool.ReleaseDriver(drv);
			}
		}


		/// <summary>
		/// Only the file name, page number and RIO of the information are used; its compression
		/// settings play no part in loading.
		/// </summary>
		public static void Load(PixImage targetImage, PixStorageInformation information)
		{
			Load(targetImage, information.FileName, information.PageNumber, information.RIO);
		}


		/// <summary>
		/// Loads page 0 with no replaceable IO.
		/// </summary>
		public static void Load(PixImage targetImage, string fileName)
		{
			Load(targetImage, fileName, 0, null);
		}


		public static void Load(PixImage targetImage, string fileName, PixCore.IReplaceableIO rio)
		{
			Load(targetImage, fileName, 0, rio);
		}


		public static void Load(PixImage targetImage, string fileName, int pageNumber)
		{
			Load(targetImage, fileName, pageNumber, null);
		}


		/// <summary>
		/// Both arguments are null-checked here, before RunLoadWorkflow is entered; the actual
		/// reading is deferred into the LoadImpl delegate.
		/// </summary>
		public static void Load(PixImage targetImage, string fileName, int pageNumber, PixCore.IReplaceableIO rio)
		{
			if (targetImage == null)
				throw new ArgumentNullException("targetImage");

			if (fileName == null)
				throw new ArgumentNullException("fileName");

			targetImage.RunLoadWorkflow(() => LoadImpl(targetImage, fileName, pageNumber, rio), null);
		}


		/// <summary>
		/// Holds m_StaticLock so this load and any static Save on any file run one at a time; the
		/// temporary storage is opened with Read access and its using block returns its pooled
		/// drivers.
		/// </summary>
		internal static void LoadImpl(PixImage targetImage, string fileName, int pageNumber, PixCore.IReplaceableIO rio)
		{
			lock (m_StaticLock)
			{
				using (PixImageStorage storage = new PixImageStorage(fileName, PixFileAccess.Read, PixFileShare.None, rio))
					storage.LoadImage(targetImage, pageNumber);
			}
		}


		/// <summary>
		/// insertMode and openFileMode come in the opposite order from the full overload and are
		/// swapped back when forwarded.
		/// </summary>
		public static PixImage Save(PixImage image, PixStorageInformation information, PageInsertMode insertMode, OpenFileMode openFileMode)
		{
			return Save(image, information.FileType, information.FileName, information.PageNumber,
				information.CompressionSettings, openFileMode, insertMode, information.RIO);
		}

		/// <summary>
		/// Saves to page 0 with PageInsertMode.Default and no replaceable IO.
		/// </summary>
		public static PixImage Save(PixImage image, PixFileType fileType, string fileName, PixCompressionSettings settings, OpenFileMode openFileMode)
		{
			return Save(image, fileType, fileName, 0, settings, openFileMode, PageInsertMode.Default, null);
		}
		public static PixImage Save(PixImage image, PixFileType fileType, string fileName, PixCompressionSettings settings, OpenFileMode openFileMode, PixCore.IReplaceableIO rio)
		{
			return Save(image, fileType, fileName, 0, settings, openFileMode, PageInsertMode.Default, rio);
		}
		public static PixImage Save(PixImage image, PixFileType fileType, string fileName, int pageNumber, PixCompressionSettings settings, OpenFileMode openFileMode)
		{
			return Save(image, fileType, fileName, pageNumber, settings, openFileMode, PageInsertMode.Default, null);
		}
		public static PixImage Save(PixImage image, PixFileType fileType, string fileName, int pageNumber, PixCompressionSettings settings, OpenFileMode openFileMode, PixCore.IReplaceableIO rio)
		{
			return Save(image, fileType, fileName, pageNumber, settings, openFileMode, PageInsertMode.Default, rio);
		}
		public static PixImage Save(PixImage image, PixFileType fileType, string fileName, int pageNumber, PixCompressionSettings settings, OpenFileMode openFileMode, PageInsertMode insertMode)
		{
			return Save(image, fileType, fileName, pageNumber, settings, openFileMode, insertMode, null);
		}
		/// <summary>
		/// Validation and settings resolution run before the lock; inside it a storage is created
		/// with the caller's openFileMode, so the write pipe opens with that mode. The returned
		/// PixImage is new and holds only StorageInformation for the written page.
		/// </summary>
		public static PixImage Save(PixImage image, PixFileType fileType, string fileName, int pageNumber, PixCompressionSettings settings, OpenFileMode openFileMode, PageInsertMode insertMode, PixCore.IReplaceableIO rio)
		{
			CheckSaveParameters(image, fileType, fileName, pageNumber, insertMode, openFileMode);

			ColorFormat cf; PixCompression cmp;
			CheckCompressionSettings(image, fileType, settings, out cf, out cmp);

			lock (m_StaticLock)
			{
				using (PixImageStorage storage = new PixImageStorage(fileName, fileType, openFileMode, PixFileAccess.ReadWrite, PixFileShare.None, rio))
					return storage.UnsafeSaveImage(image, pageNumber, new PixCompressionSettings(cf, cmp, settings.CompressionTags), insertMode);
			}
		}


		/// <summary>
		/// Resolves the color format and compression to write. If either is left open (empty color
		/// format or CMP_DEFAULT), the pair is approximated for the file type; otherwise the
		/// explicit pair must pass CheckFormat or PixInvalidFileFormatException is thrown.
		/// </summary>
		private static void CheckCompressionSettings(PixImage image, PixFileType fileType, PixCompressionSettings settings,
										out ColorFormat colorFormat, out PixCompression compression)
		{
			if (settings == null)
				throw new System.ArgumentNullException("settings");

			colorFormat = settings.ColorFormat;
			compression = settings.Compression;

			// Example: an empty color format with CMP_JPEG_PROGRESSIVE still takes this branch,
			// and ApproximateSaveSettings may return a different compression as well as a color
			// format.
			if (settings.ColorFormat.IsEmpty || settings.Compression == PixCompression.CMP_DEFAULT)
			{
				ColorFormat cf = settings.ColorFormat;
				// An empty color format falls back to the original color format of the file the
				// image was loaded from, and to the image's own format only when it has no
				// StorageInformation.
				if (cf.IsEmpty)
					cf = (image.StorageInformation != null) ? image.StorageInformation.OriginalCompressionSettings.ColorFormat : image.ColorFormat;

				WriteFileDriver.ApproximateSaveSettings(fileType, cf, settings.Compression, out colorFormat, out compression);

				if (PixScanTracer.Trace.Enabled())
					PixScanTracer.Trace.Info("SaveSettings values: color format {0}, compression {1}", image.ColorFormat, settings.Compression);

				if (PixScanTracer.Trace.Enabled())
					PixScanTracer.Trace.Info("Approximated values: color format {0}, compression {1}", colorFormat, compression);
			}
			else
			{
				if (!WriteFileDriver.CheckFormat(fileType, settings.ColorFormat, settings.Compression))
					throw new PixInvalidFileFormatException(fileType, settings.ColorFormat, settings.Compression);
			}
		}


		/// <summary>
		/// Checks run in a fixed order: null image, invalid type, null name, zero width or height,
		/// negative page, unknown write type, then open-mode and insert-mode features.
		/// </summary>
		private static void CheckSaveParameters(PixImage image, PixFileType fileType, string fileName, int pageNumber, PageInsertMode insertMode, OpenFileMode openFileMode)
		{
			if (image == null)
				throw new System.ArgumentNullException("image");

			if (fileType == PixFileType.FILETYPE_INVALID)
				throw new PixCore.PixException(resources.InvalidFileType);

			if (fileName == null)
				throw new System.ArgumentNullException("fileName");

			if (image.Width == 0 || image.Height == 0)
				throw new PixCore.PixException(resources.InvalidImageSize);

			if (pageNumber < 0)
				throw new PixCore.PixException(resources.IncorrectPageIndex);

			// CheckWriteFileType throws for a type missing from the write formats, which also
			// guarantees that CheckFormatFeatures below can index the dictionary directly.
			bool isMultipadeFormat = CheckWriteFileType(fileType).IsMultipage;
			// A single-page format accepts only OpenFileMode.ForceSingleImage; any other open mode
			// throws PixFeatureNotSupportedByFormatException.
			if (!isMultipadeFormat && openFileMode != OpenFileMode.ForceSingleImage)
				throw new PixFeatureNotSupportedByFormatException(openFileMode);

			switch (insertMode)
			{
				case PageInsertMode.Append:
					CheckFormatFeatures(fileType, Packaging.FormatFeatures.Multipage);
					break;
				case PageInsertMode.Insert:
					// Both bits are required: a format that lists Multipage but not InsertPage
					// gives a masked value of just Multipage, which differs from the mask and
					// throws.
					CheckFormatFeatures(fileType, Packaging.FormatFeatures.Multipage | Packaging.FormatFeatures.InsertPage);
					break;
				case PageInsertMode.Default:
					// Overwriting in place is checked only for multipage files not forced to a
					// single image; a single-page save replaces the whole file instead.
					if (isMultipadeFormat && OpenFileMode.ForceSingleImage != openFileMode)
						CheckFormatFeatures(fileType, Packaging.FormatFeatures.ReplacePage);
					break;
			}
		}


		/// <summary>
		/// Throws with ColorFormat.Empty and CMP_NOCOMPRESSION in the exception, as no color or
		/// compression is known at this point.
		/// </summary>
		private static Packaging CheckWriteFileType(PixFileType fileType)
		{
			Packaging pgPack;
			if (!SupportedWriteFormats.FileTypes.TryGetValue(fileType, out pgPack))
				throw new PixInvalidFileFormatException(fileType, ColorFormat.Empty, PixCompression.CMP_NOCOMPRESSION);

			return pgPack;
		}


		/// <summary>
		/// Every bit in checkFeature must be present in the format's features; one missing bit is
		/// enough to throw.
		/// </summary>
		private static void CheckFormatFeatures(PixFileType fileType, Packaging.FormatFeatures checkFeature)
		{
			if ((SupportedWriteFormats.FileTypes[fileType].Features & checkFeature) != checkFeature)
				throw new PixFeatureNotSupportedByFormatException(fileType, checkFeature);
		}


		/// <summary>
		/// The page number 0 passed on is not used, because UnsafeSaveImage sets the page to the
		/// current ImagesCount for Append.
		/// </summary>
		public PixImage Append(PixImage image, PixCompressionSettings saveSettings)
		{
			return SaveImage(image, 0, saveSettings, PageInsertMode.Append);
		}


		public PixImage Insert(PixImage image, int index, PixCompressionSettings saveSettings)
		{
			return SaveImage(image, index, saveSettings, PageInsertMode.Insert);
		}


		/// <summary>
		/// Overwrite is PageInsertMode.Default, so on a single-page format SaveImage reopens the
		/// file as a single image.
		/// </summary>
		public PixImage Overwrite(PixImage image, int index, PixCompressionSettings saveSettings)
		{
			return SaveImage(image, index, saveSettings, PageInsertMode.Default);
		}


		public void Move(int index, int position)
		{
			Move(index, index, position);
		}


		/// <summary>
		/// Writes through the write driver directly, with no access-mode check; it needs a write
		/// pipe, which is opened only for file types in SupportedWriteFormats.
		/// </summary>
		public void Move(int startRange, int endRange, int position)
		{
			m_WritePipe.Target.MovePages(startRange, endRange, position);
		}


		public void Delete(int index)
		{
			Delete(index, index);
		}


		/// <summary>
		/// A single page is deleted as the range from index to index.
		/// </summary>
		public void Delete(int startRange, int endRange)
		{
			m_WritePipe.Target.DeletePages(startRange, endRange);
		}


		/// <summary>
		/// Same as Dispose; the instance cannot be used afterwards.
		/// </summary>
		public void CloseFile()
		{
			Dispose();
		}


		public string FileName
		{
			get { return m_FileName; }
		}

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly string m_FileName;


		public PixFileType FileType
		{
			get { return m_FileType; }
		}

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly PixFileType m_FileType;


		public PixCore.IReplaceableIO RIO
		{
			get { return m_RIO; }
		}

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly PixCore.IReplaceableIO m_RIO;


		public PagesCollection Images
		{
			get { return m_Images; }
		}

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly PagesCollection m_Images;


		/// <summary>
		/// Created on first access with the storage's file name, type, access, share mode and RIO;
		/// Dispose releases it only if it was ever created.
		/// </summary>
		public PixDocumentTags DocTags
		{
			get
			{
				if (m_DocTags == null)
					m_DocTags = new PixDocumentTags(m_FileName, m_FileType, m_AccessMode, m_ShareMode, m_RIO);

				return m_DocTags;
			}
		}

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private PixDocumentTags m_DocTags;


		public ImagesTagsCollection ImagesTags
		{
			get { return m_ImagesTags; }
		}

		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private readonly ImagesTagsCollection m_ImagesTags;


		/// <summary>
		/// Reads WriteFileDriver.SupportedFileTypes rather than SupportedWriteFormats, and yields
		/// the enum's default value when the type is missing or its packaging is null.
		/// </summary>
		public Packaging.FormatFeatures FormatFeatures
		{
			get
			{
				Packaging pckg; 
				if (WriteFileDriver.SupportedFileTypes.TryGetValue(m_FileType, out pckg) && pckg != null)
				{
					return pckg.Features;
				}
				else
				{
					return default(Packaging.FormatFeatures);
				}
			}
		}

		/// <summary>
		/// Shared by all instances; only LoadImpl and the static Save take it, so the instance
		/// methods do not serialize on it.
		/// </summary>
		[System.Diagnostics.DebuggerBrowsable(System.Diagnostics.DebuggerBrowsableState.Never)]
		private static readonly object m_StaticLock = new object();


		#region Pipes

		/// <summary>
		/// The page is selected and the target image attached before Run; the storage information
		/// is taken from the source driver after the page is set.
		/// </summary>
		private void LoadImage(PixImage targetImage, int pageNumber)
		{
			if (PixScanTracer.Trace.Enabled())
				PixScanTracer.Trace.Info("Load PixImage from {0} with page number {1}", m_ReadPipe.Source.FileName, pageNumber);

			m_ReadPipe.Source.PageNo = pageNumber;
			m_ReadPipe.Target.PixImage = targetImage;
			
			PixStorageInformation st = new PixStorageInformation(
													m_ReadPipe.Source.FileName,
													pageNumber,
													m_ReadPipe.Source.FileType,
													new PixCompressionSettings(ColorFormat.Empty, m_ReadPipe.Source.Compression),
													new PixCompressionSettings(m_ReadPipe.Source.ColorFormat, m_ReadPipe.Source.Compression), 
													m_ReadPipe.Source.RIO);

			m_ReadPipe.Run();
			// The target image is detached after the run, and StorageInformation is assigned only
			// once Run has returned.
			m_ReadPipe.Target.PixImage = null;

			targetImage.StorageInformation = st;
		}


		/// <summary>
		/// Only storages opened with ReadWrite access can save; any other access throws
		/// InvalidAccessRights before validation.
		/// </summary>
		private PixImage SaveImage(PixImage image, int pageNumber, PixCompressionSettings settings, PageInsertMode insertMode)
		{
			if (PixFileAccess.ReadWrite != m_AccessMode)
				throw new PixCore.PixException(resources.InvalidAccessRights);

			// Example: a single-page type with Overwrite gives forceSingle = true; a multipage
			// type, or Append and Insert on any type, gives false and keeps the original open
			// mode.
			bool forceSingle = !m_IsMultipage && insertMode == PageInsertMode.Default;

			// Validation runs before any reopen, against the storage's own file type and the open
			// mode the save will use.
			CheckSaveParameters(image, m_FileType, m_FileName, pageNumber, insertMode, forceSingle ? OpenFileMode.ForceSingleImage : m_OpenFileMode);

			ColorFormat cf; PixCompression cmp;
			CheckCompressionSettings(image, m_FileType, settings, out cf, out cmp);

			//
			// for not-multipage formats defaul insert mode should be delete all pages from
			// the existing image and save only the new image
			if (forceSingle)
				ReopenPipes(OpenFileMode.ForceSingleImage);

			// Uses the resolved color format and compression but keeps the caller's compression
			// tags.
			PixCompressionSettings input = new PixCompressionSettings(cf, cmp, settings.CompressionTags);
			return UnsafeSaveImage(image, pageNumber, input, insertMode);
		}


		/// <summary>
		/// Does no validation of its own; static Save and SaveImage check the parameters before
		/// calling it. Holding the image's SyncRoot during the run stops other users of that lock
		/// from changing the image while it is written.
		/// </summary>
		private PixImage UnsafeSaveImage(PixImage image, int pageNumber, PixCompressionSettings settings, PageInsertMode insertMode)
		{
			if (PixScanTracer.Trace.Enabled())
				PixScanTracer.Trace.Info("Save PixImage to {0} with page number {1}", m_FileName, pageNumber);

			lock (image.SyncRoot)
			{				
				m_WritePipe.Source.PixImage = image;
				m_WritePipe.Target.InsertMode = insertMode;
				
				// Append ignores pageNumber and targets the current image count: with 3 pages the
				// new image goes to page 3.
				m_WritePipe.Target.PageNo = insertMode == PageInsertMode.Append ? m_WritePipe.Target.ImagesCount : pageNumber;
				m_WritePipe.Target.ColorFormat = settings.ColorFormat;
				m_WritePipe.Target.Compression.Value = settings.Compression;

				m_WritePipe.Run(ConstructCompressionPipe(settings.CompressionTags, image.StorageInformation), settings.CompressionTags);
				PixImage output = new PixImage();
				// The page number is read back from the write driver after the run, not taken from
				// the argument.
				output.StorageInformation = new PixStorageInformation(m_FileName, m_WritePipe.Target.PageNo, m_FileType, settings, m_RIO);
				
				if (PixScanTracer.Trace.Enabled())
					PixScanTracer.Trace.Info("Finish image saving process");

				return output;
			}
		}


		/// <summary>
		/// It is quite a dirty hack. In fact, this method implements feature that should be implemented
		/// inside the pipes and packaging system. For now, I hope this is proper place to detect and
		/// construct special compression pipe starting from the current compression.
		/// </summary>
		private Pipe ConstructCompressionPipe(IEnumerable<PixCore.ITag> compressionTags, PixStorageInformation sourceStorage)
		{
			// A compression pipe from AutoPipeBuilder, when found, is used as is; the JPEG branch
			// below runs only when none was found.
			Pipe compressionPipe = AutoPipeBuilder.GetCompressionPipe(m_WritePipe.Source, m_WritePipe.Target.OutputTags);

			if (compressionPipe == null)
			{
				if (m_WritePipe.Target.Compression.Value == PixCompression.CMP_JPEG_PROGRESSIVE
				|| m_WritePipe.Target.Compression.Value == PixCompression.CMP_JPEG_INTERLEAVED)
				{
					foreach (PixCore.ITag tag in compressionTags)
					{
						// All three conditions must hold: the caller passes a JPEG quality tag,
						// the image has StorageInformation, and that stored compression is
						// progressive or interleaved JPEG.
						if ((PixCore.TagId)TagValues.PIXTAG_JPEGQ == tag.TagId && sourceStorage != null)
						{
							if (sourceStorage.CompressionSettings.Compression == PixCompression.CMP_JPEG_PROGRESSIVE
							|| sourceStorage.CompressionSettings.Compression == PixCompression.CMP_JPEG_INTERLEAVED)
							{
								// The RAS2JPG driver gets the ",7" argument only when the target
								// compression is progressive JPEG.
								compressionPipe = new Pipe(new DriverWrapper(m_WritePipe.Target.Compression.Value == PixCompression.CMP_JPEG_PROGRESSIVE ? "RAS2JPG,7" : "RAS2JPG"));
								// Tags the source as CMP_RASTER; Run then puts the source before
								// RAS2JPG, so data flows source, RAS2JPG, target.
								m_WritePipe.Source.SetTag(new PixCore.Tag<PixCompression>((PixCore.TagId)TagValues.PIXTAG_COMPRESSION, PixCompression.CMP_RASTER));
							}
						}
					}
				}
			}

			return compressionPipe;
		}

		#endregion

		/// <summary>
		/// The read pipe is opened first to learn the file type; a write pipe is added only when
		/// that type is writable. Any failure closes whatever was opened before rethrowing, and the
		/// open mode is always OverwriteWhenNeeded.
		/// </summary>
		private PixImageStorage(string fileName, PixFileAccess accessMode, PixFileShare shareMode, PixCore.IReplaceableIO rio)
		{
			if (fileName == null)
				throw new ArgumentNullException("fileName");

			m_FileName = fileName;
			m_AccessMode = accessMode;
			m_ShareMode = shareMode;
			m_RIO = rio;
			m_OpenFileMode = OpenFileMode.OverwriteWhenNeeded;

			try
			{
				OpenReadPipe();
				m_FileType = m_ReadPipe.Source.FileType;

				if (SupportedWriteFormats.FileTypes.ContainsKey(m_FileType))
					OpenWritePipe();
			}
			catch (Exception)
			{
				ClosePipes();
				throw;
			}


			// Runs only after both pipes opened; the multipage flag comes from the read formats
			// here, not from the write formats as in the other constructor.
			m_IsMultipage = SupportedReadFormats.FileTypes[m_FileType].IsMultipage;
			m_Images = new PagesCollection(m_FileName, m_AccessMode, m_RIO);
			m_ImagesTags = new ImagesTagsCollection(m_FileName, m_FileType, m_AccessMode, m_ShareMode, m_RIO);
		}


		/// <summary>
		/// The file type is validated as writable before any pipe is opened, so an unsupported type
		/// throws without touching the file.
		/// </summary>
		private PixImageStorage(string fileName, PixFileType fileType, OpenFileMode openMode, 
								PixFileAccess accessMode, PixFileShare shareMode, PixCore.IReplaceableIO rio)
		{
			if (fileName == null)
				throw new ArgumentNullException("fileName");

			if (fileType == PixFileType.FILETYPE_INVALID)
				throw new PixCore.PixException(resources.InvalidFileType);

			m_IsMultipage = CheckWriteFileType(fileType).IsMultipage;

			m_FileName = fileName;
			m_FileType = fileType;
			m_OpenFileMode = openMode;
			m_AccessMode = accessMode;
			m_ShareMode = shareMode;
			m_RIO = rio;

			m_Images = new PagesCollection(m_FileName, m_AccessMode, m_RIO);
			m_ImagesTags = new ImagesTagsCollection(m_FileName, m_FileType, m_AccessMode, m_ShareMode, m_RIO);

			try
			{
				// The write pipe opens first with openMode; the read pipe that follows uses
				// OpenFileMode.NeverGenerate, the same order ReopenPipes uses.
				OpenWritePipe();
				OpenReadPipe();
			}
			catch (Exception)
			{
				ClosePipes();
				throw;
			}
		}


		#region DisposableObject Members

		/// <summary>
		/// base.Dispose runs in finally, so it is reached even when disposing a tags collection or
		/// a pipe throws.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					if (m_DocTags != null)
						m_DocTags.Dispose();

					if (m_ImagesTags != null)
						m_ImagesTags.Dispose();

					ClosePipes();
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		#endregion


		internal List<Bookmark> GetBookmarks()
		{
			return m_ReadPipe.Source.GetBookmarks();
		}


		/// <summary>
		/// Bookmarks are silently ignored when the storage has no write pipe.
		/// </summary>
		internal void SetBookmarks(List<Bookmark> bookmarks)
		{
			if (m_WritePipe != null)
				m_WritePipe.Target.SetBookmarks(bookmarks);
		}


		private void OpenReadPipe()
		{
			// The wrapper is stored before OpenFile is called, so a failed open leaves it in the
			// field where ClosePipes can still release its pooled drivers.
			m_ReadPipe = new PipeWrapper<ReadFileDriver, ToPixImageDriver>();
			m_ReadPipe.Source.OpenFile(m_FileName, OpenFileMode.NeverGenerate, m_AccessMode, m_ShareMode, m_RIO);
		}


		private void OpenWritePipe()
		{
			OpenWritePipe(m_OpenFileMode);
		}


		private void OpenWritePipe(OpenFileMode openMode)
		{
			m_WritePipe = new PipeWrapper<FromPixImageDriver, WriteFileDriver>();
			m_WritePipe.Target.OpenFile(m_FileName, m_FileType, openMode, m_AccessMode, m_ShareMode, m_RIO);
		}


		/// <summary>
		/// Null checks let this run during partial construction and more than once; clearing the
		/// fields makes repeat calls do nothing.
		/// </summary>
		private void ClosePipes()
		{
			if (m_ReadPipe != null)
			{
				m_ReadPipe.Dispose();
				m_ReadPipe = null;
			}
			if (m_WritePipe != null)
			{
				m_WritePipe.Dispose();
				m_WritePipe = null;
			}
		}


		/// <summary>
		/// Both pipes are closed before reopening, since OpenReadPipe and OpenWritePipe overwrite
		/// their fields without releasing the previous wrappers.
		/// </summary>
		private void ReopenPipes(OpenFileMode openMode)
		{
			ClosePipes();
			OpenWritePipe(openMode);
			OpenReadPipe();
		}


		private PipeWrapper<ReadFileDriver, ToPixImageDriver> m_ReadPipe;
		private PipeWrapper<FromPixImageDriver, WriteFileDriver> m_WritePipe;
		/// <summary>
		/// m_ReadPipe and m_WritePipe are not readonly because ReopenPipes replaces them;
		/// m_WritePipe stays null for types outside the write formats.
		/// </summary>
		private readonly OpenFileMode m_OpenFileMode;
		private readonly PixFileAccess m_AccessMode;
		private readonly PixFileShare m_ShareMode;
		private readonly bool m_IsMultipage;


		/// <summary>
		/// Owns two drivers borrowed from the pool at construction; they are linked into a Pipe
		/// only during Run, and Dispose closes file drivers and returns both to the pool.
		/// </summary>
		private class PipeWrapper<TSource, TDestination> : IDisposable
			where TSource : DriverWrapper, new()
			where TDestination : DriverWrapper, new()
		{
			public PipeWrapper()
			{
				m_SourceDriver = DriversManager.DriversPool.GetDriver<TSource>();
				m_DestinationDriver = DriversManager.DriversPool.GetDriver<TDestination>();
			}


			public TSource Source
			{
				get { return m_SourceDriver; }
			}


			public TDestination Target
			{
				get { return m_DestinationDriver; }
			}


			public void Run()
			{
				Run(null, null);
			}


			public void Run(Pipe compressionPipe, IEnumerable<PixCore.ITag> compressionTags)
			{
				// Without a compression pipe a new Pipe starts from the source driver; with one,
				// the source is inserted at its head and the destination after its tail, and
				// compression tags are set on the head.
				using (Pipe pipe = compressionPipe ?? new Pipe(m_SourceDriver))
				{
					try
					{
						if (compressionPipe != null)
							pipe.Insert(null, m_SourceDriver);

						pipe.Insert(pipe.FindTail(), m_DestinationDriver);

						if (compressionTags != null)
						{
							foreach (PixCore.ITag tag in compressionTags)
								pipe.Head.SetTag(tag);
						}

						pipe.Run();
					}
					finally
					{
						// Both drivers are removed from the Pipe in finally, before it is
						// disposed, so they stay with the wrapper for later runs and for Dispose.
						pipe.Remove(m_SourceDriver);
						pipe.Remove(m_DestinationDriver);
					}
				}
			}


			#region IDisposable Members

			public void Dispose()
			{
				CloseFileDriver(m_SourceDriver);
				CloseFileDriver(m_DestinationDriver);

				DriversManager.DriversPool.ReleaseDriver(m_SourceDriver);
				DriversManager.DriversPool.ReleaseDriver(m_DestinationDriver);
			}

			#endregion


			private static void CloseFileDriver(DriverWrapper drv)
			{
				// Only drivers that are FileDriver instances get CloseFile; any other driver is
				// just returned to the pool.
				FileDriver fileDrv = drv as FileDriver;
				if (null != fileDrv)
					fileDrv.CloseFile();
			}


			private readonly TSource m_SourceDriver;
			private readonly TDestination m_DestinationDriver;
		}
	}
}
