using System;
using System.Collections.Generic;
using System.Linq;
using ZaldeRix.PixCore;
using ZaldeRix.Drivers;

// Suppress warnings for obsolete methods
#pragma warning disable 0618

namespace ZaldeRix.PixScan {
	/// <summary>
	/// Represents class for writing image information to image file or to buffer 
	/// </summary>
	/// <remarks>See <see cref="FileDriver">FileDriver class</see> for more information</remarks>
	public class WriteFileDriver : FileDriver {
		private static readonly PixFileType[] m_MoveSupportedTypes = { PixFileType.Tiff, PixFileType.IF_BMP, PixFileType.IF_PDF, PixFileType.IF_XPS };

		#region Public Constructors
		/// <summary>
		/// Initializes a new instance of the <see cref="WriteFileDriver"/> class
		/// </summary>
		/// <remarks>The driver functionality is based on the native driver PIXFPACK</remarks>
		public WriteFileDriver() : base("PIXFPACK") { }
		#endregion

		#region Public Properties
		/// <summary>
		/// Allows to setup tag attribute to image file or to current page
		/// </summary>
		/// <remarks>For more information see <see cref="FileDriver.ImageFileTags{IFTagsFullAccessor}"/></remarks>
		public ImageFileTags<IFTagsFullAccessor> IFTags {
			get {
				CheckFileOpened();
				return new ImageFileTags<IFTagsFullAccessor>(this);
			}
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Associate WriteFileDriver with image file
		/// </summary>
		/// <remarks>After call <b>WriteFileDriver</b> instant read data from file or write it to the file</remarks>
		/// <param name="fileName"> The name of the image file</param>
		/// <param name="fileType">Image file type in file. Only full types supported.
		/// For easy identification of the correct image file type and image data using
		/// FileDriverFactory use <see cref="FileDriverFactory.RecognizedImageType"/> method</param>
		/// <param name="openMode">Mode for open of the image file</param>
		/// <param name="accessMode">How access to the image file</param>
		/// <param name="shareMode">How share open image file with another process</param>
		/// <param name="rio">Replaceable IO information</param>
		/// <exception cref="PixException">Can be raised from this method</exception>
		public void OpenFile(string fileName, PixFileType fileType, OpenFileMode openMode, PixFileAccess accessMode, PixFileShare shareMode, IReplaceableIO rio) {
			CheckDisposed();
			// Any file still open is closed first, so one instance never holds two native files.
			CloseFile();
			Packaging packaging;
			if (!SupportedFileTypes.TryGetValue(fileType, out packaging))
				throw new PixInvalidFileFormatException(fileType, ColorFormat.Empty, PixCompression.Unknown);

			try {
				// The insert mode is checked against the new file's features before the native
				// driver exists. In that state SetIfInsertMode does not recompute PageNo.
				PixIFDriver.PixInsertMode mode = ConvertInsertMode(InsertMode, packaging.Features);
				SetTag(new Tag<PixIFDriver.PixInsertMode>(PixTag.PD_INSERT_MODE, mode));
				SetIfInsertMode(mode);
				// The native page number is reset so that a value left over from the previous file
				// is not applied to the new one.
				SetIfPageNumber(0);		// We shoud reset IF_PAGE_NO tag, beacause we create new file, and if there is 
										// previous value in our driver, that might cause unexpected behavior!
				SetTag(new TagString(PixTag.IFILE_NAME, fileName));
				m_IfDriver = PixIFManager.Instance.GetWriteFileDriver(fileName, fileType, openMode, accessMode, shareMode, rio);
				// This must run after GetWriteFileDriver succeeds, because m_IfDriver is still
				// null before that point.
				m_IfDriver.SetupWriteFileDriver(IsisDriver.Driver);
				PageNo = 0;
			} catch (PixException ex) {
				if (PixScanTracer.Trace.Enabled()) {
					PixScanTracer.Trace.Error("Can't open {0}. Error: {1}", fileName, ex.Message);
				}
				// If the native driver was created, its RIO is used to close the file. Otherwise
				// the caller's rio is used, so a partial open is still released.
				PixIFManager.Instance.CloseFile(fileName, false, m_IfDriver == null ? rio : m_IfDriver.RIO);
				m_IfDriver = null;
				throw;
			}
		}

		/// <summary>
		/// Associate WriteFileDriver with image file
		/// </summary>
		/// <remarks>After call <b>WriteFileDriver</b> instant read data from file or write it to the file. Method closes file later
		/// than writing to the this file was finished.</remarks>
		/// <param name="fileName"> The name of the image file</param>
		/// <param name="fileType">Image file type in file. Only full types supported.
		/// For easy identification of the correct image file type and image data using
		/// FileDriverFactory use <see cref="FileDriverFactory.RecognizedImageType"/> method</param>
		/// <param name="openMode">Mode for open of the image file</param>
		/// <param name="accessMode">How access to the image file</param>
		/// <param name="shareMode">How share open image file with another process</param>
		/// <exception cref="PixException">Can be raised from this method</exception>
		public void OpenFile(string fileName, PixFileType fileType, OpenFileMode openMode, PixFileAccess accessMode, PixFileShare shareMode) {
			OpenFile(fileName, fileType, openMode, accessMode, shareMode, null);
		}

		/// <summary>
		/// Associate WriteFileDriver with image file
		/// </summary>
		/// <remarks>After call <b>WriteFileDriver</b> instant read data from file or write it to the file</remarks>
		/// <param name="fileName"> The name of the image file</param>
		/// <param name="fileType">Image file type in file. Only full types supported.
		/// For easy identification of the correct image file type and image data using
		/// FileDriverFactory use <see cref="FileDriverFactory.RecognizedImageType"/> method</param>
		/// <param name="openMode">Mode for open of the image file</param>
		/// <param name="accessMode">How access to the image file</param>
		/// <param name="rio">Replaceable IO information</param>
		/// <exception cref="PixException">Can be raised from this method</exception>
		public void OpenFile(string fileName, PixFileType fileType, OpenFileMode openMode, PixFileAccess accessMode, IReplaceableIO rio) {
			OpenFile(fileName, fileType, openMode, accessMode, PixFileShare.Read, rio);
		}

		/// <summary>
		/// Associate WriteFileDriver with image file
		/// </summary>
		/// <remarks>After call <b>WriteFileDriver</b> instant read data from file or write it to the file</remarks>
		/// <param name="fileName"> The name of the image file</param>
		/// <param name="fileType">Image file type in file. Only full types supported.
		/// For easy identification of the correct image file type and image data using
		/// FileDriverFactory use <see cref="FileDriverFactory.RecognizedImageType"/> method</param>
		/// <param name="openMode">Mode for open of the image file</param>
		/// <param name="accessMode">How access to the image file</param>
		/// <exception cref="PixException">Can be raised from this method</exception>
		public void OpenFile(string fileName, PixFileType fileType, OpenFileMode openMode, PixFileAccess accessMode) {
			OpenFile(fileName, fileType, openMode, accessMode, PixFileShare.Read, null);
		}


		/// <summary>
		/// Associate WriteFileDriver with image file
		/// </summary>
		/// <remarks>After call <b>WriteFileDriver</b> instant read data from file or write it to the file and hold
		/// opend this file until closing WriteFileDriver</remarks>
		/// <param name="fileName"> The name of the image file</param>
		/// <param name="fileType">Image file type in file. Only full types supported.
		/// For easy identification of the correct image file type and image data using
		/// FileDriverFactory use <see cref="FileDriverFactory.RecognizedImageType"/> method</param>
		/// <param name="openMode">Mode for open of the image file</param>
		/// <param name="rio">Replaceable IO information</param>
		/// <exception cref="PixException">Can be raised from this method</exception>
		public void OpenFile(string fileName, PixFileType fileType, OpenFileMode openMode, IReplaceableIO rio) {
			OpenFile(fileName, fileType, openMode, PixFileAccess.ReadWrite, PixFileShare.Read, rio);
		}

		/// <summary>
		/// Associate WriteFileDriver with image file
		/// </summary>
		/// <remarks>After call <b>WriteFileDriver</b> instant read data from file or write it to the file</remarks>
		/// <param name="fileName"> The name of the image file</param>
		/// <param name="fileType">Image file type in file. Only full types supported.
		/// For easy identification of the correct image file type and image data using
		/// FileDriverFactory use <see cref="FileDriverFactory.RecognizedImageType"/> method</param>
		/// <param name="openMode">Mode for open of the image file</param>
		/// <exception cref="PixException">Can be raised from this method</exception>
		public void OpenFile(string fileName, PixFileType fileType, OpenFileMode openMode) {
			OpenFile(fileName, fileType, openMode, PixFileAccess.ReadWrite, PixFileShare.Read, null);
		}
		#endregion

		#region Private Methods
		private void SetIfInsertMode(PixIFDriver.PixInsertMode mode) {
			// Extended or Edit modes
			PixIFMode ifMode = mode == PixIFDriver.PixInsertMode.EDIT ? PixIFMode.ReplacePage : PixIFMode.InsertPage;
			SetTag(new TagInt(PixTag.IF_MODE, (int)ifMode));
			
			// In EXTEND mode the current page moves past the last page so that new pages are
			// appended. This is skipped while no native driver is open.
			if (mode == PixIFDriver.PixInsertMode.EXTEND && m_IfDriver != null) {
				PageNo = ImagesCount;
			}
		}

		private void SetIfPageNumber(int pageNo) {
			SetTag(new TagInt(PixTag.IF_PAGE_NO, pageNo));
		}

		private void SetIFFileType(PixFileType type) {
			// The file type is forwarded only while the native file is open. Before that it stays
			// in the managed tag set only.
			if (m_IfDriver != null && m_IfDriver.IsFileOpen()) {
				m_IfDriver.SetTag(new TagInt(PixTag.IFILE_TYPE, (int)type), false);
			}
		}

		/// <exception cref="PixException">Page index is invalid</exception>
		protected override void CheckPageNo(int newPageNo) {
			// A page index equal to ImagesCount is allowed so that a page can be written just past
			// the end.
			if (newPageNo < 0 || newPageNo > ImagesCount)
				throw new PixException(resources.IncorrectPageIndex);
		}
		#endregion

		#region Public Methods
		/// <summary>
		/// Set tag
		/// </summary>
		/// <remarks>After call <b>WriteFileDriver</b> instant read data from file or write it to the file</remarks>
		/// <param name="tag">Tag for setting</param>
		/// <exception cref="PixException">Can be raised from this method</exception>
		public override void SetTag(ITag tag) {
			CheckDisposed();
			// The driver is locked because the base tag store and the native mirror are updated
			// together.
			LockDriver();
			try {
				base.SetTag(tag);
				switch (tag.TagId) {
				case PixTag.IFILE_TYPE:
					SetIFFileType((PixFileType)tag.Value);
					break;
				case PixTag.PD_INSERT_MODE:
					SetIfInsertMode((PixIFDriver.PixInsertMode)tag.Value);
					// Switching to EXTEND also resets the native page number to zero.
					if ((PixIFDriver.PixInsertMode)tag.Value == PixIFDriver.PixInsertMode.EXTEND) {
						SetIfPageNumber(0);
					}
					break;
				case PixTag.PD_PAGE_NO:
					// In Insert mode the managed page number is stored, but the native page number
					// is left as it was.
					if(InsertMode != PageInsertMode.Insert)
						SetIfPageNumber((int)tag.Value);
					break;
				}
			} finally {
				UnlockDriver();
			}
		}

		/// <summary>
		/// Close image file
		/// </summary>
		/// <remarks>After call <b>WriteFileDriver</b> instant read data from file or write it to the file</remarks>
		/// <exception cref="PixException">Can be raised from this method</exception>
		public override void CloseFile() {
			CheckDisposed();
			if (m_IfDriver != null) {
				// The driver is unsubscribed before the file is closed, so the native driver no
				// longer refers to this wrapper once it is gone.
				m_IfDriver.UnsubscribeFileDriver(IsisDriver.Driver);
				PixIFManager.Instance.CloseFile(FileName, false, m_IfDriver.RIO);
				m_IfDriver = null;
			}
			base.CloseFile();
		}
		#endregion

		/// <summary>
		/// Get list of tags, which WriteFileDriver could save to file 
		/// </summary>
		/// <value>
		/// List of tags, which the WriteFileDriver will save to output image file
		/// </value>
		/// <exception cref="PixException">Can be raised from this method</exception>
		public override List<ITag> OutputTags {
			get {
				CheckDisposed();
				return PixIFEnvironment.Instance().GetAutopipeTags(FileType, ColorFormat, Compression.Value);
			}
		}

		private static PageInsertMode ConvertInsertMode(PixIFDriver.PixInsertMode pixMode) {
			// Edit is the fallback, so EDIT and any unnamed value such as 0 both read back as
			// Edit.
			PageInsertMode insertMode = PageInsertMode.Edit;

			switch (pixMode) {
			case PixIFDriver.PixInsertMode.EXTEND:
				insertMode = PageInsertMode.Insert;
				break;
			case PixIFDriver.PixInsertMode.APPEND:
				insertMode = PageInsertMode.Append;
				break;
			}

			return insertMode;
		}

		private PixIFDriver.PixInsertMode ConvertInsertMode(PageInsertMode mode) {
			return ConvertInsertMode(mode, Features);
		}

		/// <summary>
		/// If the format lacks ReplacePage, Edit returns 0, which is not any named mode. Insert and
		/// Append are never checked against the features.
		/// </summary>
		private static PixIFDriver.PixInsertMode ConvertInsertMode(PageInsertMode mode, Packaging.FormatFeatures checkFeatures) {
			PixIFDriver.PixInsertMode insertMode = 0;

			switch (mode) {
				case PageInsertMode.Edit:
					if ((checkFeatures & Packaging.FormatFeatures.ReplacePage) == Packaging.FormatFeatures.ReplacePage) {
						insertMode = PixIFDriver.PixInsertMode.EDIT;
					}
					break;
				case PageInsertMode.Insert:
						insertMode = PixIFDriver.PixInsertMode.EXTEND;
					break;
				case PageInsertMode.Append:
						insertMode = PixIFDriver.PixInsertMode.APPEND;
					break;
			}

			return insertMode;
		}

		#region Properties
		public Packaging.FormatFeatures Features {
			get {
				CheckFileOpened();
				// This throws if FileType has no entry, so it relies on OpenFile having validated
				// the type.
				return SupportedFileTypes[FileType].Features;
			}
		}

		public PageInsertMode InsertMode {
			get {
				// The getter does not check that a file is open, unlike the setter.
				return ConvertInsertMode((PixIFDriver.PixInsertMode)GetTag(PixTag.PD_INSERT_MODE).Value);
			}
			set {
				CheckFileOpened();
				PixIFDriver.PixInsertMode insertMode = ConvertInsertMode(value);
				SetTag(new TagInt(PixTag.PD_INSERT_MODE, (int)insertMode));
				SetIfInsertMode(insertMode);
			}
		}

		public static FileTypes SupportedFileTypes {
			get {
				// A new FileTypes object is built on every access, so callers in loops should
				// cache it.
				return new FileTypes(false);
			}
		}

		public static ColorFormats SupportedColorFormats(PixFileType packaging) {
			return new ColorFormats(packaging, false);
		}

		public static Compressions SupportedCompressions(PixFileType packaging, ColorFormat colorFormat) {
			return new Compressions(packaging, colorFormat, false);
		}

		public static bool EnableJpegInTiff {
			get {
				return PixIFEnvironment.Instance().EnableJpegInTiffCompression;
			}
			set {
				PixIFEnvironment.Instance().EnableJpegInTiffCompression = value;
			}
		}
		#endregion

		#region Static Methods
		public static bool CheckFormat(PixFileType packaging, ColorFormat cf, PixCompression compression) {
			var drvInfo = PixIFEnvironment.Instance().WriteDrivers;
			bool res = false;

			if (drvInfo.ContainsKey(packaging)) {
				PixIFColorFormatList colorFormatList = drvInfo[packaging].ColorFormats;
				// Both the colour format and the compression must be listed for this file type. An
				// unknown file type returns false instead of throwing.
				if (drvInfo[packaging].ColorFormats.ContainsKey(cf) &&
				    colorFormatList[cf].CompressionList.ContainsKey(compression)) {
					res = true;
				}
			}

			return res;
		}

		public static bool CheckFormat(WriteFileDriver fileDriver) {
			return CheckFormat(fileDriver.FileType, fileDriver.ColorFormat, fileDriver.Compression.Value);
		}

		private static IEnumerable<T> Reverse<T>(IEnumerable<T> list) {
			var reversedList = new List<T>(list);
			reversedList.Reverse();
			return reversedList;
		}

		private static IEnumerable<T> Filter<T>(Predicate<T> match, IEnumerable<T> list) {
			foreach (T item in list) {
				if (match(item)) {
					yield return item;
				}
			}
		}

		/// <summary>
		/// Returns null for an empty sequence. Otherwise it stops after the first item, so a lazy
		/// source is only read that far.
		/// </summary>
		private static Tuple<ColorFormat, PixCompression>? First(IEnumerable<Tuple<ColorFormat, PixCompression>> list) {
			foreach (var item in list) {
				return item;
			}

			return null;
		}

		/// <summary>
		/// Copies the whole sequence into a list to reverse it, so it must be finite. The result is
		/// null when the sequence is empty.
		/// </summary>
		private static Tuple<ColorFormat, PixCompression>? Last(IEnumerable<Tuple<ColorFormat, PixCompression>> list) {
			return First(Reverse(list));
		}

		private static Tuple<ColorFormat, PixCompression>? Find(ColorFormat cf, IEnumerable<Tuple<ColorFormat, PixCompression>> list) {
			return First(Filter(s => s.First == cf, list));
		}

		private static IEnumerable<Tuple<ColorFormat, PixCompression>> GetFormatInfo(PixFileType fileType, PixCompression compression) {
			foreach (var cfItem in WriteFileDriver.SupportedColorFormats(fileType)) {
				foreach (var compressionItem in WriteFileDriver.SupportedCompressions(fileType, cfItem.Key)) {
					// Unknown acts as a wildcard and yields every compression for every colour
					// format.
					if (compressionItem.Key == compression || compression == PixCompression.Unknown) {
						yield return new Tuple<ColorFormat, PixCompression>(cfItem.Key, compressionItem.Key);
					}
				}
			}
		}

		private static IEnumerable<Tuple<ColorFormat, PixCompression>> FilterLoselessSettings(ColorFormat cf, IEnumerable<Tuple<ColorFormat, PixCompression>> list) {
			// Keeps formats that lose no samples and no bit depth against the source. Photometric
			// is not compared.
			return Filter(item => item.First.SamplesPerPixel >= cf.SamplesPerPixel && item.First.BitsPerSample >= cf.BitsPerSample, list);
		}

		private static IEnumerable<Tuple<ColorFormat, PixCompression>> FilterLossySettings(ColorFormat cf, IEnumerable<Tuple<ColorFormat, PixCompression>> list) {
			// Keeps formats with the same number of samples or fewer. Bit depth is ignored here.
			return Filter(item => item.First.SamplesPerPixel <= cf.SamplesPerPixel, list);
		}

		private static IEnumerable<Tuple<ColorFormat, PixCompression>> FilterByColorFormat(ColorFormat cf, IEnumerable<Tuple<ColorFormat, PixCompression>> list) {
			return Filter(item => item.First == cf, list);
		}

		/// <summary>
		/// Returns the first entry whose compression is not None. None is used only when the colour
		/// format offers nothing else. The loop stops at the first real compression, so list order
		/// decides among several.
		/// </summary>
		private static Tuple<ColorFormat, PixCompression>? SelectCompression(IEnumerable<Tuple<ColorFormat, PixCompression>> list) {
			Tuple<ColorFormat, PixCompression>? compressionNone = null;
			Tuple<ColorFormat, PixCompression>? compressionOther = null;

			// With an empty list both candidates stay null and the result is null.
			foreach (var item in list) {
				if (PixCompression.None == item.Second) {
					compressionNone = item;
				} else {
					compressionOther = item;
					break;
				}
			}

			return compressionOther ?? compressionNone;
		}

		public static void ApproximateSaveSettings(PixFileType type, ColorFormat cf, PixCompression compression,
				out ColorFormat resColorFormat, out PixCompression resCompression) {
			// We can't save images with bit depth 16. So let's convert the one to 8 bit depth
			// and then do Approximate.
			if (cf.BitsPerSample == 16) {
				cf = new ColorFormat(cf.SamplesPerPixel, 8, cf.Photometric);
			}

			// Group 4 requests are always downgraded to Group 3 before the format check, so Group
			// 4 is never checked or returned from here.
			if (compression == PixCompression.CCITT_GROUP_4) {
				compression = PixCompression.CCITT_GROUP_3;
			}

			// If the adjusted combination is already supported it is returned as is and no search
			// is done.
			if (CheckFormat(type, cf, compression)) {
				resColorFormat = cf;
				resCompression = compression;
			} else {
				// This is a lazy sequence. Each filter and lookup below walks it again and
				// rebuilds the supported format and compression tables every time.
				IEnumerable<Tuple<ColorFormat, PixCompression>> formats = GetFormatInfo(type, compression);
				var losslessList = FilterLoselessSettings(cf, formats);
				var lossyList = FilterLossySettings(cf, formats);

				// Prefer an exact colour format match, then the first supported format that keeps
				// at least as many samples and bits (lossless), then the last one with no more
				// samples than requested (lossy). For an 8-bit gray source with no exact match, a
				// 24-bit colour entry would be taken before a 1-bit entry.
				var bestMatch = Find(cf, formats) ?? First(losslessList) ?? Last(lossyList);

				// With Unknown compression every supported compression was listed, so the choice
				// is narrowed to the matched colour format and its compression is picked again.
				if (bestMatch != null && compression == PixCompression.Unknown) {
					bestMatch = SelectCompression(FilterByColorFormat(bestMatch.Value.First, formats));
				}

				// Reached when no supported format passes any of the three tests, or the matched
				// colour format yields nothing in the second pass.
				if (bestMatch == null) {
					throw new PixInvalidFileFormatException(type, cf, compression);
				}

				resColorFormat = bestMatch.Value.First;
				resCompression = bestMatch.Value.Second;
			}
		}
		#endregion

		/// <summary>
		/// Move pages of image file from <paramref name="startNo"/> to <paramref name="lastNo"/> to mentioned <paramref name="position"/>
		/// </summary>
		/// <param name="startNo">Page number, which ordinal will be startNo+1</param>
		/// <param name="lastNo">Page number, which ordinal will lastNo+1</param>
		/// <param name="position">Page number, which ordinal will be position+1</param>
		/// <exception cref="PixFeatureNotSupportedByFormatException">image format doesn't support this feature</exception>
		/// <exception cref="PixException">there might be incorrect access rights, incorrect page index, move direction</exception>
		public void MovePages(int startNo, int lastNo, int position) {
			MovePages(m_IfDriver, startNo, lastNo, position);
		}

		private static void MovePages(PixIFDriver ifDriver, int startNo, int lastNo, int position) {
			// Only TIFF, BMP, PDF and XPS are accepted. This list is separate from the format
			// feature flags that DeletePages checks.
			if (!IsMoveFeatureSupported(ifDriver.FileType)) {
					throw new PixFeatureNotSupportedByFormatException(ifDriver.FileType, "MovePage");
			}
			if ((!PixIFManager.IsEnoughAccessRights(ifDriver))) {
				throw new PixException(resources.InvalidAccessRights);
			}
			// The range is inclusive and zero-based, with lastNo at most PagesCount - 1, so a
			// single page is startNo == lastNo.
			if (startNo < 0 || startNo > lastNo || lastNo >= ifDriver.PagesCount()) {
				throw new PixException(resources.IncorrectPageIndex);
			}
			// The position may equal the page count, which means the pages go after the last page.
			if (position < 0 || position > ifDriver.PagesCount()) {
				throw new PixException(resources.IncorrectMovePosition);
			}
			// A target inside the moved range leaves the order unchanged, so the call returns
			// without touching the file.
			if(startNo <= position && position <= lastNo) {
				// position is inside of moving area => no moving required. Just do nothing.
				return;
			}
			// The native driver counts pages from one, so every index is shifted by one here.
			ifDriver.MovePages(startNo + 1, lastNo + 1, position + 1);
		}

		private static bool IsMoveFeatureSupported(PixFileType fileType) {
			bool found = false;
			foreach (PixFileType supportedType in m_MoveSupportedTypes) {
					if (supportedType == fileType) {
							found = true;
							break;
					}
			}
			return found;
		}

		/// <summary>
		/// Delete pages of image file from <paramref name="startNo"/> to <paramref name="lastNo"/>
		/// </summary>
		/// <param name="startNo">Page number, which ordinal will be startNo+1</param>
		/// <param name="lastNo">Page number, which ordinal will lastNo+1</param>
		/// <exception cref="PixFeatureNotSupportedByFormatException">image format doesn't support this feature</exception>
		/// <exception cref="PixException">there might be incorrect access rights, incorrect page index, move direction</exception>
		public void DeletePages(int startNo, int lastNo) {
			DeletePages(m_IfDriver, startNo, lastNo);
		}

		private static void DeletePages(PixIFDriver ifDriver, int startNo, int lastNo) {
			// The format must support both Multipage and DeletePage. Either one alone is rejected.
			CheckFormatFeatures(ifDriver.FileType, Packaging.FormatFeatures.Multipage | Packaging.FormatFeatures.DeletePage);
			if ((!PixIFManager.IsEnoughAccessRights(ifDriver))) {
				throw new PixException(resources.InvalidAccessRights);
			}
			if (startNo < 0 || startNo > lastNo || lastNo >= ifDriver.PagesCount()) {
				throw new PixException(resources.IncorrectPageIndex);
			}
			// The inclusive zero-based range becomes one-based for the native driver.
			ifDriver.DeletePages(startNo + 1, lastNo + 1);
		}

		private static void CheckFormatFeatures(PixFileType fileType, Packaging.FormatFeatures checkFeature) {
			if ((SupportedFileTypes[fileType].Features & checkFeature) != checkFeature) {
				throw new PixFeatureNotSupportedByFormatException(fileType, checkFeature);
			}
		}

		/// <summary>
		/// Move pages in file <paramref name="fileName"/> from <paramref name="startNo"/> to <paramref name="lastNo"/> to mentioned <paramref name="position"/>
		/// </summary>
		/// <param name="fileName">Multipage image file name</param>
		/// <param name="startNo">Page number, which ordinal will be startNo+1</param>
		/// <param name="lastNo">Page number, which ordinal will lastNo+1</param>
		/// <param name="position">Page number, which ordinal will be position+1</param>
		public static void MovePages(string fileName, int startNo, int lastNo, int position) {
			MovePages(fileName, startNo, lastNo, position, null);
		}

		/// <summary>
		/// Move pages in file <paramref name="fileName"/> from <paramref name="startNo"/> to <paramref name="lastNo"/> to mentioned <paramref name="position"/>
		/// </summary>
		/// <param name="fileName">Multipage image file name</param>
		/// <param name="startNo">Page number, which ordinal will be startNo+1</param>
		/// <param name="lastNo">Page number, which ordinal will lastNo+1</param>
		/// <param name="position">Page number, which ordinal will be position+1</param>
		/// <param name="rio">If association to file <paramref name="fileName"/> were done with <typeparamref name="IReplaceableIO"/>,
		/// this parameter must contain identical value.</param>
		public static void MovePages(string fileName, int startNo, int lastNo, int position, IReplaceableIO rio) {
			// The file is opened in Edit mode through a temporary ReadFileDriver. The using block
			// releases it even when validation throws.
			using (var readDriver = new ReadFileDriver()) {
				readDriver.OpenFile(fileName, OpenFileMode.Edit, rio);
				MovePages(readDriver.m_IfDriver, startNo, lastNo, position);
			}
		}

		/// <summary>
		/// Delete pages in file <paramref name="fileName"/> from <paramref name="startNo"/> to <paramref name="lastNo"/>
		/// </summary>
		/// <param name="fileName">Multipage image file name</param>
		/// <param name="startNo">Page number, which ordinal will be startNo+1</param>
		/// <param name="lastNo">Page number, which ordinal will lastNo+1</param>
		public static void DeletePages(string fileName, int startNo, int lastNo) {
			DeletePages(fileName, startNo, lastNo, null);
		}

		/// <summary>
		/// Delete pages in file <paramref name="fileName"/> from <paramref name="startNo"/> to <paramref name="lastNo"/>
		/// </summary>
		/// <param name="fileName">Multipage image file name</param>
		/// <param name="startNo">Page number, which ordinal will be startNo+1</param>
		/// <param name="lastNo">Page number, which ordinal will lastNo+1</param>
		/// <param name="rio">If association to file <paramref name="fileName"/> were done with <typeparamref name="IReplaceableIO"/>,
		/// this parameter must contain identical value.</param>
		public static void DeletePages(string fileName, int startNo, int lastNo, IReplaceableIO rio) {
			using (var readDriver = new ReadFileDriver()) {
				readDriver.OpenFile(fileName, OpenFileMode.Edit, rio);
				DeletePages(readDriver.m_IfDriver, startNo, lastNo);
			}
		}

		#region Internal Methods
		internal void InsertEmptyPage(int pageIndex) {
			CheckFileOpened();
			// The page is opened at a one-based index in insert mode and closed right away, which
			// leaves an empty page at pageIndex.
			m_IfDriver.OpenPage(pageIndex + 1, PixIFMode.InsertPage);
			m_IfDriver.ClosePage();
		}
		#endregion

		#region Internal Methods
		/// <exception cref="PixInvalidOperationException">Read String failed</exception>
		/// <exception cref="PixException">Set tag failed</exception>
		internal override List<Bookmark> GetBookmarks() {
			CheckFileOpened();
			// Only PDF has bookmarks here. Other types return an empty list rather than null.
			return (FileType == PixFileType.IF_PDF) ? m_IfDriver.GetBookmarks() : new List<Bookmark>();
		}

		/// <exception cref="PixException">Set tag failed</exception>
		internal void SetBookmarks(List<Bookmark> bookmarks) {
			CheckFileOpened();
			// For types other than PDF the bookmarks are ignored silently.
			if(FileType == PixFileType.IF_PDF)
				m_IfDriver.SetBookmarks(bookmarks);
		}
		#endregion

		#region Nested type: IFTagsFullAccessor
		public class IFTagsFullAccessor : IFTagsReadAccessor {
			/// <exception cref="PixException">Can be raised from this method</exception>
			public void Set(ITag tag) {
				CheckFileDriver();
				PixIFDriver driver = m_FileDriver.m_IfDriver;
				// Page tags are written inside an open page at the current PageNo, counted from
				// one. File tags need no open page.
				if (m_PageTags) {
					driver.OpenPage(m_FileDriver.PageNo + 1);
				}
				// The page is always closed, even when setting the tag fails, so the native driver
				// is not left with a page open.
				try {
					driver.SetTag(tag, m_PageTags);
				} finally {
					if (m_PageTags) {
						driver.ClosePage();
					}
				}
			}

			/// <exception cref="PixException">Can be raised from this method</exception>
			public void Set(List<ITag> tags) {
				CheckFileDriver();
				PixIFDriver driver = m_FileDriver.m_IfDriver;
				if (m_PageTags) {
					driver.OpenPage(m_FileDriver.PageNo + 1);
				}
				try {
					// All tags are written inside a single page open and close. If one tag fails,
					// the tags before it stay set.
					foreach (ITag tag in tags) {
						driver.SetTag(tag, m_PageTags);
					}
				} finally {
					if (m_PageTags) {
						driver.ClosePage();
					}
				}
			}

			/// <exception cref="PixException">Can be raised from this method</exception>
			public void Remove(TagId tagId) {
				CheckFileDriver();
				PixIFDriver driver = m_FileDriver.m_IfDriver;
				if (m_PageTags) {
					driver.OpenPage(m_FileDriver.PageNo + 1);
				}
				try {
					driver.RemoveTag(tagId, m_PageTags);
				} finally {
					if (m_PageTags) {
						driver.ClosePage();
					}
				}
			}
		}
		#endregion
	}

	/// <summary>
	/// Is a driver, which could be associated with <see cref="PixScan.PixImage">image object</see>. This classes are used to provide
	/// special functionality, peaces of which usually are different from a generic driver. For example: save JBIG2 image data. 
	/// </summary>
	public class PixImageDriver : DriverWrapper {
		public enum PixImageDriverType {
			/// <summary>
			/// A native driver, which only for development purposes
			/// </summary>
			Native, 
			/// <summary>
			/// A managed driver, which is real available driver in this product
			/// </summary>
			Managed
		};

		#region Protected Data Members
		protected PixImage m_StoredImage;
		#endregion

		#region Public Constructors
		public PixImageDriver(string driverName) : base(driverName) { }

		public PixImageDriver(string driverName, bool delayLoad) : base(driverName, delayLoad) { }
		#endregion

		#region Public Properties
		/// <summary>
		/// These properties are write-only. They forward to the protected base setters so that the
		/// stored image can set its format.
		/// </summary>
		public int SamplesPerPixel {
			set { base.SamplesPerPixel = value; }
		}

		public ColorFormat ColorFormat {
			set { base.ColorFormat = value; }
		}

		public int BitsPerSample {
			set { base.BitsPerSample = value; }
		}

		public PixPhotometric Photometric {
			set { base.Photometric = value; }
		}

		public PixCompression Compression {
			set { base.Compression.Value = value; }
		}
		#endregion
	}
}
