/*
 * Runs one scan or image-transfer step at a time from a source driver into one or more destination
 * drivers, and returns a PageSide with one image per stream. The nested config class holds the
 * source and destination drivers, caches per-stream driver settings and compression pipes, and
 * links the pipe for the current stream. The outer class decides the page side, handles the feeder
 * and the flatbed, and deals with blank pages and hardware job separators. Construct must be
 * called before Run. Each Run rebuilds pipes through UpdatePipes, then passes every stream through
 * RunImage, which prepares the config, links and runs the pipe, and cleans up. Info detection data
 * is static, so all instances share the deleted-page count, barcodes and endorser data.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using ZaldeRix.PixCore;
using ZaldeRix.PixScan;
using ZaldeRix.PixImaging;

namespace ZaldeRix.PixScan
{
	/// <summary>
	/// Manages a processing pipe. Obtains images from the pipeline after the execution.
	/// </summary>
	public class PipeProcess : DisposableObject
	{
		/// <summary>
		/// Describes general pipe process configuration: source and destination(s) drivers
		/// </summary>
		private sealed class PipeProcessConfig : DisposableObject
		{
			/// <summary>
			/// Source driver paired with its detected type; the type decides how settings
			/// snapshots, storage info and preview images are handled. It is set only through
			/// SourceDriver.
			/// </summary>
			private Tuple<DriverWrapper, PipeDriverType> m_Source;
			/// <summary>
			/// Destination drivers in the order they were added. A single entry serves every
			/// stream; otherwise the list index equals the stream number (see
			/// GetDestinationDriverNo).
			/// </summary>
			private List<Tuple<DriverWrapper, PipeDriverType>> m_Destination = new List<Tuple<DriverWrapper, PipeDriverType>>();
			
			// This list contains pipes for each stream.
			private readonly List<Pipe> m_Pipes = new List<Pipe>();
			/// <summary>
			/// Per-stream snapshots of source and destination settings from the last UpdatePipes. A
			/// change in either snapshot forces that stream's compression pipe to be rebuilt.
			/// </summary>
			private readonly List<DriverConfig> m_SourceConfig = new List<DriverConfig>();
			private readonly List<DriverConfig> m_DestConfig = new List<DriverConfig>();
			/// <summary>
			/// The WriteFile destination's color format and compression, saved in PrepareToScan and
			/// written back in CleanupAfterScan, so the file driver's settings are restored after
			/// each scan.
			/// </summary>
			private ColorFormat m_RestoreCF = ColorFormat.Empty;
			private PixCompression m_RestoreCompress;
			/// <summary>
			/// Image handed out as the scan result after a pipe run; PrepareToScan sets it and
			/// CleanupAfterScan clears it.
			/// </summary>
			private PixImage m_PreviewImage;
			private PixStorageInformation m_PreviewImageSI;
			private ToPixImageDriver m_PreviewDriver;
			private bool m_NeedPreviewDriver;
			/// <summary>
			/// The pipe currently linked with the locked source and destination drivers; null when
			/// nothing is linked.
			/// </summary>
			private Pipe m_StreamPipe;
			/// <summary>
			/// Stream count for the side last passed to UpdatePipes; stays 1 unless the source is a
			/// scanner.
			/// </summary>
			private int m_StreamCount = 1;

			// NOTE: current stream to process
			private int m_CurrentStream;

			// The last processed stream.
			// This field needs to remove correctly of deactive stream pipes after Run.
			private int m_LastScannedStream;

			/// <summary>
			/// Clear runs first so the linked stream pipe is unlinked and its drivers unlocked
			/// before the cached pipes are disposed. Null pipe entries are skipped.
			/// </summary>
			protected override void Dispose(bool disposing) 
			{
				try
				{
					if (disposing)
					{
						Clear();
						foreach (Pipe pipe in m_Pipes)
						{
							if (pipe != null) {
								pipe.Dispose();
							}
						}
						m_Pipes.Clear();
					}
				}
				finally 
				{
					base.Dispose(disposing);
				}
			}

			/// <summary>
			/// Clear pipe process config.
			/// </summary>
			public void Clear()
			{
				// Must run before the destinations are cleared and the source is reset, because
				// unlinking looks up both in order to remove and unlock them.
				UnlinkStreamPipe();
				m_Destination.Clear();
				m_SourceConfig.Clear();
				m_DestConfig.Clear();
				// The setter stores a pair of null and Unknown, so SourceDriver reads back as null
				// afterwards.
				SourceDriver = null;
				m_CurrentStream = 0;
				m_PreviewImage = null;
				m_RestoreCF = ColorFormat.Empty;
				m_RestoreCompress = PixCompression.None;
				m_StreamCount = 1;
			}

			/// <summary>
			/// Detects driver type by its wrapper
			/// </summary>
			/// <param name="driver">Input driver wrapper.</param>
			/// <returns>Driver type.</returns>
			private static PipeDriverType DetectDriverType(DriverWrapper driver)
			{
				// The first matching test wins; a wrapper of none of these types stays Unknown.
				PipeDriverType result = PipeDriverType.Unknown;
				if (driver is ToPixImageDriver)
				{
					result = PipeDriverType.ToImage;
				}
				else if (driver is FromPixImageDriver)
				{
					result = PipeDriverType.FromImage;
				}
				else if (driver is ReadFileDriver)
				{
					result = PipeDriverType.ReadFile;
				}
				else if (driver is WriteFileDriver)
				{
					result = PipeDriverType.WriteFile;
				}
				else if (driver is ScanDriver) 
				{
					result = PipeDriverType.Scanner;
				}
				return result;
			}

			/// <summary>
			/// Adds destination driver to the pipe process
			/// </summary>
			/// <param name="drv">New pipe destination driver</param>
			public void Add(DriverWrapper drv)
			{
				// Null drivers are ignored, so they never take a destination slot and never shift
				// stream indexes.
				if (drv != null)
				{ 
					m_Destination.Add(new Tuple<DriverWrapper, PipeDriverType>(drv, DetectDriverType(drv)));
				}
			}

			/// <summary>
			/// Get or set source driver
			/// </summary>
			public DriverWrapper SourceDriver
			{
				get {return m_Source.First;}
				// The type is detected once here and cached with the driver; null maps to Unknown
				// without calling DetectDriverType.
				set {m_Source = new Tuple<DriverWrapper, PipeDriverType> (value, ((value == null) ? PipeDriverType.Unknown : DetectDriverType(value)));}
			}

			/// <summary>
			/// Sets the index of the stream, which will be processed in the next call.
			/// Gets the index of the stream, which was processed in the last call.
			/// </summary>
			public int CurrentStream
			{
				set
				{
					// The previous index is kept so that UnlinkStreamPipe removes the destination
					// that was actually linked. Example: after streams 0 and 1 have run, setting 0
					// leaves m_LastScannedStream at 1, so the second destination is removed.
					m_LastScannedStream = m_CurrentStream;
					m_CurrentStream = value;
				}
			}
			
			/// <summary>
			/// The device destination driver, if there is one
			/// </summary>
			/// <param name="streamNo">
			/// Driver number
			/// </param>
			/// <returns>
			/// Number of the destination driver, corresponding to the stream
			/// </returns>
			/// <exception cref="PixAlgorithmException">
			/// Invalid device configuration
			/// </exception>
			private int GetDestinationDriverNo(int streamNo)
			{
				int result;
				// Example: with one destination, every stream uses index 0. With two destinations
				// and two streams, stream 1 uses index 1. With two destinations and three streams,
				// the count check fails and this throws.
				if (m_Destination.Count == 1) 
				{
					result = 0;
				}
				else if (m_Destination.Count >= StreamsCount) 
				{
					result = streamNo;
				}
				else
				{
					throw new PixAlgorithmException(resources.IncorrectDriversCount);
				}
				return result;
			}

			/// <summary>
			/// Destination driver: if we have multi-stream configuration
			/// to different devices, then choose proper device.
			/// </summary>
			/// <returns>The driver of the destination device, if there is such</returns>
			public DriverWrapper GetDestinationDriver()
			{
				return GetDestinationDriver(m_CurrentStream);
			}

			private Tuple<DriverWrapper, PipeDriverType> GetDestinationDriverPair(int streamNo) 
			{
				return m_Destination[GetDestinationDriverNo(streamNo)];
			}

			private DriverWrapper GetDestinationDriver (int streamNo)
			{
				return GetDestinationDriverPair(streamNo).First;
			}

			/// <summary>
			/// Pipe with compression, if we have one.
			/// </summary>
			private Pipe GetCompressionPipe()
			{
				// Indexes the cached compression pipes by the current stream. An entry may be
				// null, which GetStreamPipe handles by building a plain pipe. UpdatePipes must
				// first have filled at least m_CurrentStream + 1 entries.
				return m_Pipes[m_CurrentStream];
			}

			/// <summary>
			/// Gets the streams count of current config list
			/// </summary>
			public int StreamsCount
			{
				get
				{
					return m_StreamCount;
				}
			}

			/// <summary>
			/// Recomputes the stream count for the given side. For each stream it rebuilds the
			/// compression pipe if the source or destination settings changed since the last call.
			/// It then confirms the configured count is unchanged and resets the current stream to
			/// 0.
			/// </summary>
			public void UpdatePipes(PixPageSide side)
			{
				m_StreamCount = 1;
				if (SourceDriver.IsisDriver.DriverInfo.DriverType == DriverType.Scanner) {
					// A scanner source may have several streams per side; any other source keeps
					// one.
					m_StreamCount = ScanDriver.ConfiguredStreamsCount(SourceDriver, side);
				}
				List<DriverConfig> cachedSources = new List<DriverConfig>();
				for (int streamNo = 0; streamNo < m_StreamCount; ++streamNo) {
					int currentSideValue = 0;
					try {
						// While a stream's settings are read, the source's PixEDline tag is
						// switched to a signed per-stream value; the finally block restores it.
						// Example: back side, stream 1 gives -2; front side, stream 0 gives 1.
						if (SourceDriver.TagExists(TagId.PixEDline)) {
							currentSideValue = (int)SourceDriver.GetTag(TagId.PixEDline).Value;
							SourceDriver.SetTag(new TagInt(TagId.PixEDline, side == PixPageSide.Front? streamNo + 1: -(streamNo + 1)));
						}
						Tuple<DriverWrapper, PipeDriverType> dest = GetDestinationDriverPair (streamNo);
						// A FromImage source always counts as changed, so its pipe is rebuilt on
						// every call and its settings snapshot is never stored.
						bool configChanged = (m_Source.Second == PipeDriverType.FromImage);
						if (!configChanged) {
							configChanged = UpdateConfigList(m_SourceConfig, streamNo, new DriverConfig(m_Source));
							DriverConfig currentDestConfig = new DriverConfig (dest);
							// Uses |= so the destination snapshot is still updated when the source
							// has already changed.
							configChanged |= UpdateConfigList (m_DestConfig, streamNo, currentDestConfig);
						}
						if (configChanged) {
							// The linked pipe may be the one being replaced, so it is unlinked
							// before the old pipe is disposed.
							UnlinkStreamPipe();
							Pipe newPipe = (AutoPipeBuilder.GetCompressionPipe(SourceDriver, dest.First));
							// Replaces the entry at streamNo in place. When the list is shorter,
							// the new pipe is inserted; because the loop visits streams from 0
							// upward, the list grows by one entry at a time.
							if (m_Pipes.Count > streamNo) {
								if (m_Pipes[streamNo] != null) {
									m_Pipes[streamNo].Dispose();
								}
								m_Pipes.RemoveAt(streamNo);
							}
							m_Pipes.Insert(streamNo, newPipe);
						}
						if (m_Source.Second != PipeDriverType.FromImage) {
							cachedSources.Add(new DriverConfig (m_Source));
						}
					}
					finally {
						// Restores the value read above; currentSideValue stays 0 if the tag did
						// not exist on entry.
						if (SourceDriver.TagExists(TagId.PixEDline)) {
							SourceDriver.SetTag(new TagInt(TagId.PixEDline, currentSideValue));
						}
					}
				}
				if (SourceDriver.IsisDriver.DriverInfo.DriverType == DriverType.Scanner) {
					// Reads the configured count again now that the tag has been restored; a
					// mismatch with the count used in the loop throws
					// PixDisabledMultistreamException.
					CheckStreamsCount(SourceDriver as ScanDriver, side, m_StreamCount);
				}
				// Writes the source snapshots taken during the loop back into the cache, one per
				// stream.
				for (int streamNo = 0; streamNo < cachedSources.Count; ++streamNo) {
					UpdateConfigList(m_SourceConfig, streamNo, cachedSources[streamNo]);
				}
				// Going through the setter also records the previous current stream as the last
				// scanned one.
				CurrentStream = 0;
			}

			/// <summary>
			/// A driver may belong to only one linked pipe at a time; locking it a second time
			/// throws with the driver name. It returns the driver so the call can sit directly
			/// inside pipe calls.
			/// </summary>
			private static DriverWrapper LockDriver (DriverWrapper drv)
			{
				if (drv.UsedByPipeProcess)
				{
					throw new PixAlgorithmException (resources.DriverUsedBySeveralPipeProcesses, drv.DriverName);
				}
				drv.UsedByPipeProcess = true;
				return drv;
			}

			/// <summary>
			/// Accepts null so unlinking still works after the source was reset; it returns the
			/// driver for use in Remove.
			/// </summary>
			private static DriverWrapper UnlockDriver (DriverWrapper drv)
			{
				if (drv != null)
				{
					drv.UsedByPipeProcess = false;
				}
				return drv;
			}

			/// <summary>
			/// Get last scanned pixel image, if we configured pipe with driver, which saves
			/// image in the memory (ToImageDriver).
			/// </summary>
			public PixImage ScannedImage
			{
				get
				{
					return m_PreviewImage;
				}
			}

			public PixStorageInformation ScannedImageStorageInfo
			{
				get
				{
					return m_PreviewImageSI;
				}
			}

			/// <summary>
			/// Prepare to scanning, create preview driver, if it's necessary.
			/// </summary>
			public void PrepareToScan(bool alwaysPreviewImage)
			{
				// Resolves the destination for the stream chosen by the most recent CurrentStream
				// assignment.
				Tuple<DriverWrapper, PipeDriverType> destination = GetDestinationDriverPair(m_CurrentStream);
				m_PreviewImageSI = null;
				FileDriver fileDrv = destination.First as FileDriver;
				if (fileDrv != null)
				{
					// Storage info records where the scanned image ends up; for a file
					// destination, that is its file name, page, type and compression.
					int pageNo = fileDrv.PageNo;
					if (destination.Second == PipeDriverType.WriteFile)
					{
						// An unusable combination of file type, color format and compression stops
						// the scan before the pipe runs.
						if (!WriteFileDriver.CheckFormat(destination.First as WriteFileDriver))
						{
							if (PixScanTracer.Trace.Enabled()) {
								PixScanTracer.Trace.Error ("Destination WriteFileDriver configuration is incorrect: FileType: {0}, ColorFormat: {1}, Compression: {2}", 
								                                fileDrv.FileType, fileDrv.ColorFormat, fileDrv.Compression.Value);
							}
							throw new PixInvalidFileFormatException(fileDrv.FileType, fileDrv.ColorFormat, fileDrv.Compression.Value);
						}
						// In After insert mode the new page goes to the end, so the page number
						// becomes the current image count; in any other mode the driver's PageNo
						// is kept.
						if ((PageInsertMode)fileDrv.GetTag(TagId.PageInsertMode).Value == PageInsertMode.After)
						{
							pageNo = fileDrv.ImagesCount;
						}
						m_RestoreCF = fileDrv.ColorFormat;
						m_RestoreCompress = fileDrv.Compression.Value;
					}
					m_PreviewImageSI = new PixStorageInformation(fileDrv.FileName, pageNo, fileDrv.FileType,
					                                             new PixCompressionSettings(fileDrv.ColorFormat, fileDrv.Compression.Value), fileDrv.RIO);
				}
				else if (m_Source.Second == PipeDriverType.ReadFile) {
					ReadFileDriver Source = (ReadFileDriver) m_Source.First;
					m_PreviewImageSI = new PixStorageInformation(Source.FileName, Source.PageNo, Source.FileType, 
					                                                   new PixCompressionSettings (Source.ColorFormat, Source.Compression), Source.RIO);
				}
				// A ToImage destination's own image becomes the result, created if missing. A
				// WriteFile destination gets a fresh image without a preview driver. Any other
				// destination gets an image only when alwaysPreviewImage is set, through a reused
				// preview driver that RunImage splits into the pipe.
				if (destination.Second == PipeDriverType.ToImage)
				{
					ToPixImageDriver toImageDrv = (ToPixImageDriver)GetDestinationDriver();
					if (toImageDrv.PixImage == null)
					{
						toImageDrv.PixImage = new PixImage();
					}
					m_PreviewImage = toImageDrv.PixImage;
				}
				else if (destination.Second == PipeDriverType.WriteFile)
				{
					m_PreviewImage = new PixImage();
				}
				else if (alwaysPreviewImage)
				{
					m_PreviewImage = new PixImage();
					if (m_PreviewDriver == null)
					{
						m_PreviewDriver = new ToPixImageDriver();
					}
					m_PreviewDriver.PixImage = m_PreviewImage;
					m_NeedPreviewDriver = true;
				}
			}

			/// <summary>
			/// Clean up after scanning, unlink preview image, if it's necessary.
			/// </summary>
			public void CleanupAfterScan()
			{
				// Must resolve the same destination that PrepareToScan used, so the current stream
				// must not change between the two calls.
				Tuple<DriverWrapper, PipeDriverType> destination = GetDestinationDriverPair(m_CurrentStream);
				// Detaches the image from the ToImage driver so the next scan starts with a new
				// one; the caller keeps the returned image.
				if (destination.Second == PipeDriverType.ToImage)
				{
					((ToPixImageDriver)GetDestinationDriver()).PixImage = null;
				}
				if (m_PreviewDriver != null)
				{
					m_PreviewDriver.PixImage = null;
				}
				m_PreviewImage = null;
				if (destination.Second == PipeDriverType.WriteFile)
				{
					// Writes back the settings saved in PrepareToScan, undoing any change made to
					// the file driver during the run.
					destination.First.ColorFormat = m_RestoreCF;
					destination.First.Compression.Value = m_RestoreCompress;
				}
				m_NeedPreviewDriver = false;
			}

			/// <summary>
			/// Driver, which works with image in the memory, for both saveing and restore
			/// preview images.
			/// </summary>
			public ToPixImageDriver PreviewDriver
			{
				get
				{
					return m_PreviewDriver;
				}
			}

			/// <summary>
			/// Checks, whether preview driver is required in direct pipe.
			/// </summary>
			public bool NeedPreviewDriver
			{
				get
				{
					return m_NeedPreviewDriver;
				}
			}

			/// <summary>
			/// Returns pipe for current stream
			/// </summary>
			/// <returns> Pipe for stream</returns>
			public Pipe GetStreamPipe ()
			{
				// For stream 0, an already linked pipe is reused as is. For any other stream, or
				// when nothing is linked, the pipe is relinked from the cached compression pipe.
				if ((m_StreamPipe == null) || (m_CurrentStream != 0))
				{
					UnlinkStreamPipe();
					m_StreamPipe = GetCompressionPipe();
					try
					{
						// Without a compression pipe, a new pipe starts from the source. Otherwise
						// the source is inserted into the cached pipe. In both cases the
						// destination is added afterwards.
						if (m_StreamPipe == null)
						{
							m_StreamPipe = new Pipe(LockDriver(SourceDriver));
						}
						else
						{
							m_StreamPipe.Insert(null, LockDriver(SourceDriver));
						}
						m_StreamPipe.Add(LockDriver(GetDestinationDriver()));
					}
					catch (PixAlgorithmException)
					{
						// If a lock fails, whatever was already attached is unlinked and unlocked
						// before the exception is rethrown.
						UnlinkStreamPipe();
						throw;
					}
				}
				return m_StreamPipe;
			}

			public void UnlinkStreamPipe()
			{
				if (m_StreamPipe != null)
				{
					// Removes the destination of m_LastScannedStream rather than the current
					// stream, because the setter may already point at the next stream.
					m_StreamPipe.Remove(UnlockDriver(GetDestinationDriver(m_LastScannedStream)));
					m_StreamPipe.Remove(UnlockDriver(SourceDriver));
					m_StreamPipe = null;
				}
			}

			/// <summary>
			/// Checks that the configured streams count of the driver for the side matches the expected one
			/// </summary>
			/// <param name="drv">Source driver</param>
			/// <param name="side">Page side</param>
			/// <param name="expectedCount">Expected streams count</param>
			/// <exception cref="PixDisabledMultistreamException">
			/// Configuration doesn't consistent with current scan mode
			/// </exception>
			private static void CheckStreamsCount(DriverWrapper drv, PixPageSide side, int expectedCount)
			{
				// Compares the count used while building pipes with the count the driver reports
				// now.
				if (expectedCount != ScanDriver.ConfiguredStreamsCount (drv, side))
				{
					throw new PixDisabledMultistreamException();
				}
			}

			/// <summary>
			/// Stores checkConfig at streamNo and returns true when the slot was missing or held an
			/// unequal config; an equal config leaves the list untouched and returns false.
			/// Example: in a list of two, streamNo 2 appends and streamNo 1 replaces entry 1.
			/// </summary>
			private bool UpdateConfigList (List<DriverConfig> cfgList, int streamNo, DriverConfig checkConfig)
			{
				bool changed = false;
				if (cfgList.Count <= streamNo || !cfgList[streamNo].Equals (checkConfig)) {
					if (cfgList.Count > streamNo) {
						cfgList.RemoveAt(streamNo);
					}
					cfgList.Insert (streamNo, checkConfig);
					changed = true;
				}
				return changed;
			}
		}

		private enum PipeDriverType
		{
			Unknown = 0,
			ToImage,
			FromImage,
			ReadFile,
			WriteFile,
			Scanner,
		}

		/// <summary>
		/// Snapshot of the settings whose change forces a stream's compression pipe to be rebuilt:
		/// file type, color format and compression. Equality compares the values of all three.
		/// </summary>
		private class DriverConfig : IEquatable<DriverConfig>
		{
			private readonly PixFileType m_FileType;
			private ColorFormat m_ColorFormat;
			private readonly PixCompression m_Compression;

			public DriverConfig(Tuple<DriverWrapper, PipeDriverType> drvInfo)
			{
				// File type is read only for file drivers; other drivers keep the default value.
				if ((drvInfo.Second == PipeDriverType.WriteFile) || (drvInfo.Second == PipeDriverType.ReadFile))
				{
					m_FileType = (PixFileType)drvInfo.First.GetTag(TagId.FileType).Value;
				}
				// Compression falls back to None when the tag value cannot be read.
				m_Compression = drvInfo.First.SafeGetTagValue<PixCompression>(TagId.PixCompression, PixCompression.None);
				// A ToImage destination leaves the color format at its default. A FromImage source
				// takes it from the attached image and then detaches the image's page.
				if ((drvInfo.Second != PipeDriverType.ToImage) && (drvInfo.Second != PipeDriverType.FromImage))
				{
					m_ColorFormat = drvInfo.First.ColorFormat;
				}
				else if (drvInfo.Second == PipeDriverType.FromImage)
				{
					PixImage image = ((FromPixImageDriver)drvInfo.First).PixImage;
					m_ColorFormat = image.ColorFormat;
					image.PixmPage.Detach();
				}
			}

			public override int GetHashCode() 
			{
				// XOR of the three fields, so equal configs, which Equals compares on the same
				// fields, give equal hashes.
				return (int)m_FileType ^ m_ColorFormat.GetHashCode () ^ (int)m_Compression;
			}

			#region IEquatable`1 implementation

			public bool Equals (DriverConfig obj)
			{
				return (obj != null) && (m_FileType == obj.m_FileType) && (m_ColorFormat == obj.m_ColorFormat) &&
					(m_Compression == obj.m_Compression);
			}

			#endregion

			public override bool Equals (object obj)
			{
				return (obj is DriverConfig) && Equals (obj as DriverConfig);
			}

			public static bool operator == (DriverConfig left, DriverConfig right)
			{
				// Two nulls are equal; null on one side only is unequal.
				if ((object)left == null && (object)right == null)
				{
					return true;
				}
				return ((object)left != null && left.Equals (right));
			}

			public static bool operator != (DriverConfig left, DriverConfig right)
			{
				return !(left == right);
			}
		}

		/// <summary>
		/// Static, so every PipeProcess shares the deleted-page count, endorser list and other info
		/// detection results.
		/// </summary>
		private static readonly InfoDetectionDriverData m_InfoDriverData = new InfoDetectionDriverData();

		private readonly PipeProcessConfig m_PipeConfig = new PipeProcessConfig();
		/// <summary>
		/// False until PerformFirstInitialization runs on the first Run; Construct sets it back to
		/// false.
		/// </summary>
		private bool m_FirstInitialized = false;
		/// <summary>
		/// Side of the last scanned page stored as an int, or -1 before any scan; CalculatePageSide
		/// alternates from it.
		/// </summary>
		private int m_LastScannedSide = -1;
		/// <summary>
		/// Configured stream counts per side, read on first need during skip-blank handling; -1
		/// means not read yet.
		/// </summary>
		private int m_StreamCountFront = -1;
		private int m_StreamCountBack = -1;
		private bool m_FlatbedInstalled = false;
		private bool m_CanCheckFeeder = false;
		/// <summary>
		/// Set when a hardware job separator is seen during the current Run.
		/// </summary>
		private bool m_HWSeparatorDetected = false;
		/// <summary>
		/// True when scan-ahead was enabled with a positive MaxPageCount at first initialization;
		/// it lets an empty feeder after partial output be reported one Run later.
		/// </summary>
		private bool m_MaxPageCountSet = false;
		private bool m_SplitImage = false;
		/// <summary>
		/// In split mode, true when the next image is expected to be the first part of a split
		/// page; it flips after each Run.
		/// </summary>
		private bool m_SplitImageFirst = false;
		/// <summary>
		/// Feeder-empty exception held back from a Run that had already produced images; the next
		/// Run rethrows it.
		/// </summary>
		private PixException m_Exception;
		
		/// <summary>
		/// Created on first use per instance, wrapping a new info detection driver over the shared
		/// static data.
		/// </summary>
		[DebuggerBrowsable(DebuggerBrowsableState.Never)]
		private readonly Lazy<DriverWrapper> m_InfoDriver = new Lazy<DriverWrapper>
			(() => new DriverWrapper(new BaseIsisDriver(new InfoDetectionDriver(), m_InfoDriverData)));

		private ToPixImageDriver m_PreviewDriver;

		/// <summary>
		/// PipeCreated fires after the stream pipe is linked and before it runs; BeforePipeUnlink
		/// fires after the run and before cleanup.
		/// </summary>
		public event EventHandler<PipeEventArgs> PipeCreated;
		public event EventHandler<PipeEventArgs> BeforePipeUnlink;

		/// <summary>
		/// Constructor. Do not tye to configure
		/// </summary>
		public PipeProcess() {}

		/// <summary>
		/// Constructor. Try to configure single stream pipeline.
		/// </summary>
		/// <param name="source">
		/// Source driver.
		/// </param>
		/// <param name="destination">
		/// Destination driver.
		/// </param>
		public PipeProcess(DriverWrapper source, DriverWrapper destination)
		{
			Construct(source, destination);
		}

		/// <summary>
		/// Constructor. Try to configous double stream pipeline.
		/// </summary>
		/// <param name="source">Source driver.</param>
		/// <param name="destination">First destination driver.</param>
		/// <param name="secondStreamDest">Second destination driver.</param>
		public PipeProcess(DriverWrapper source, DriverWrapper destination, DriverWrapper secondStreamDest)
		{
			Construct(source, destination, secondStreamDest);
		}

		/// <summary>
		/// Construct pipe process with multi stream destination 
		/// </summary>
		/// <param name="source">Source driver.</param>
		/// <param name="destList">Destination driver list.</param>
		public PipeProcess(DriverWrapper source, List<DriverWrapper> destList)
		{
			Construct(source, destList);
		}

		/// <summary>
		/// ClosePipe unlinks and unlocks the drivers before the config disposes its cached pipes.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			try
			{
				if (disposing)
				{
					ClosePipe();
					m_PipeConfig.Dispose();
					if (m_PreviewDriver != null)
					{
						m_PreviewDriver.Dispose();
					}
					m_PreviewDriver = null;
				}
			}
			finally
			{
				base.Dispose (disposing);
			}
		}

		/// <summary>
		/// Close pipe process, unlink drivers.
		/// </summary>
		public void ClosePipe()
		{
			m_PipeConfig.UnlinkStreamPipe();
		}

		/// <summary>
		/// Configures pipe process.
		/// </summary>
		/// <param name="source">Source driver.</param>
		/// <param name="destination">Destination driver.</param>
		public void Construct(DriverWrapper source, DriverWrapper destination)
		{
			Construct(source, destination, null);
		}

		/// <summary>
		/// Configures pipe process.
		/// </summary>
		/// <param name="source">Source driver.</param>
		/// <param name="destination">Destination driver.</param>
		/// <param name="secondStreamDest">Dest driver for second stream.</param>
		public void Construct(DriverWrapper source, DriverWrapper destination, DriverWrapper secondStreamDest)
		{
			CheckDisposed();
			List<DriverWrapper> destList = new List<DriverWrapper> ();
			destList.Add(destination);
			if (secondStreamDest != null)
			{
				destList.Add (secondStreamDest);
			}
			Construct (source, destList);
		}
		
		/// <summary>
		/// Configures pipe process multi stream destination
		/// </summary>
		/// <param name="source">Source driver.</param>
		/// <param name="destList">Destination drivers list.</param>
		public void Construct(DriverWrapper source, List<DriverWrapper> destList)
		{
			// Replaces the whole configuration: previous destinations, cached snapshots and
			// preview state are cleared, and first initialization is repeated on the next Run.
			// Null entries in destList are skipped.
			CheckDisposed();
			if (PixScanTracer.Trace.Enabled())
			{
				PixScanTracer.Trace.Info ("PipeProcess. Construct pipe. Source: {0}", source.DriverName);
				foreach (DriverWrapper drv in destList) {
					if (drv != null) {
						PixScanTracer.Trace.Info ("PipeProcess. Construct pipe. Destination: {0}", drv.DriverName);
					}
				}
			}
			ClearProcessConfig();
			m_FirstInitialized = false;
			m_PipeConfig.SourceDriver = source;
			foreach (DriverWrapper drv in destList) {
				if (drv != null) {
					m_PipeConfig.Add (drv);
				}
			}
		}

		/// <summary>
		/// Perform initialization that needs to be performed once upon the first call to Run method,
		/// i.e. not during construction
		/// </summary>
		private void PerformFirstInitialization()
		{
			// Configure flatbed and doc feeder
			m_FlatbedInstalled = false;
			m_CanCheckFeeder = false;
			// Pages deleted under an earlier configuration would otherwise shift the side
			// calculation and produce placeholder images.
			if (m_InfoDriverData != null && m_InfoDriverData.PagesDeletedCount != 0)
			{
				if (PixScanTracer.Trace.Enabled())
				{
					PixScanTracer.Trace.Info ("PerformFirstInitialization: reset PagesDeletedCount = {0}", m_InfoDriverData.PagesDeletedCount);
				}
				m_InfoDriverData.PagesDeletedCount = 0;
			}
			if (m_PipeConfig.SourceDriver is FromPixImageDriver && !m_PipeConfig.SourceDriver.IsisDriver.DriverInitialized)
			{
				throw new PixDriverNotInitializedException(m_PipeConfig.SourceDriver.ToString());
			}
			if (m_PipeConfig.SourceDriver is ScanDriver)
			{
				ScanDriver scanDriver = m_PipeConfig.SourceDriver as ScanDriver;
				if (scanDriver != null)
				{
					if (scanDriver.ScanAhead.Support && scanDriver.ScanAhead.Enable)
					{
						// Run postpones an empty-feeder error only when this flag is true.
						m_MaxPageCountSet = scanDriver.ScanAhead.MaxPageCount > 0;
					}
				}
			}

			if (m_PipeConfig.SourceDriver.TagExists(TagId.PixCounter))
			{
				// The PixCounter value is read as feeder flags: an automatic feeder enables the
				// feeder check, and a scanning window plus flatbed support enables switching to
				// the flatbed.
				PixFeeder availFeeder = (PixFeeder)m_PipeConfig.SourceDriver.GetTag(TagId.PixCounter).Value;
				if ((availFeeder & PixFeeder.IsAutomatic) != 0)
				{
					m_CanCheckFeeder = true;
				}
				if ((availFeeder & PixFeeder.IsScanningWindow) != 0
					&& ((ScanDriver)m_PipeConfig.SourceDriver).ScanSource.IsValueSupported(PixScanType.Flatbed))
				{
					m_FlatbedInstalled = true;
				}
			}
			if (PixScanTracer.Trace.Enabled())
			{
				PixScanTracer.Trace.Info ("PerformFirstInitialization: m_FlatbedInstalled={0}, m_CanCheckFeeder={1}",
				                                     m_FlatbedInstalled, m_CanCheckFeeder);
			}
			// Any split mode other than Off turns splitting on; the first expected part is the
			// first half.
			m_SplitImage = false;
			m_SplitImageFirst = true;
			if (m_PipeConfig.SourceDriver.TagExists(TagId.PixSplitImage))
			{
				SplitRotateMode result = (SplitRotateMode)m_PipeConfig.SourceDriver.GetTag(TagId.PixSplitImage).Value;
				if (result != SplitRotateMode.Off)
				{
					m_SplitImage = true;
					if (PixScanTracer.Trace.Enabled())
					{
						PixScanTracer.Trace.Info ("PerformFirstInitialization: SplitImage is enabled: {0}",
						                                     result);
					}
				}
			}
			// Clears the side history so the first page follows the scan type's starting side.
			m_LastScannedSide = -1;
			m_StreamCountFront = -1;
			m_StreamCountBack = -1;
			CalculatePageSide();
			m_FirstInitialized = true;
		}

		private void ClearProcessConfig()
		{
			m_PipeConfig.Clear();
		}

		/// <summary>
		/// Execute one pipe process.
		/// </summary>
		/// <param name="runParams">Additional pipe process parameters</param>
		/// <returns>
		/// Scan results. It may contain scanned image for scanning, null - otherwise
		/// </returns>
		public PageSide Run(ProcessConfig runParams)
		{
			CheckDisposed();
			// A feeder-empty exception postponed by the previous call is thrown here, before any
			// scanning.
			CheckException();
			PageSide result = new PageSide();
			bool firstPipeRun = !m_FirstInitialized;
			if (!m_FirstInitialized)
			{
				PerformFirstInitialization();
			}

			// The info detection driver is used only for scanner sources.
			bool usingInfoDetectionDriver = 
				m_PipeConfig.SourceDriver.IsisDriver.DriverInfo.DriverType == DriverType.Scanner;
			if (PixScanTracer.Trace.Enabled())
			{
				PixScanTracer.Trace.Info("Run: Use info detection driver is {0}required", usingInfoDetectionDriver? "": "NOT ");
			}

			// Serializes Runs that share the same source driver object.
			lock (m_PipeConfig.SourceDriver)
			{
				try
				{
					bool allowToChangeSource = false;
					PixScanType scanType;
					if (m_PipeConfig.SourceDriver.IsisDriver.DriverInfo.DriverType == DriverType.Scanner
						&& m_PipeConfig.SourceDriver.TagExists(TagId.PixScanType))
					{
						scanType = (PixScanType)m_PipeConfig.SourceDriver.GetTag(TagId.PixScanType).Value;
						// Simplex scans report Feeder and may switch to the flatbed when one is
						// installed; other scan types report Flatbed or Feeder directly.
						if (scanType != PixScanType.Simplex)
						{
							if (scanType == PixScanType.Flatbed)
							{
								result.SideSource = SideSource.Flatbed;
							}
							else
							{
								result.SideSource = SideSource.Feeder;
							}
						}
						else
						{
							if (m_FlatbedInstalled)
							{
								allowToChangeSource = true;
							}
							result.SideSource = SideSource.Feeder;
						}
					}
					if (result.SideSource != SideSource.Flatbed)
					{
						if (m_CanCheckFeeder)
						{
							try
							{
								if (usingInfoDetectionDriver)
								{
									// The info driver stays linked only for the page check; the
									// finally block unlinks it.
									m_PipeConfig.SourceDriver.IsisDriver.Link(m_InfoDriver.Value.IsisDriver.Driver);
								}
								// A set low bit in the CheckPage result is treated as no page in
								// the feeder.
								if (((int)m_PipeConfig.SourceDriver.IsisDriver.CheckPage(FeederType.Auto) & 0x1) == 0x1)
								{
									bool imageDeleted =
										usingInfoDetectionDriver && !runParams.SkipBlankSide && m_InfoDriverData.PagesDeletedCount > 0;
									if (PixScanTracer.Trace.Enabled())
									{
										PixScanTracer.Trace.Info("Run - StackPage.NoPage: imageDeleted = {0}, runParams.SkipBlankSide = {1}, m_InfoDriverData.PagesDeletedCount = {2}",
										                         imageDeleted,
										                         runParams.SkipBlankSide,
										                         m_InfoDriverData.PagesDeletedCount);
									}
									// An empty feeder is tolerated only in two cases: switching to
									// the flatbed is allowed (simplex with a flatbed installed, on
									// the first run or when runParams allow it), or a deleted page
									// is pending and blank sides are not skipped. The side then
									// comes from the flatbed; in any other case
									// PixFeederEmptyException is thrown.
									if (!((allowToChangeSource && (firstPipeRun || runParams.AllowToChangeSource)) || imageDeleted))
									{
										throw new PixFeederEmptyException();
									}
									result.SideSource = SideSource.Flatbed;
								}
							}
							finally
							{
								if (usingInfoDetectionDriver)
								{
									m_PipeConfig.SourceDriver.IsisDriver.Unlink(m_InfoDriver.Value.IsisDriver.Driver);
								}
							}
						}
					}
					// When deleted pages are pending and blank sides are not skipped, every stream
					// of this side becomes a placeholder image instead of a pipe run.
					bool imageDeletedSecond = usingInfoDetectionDriver && !runParams.SkipBlankSide && m_InfoDriverData.PagesDeletedCount > 0;
					if (PixScanTracer.Trace.Enabled())
					{
						PixScanTracer.Trace.Info("Run: imageDeleted = {0}, runParams.SkipBlankSide = {1}, m_InfoDriverData.PagesDeletedCount = {2}",
						                         imageDeletedSecond,
						                         runParams.SkipBlankSide,
						                         m_InfoDriverData.PagesDeletedCount);
					}
					PixPageSide runSide = CalculatePageSide();
					// When blank sides are skipped, the number of deleted pages decides whether
					// the expected side flips.
					if (usingInfoDetectionDriver && runParams.SkipBlankSide)
					{
						if (m_InfoDriverData.PagesDeletedCount > 0)
						{
							if (PixScanTracer.Trace.Enabled())
							{
								PixScanTracer.Trace.Info ("Run - SkipBlankPage: PagesDeletedCount = {0}",
								                                     m_InfoDriverData.PagesDeletedCount);
							}
							if (m_SplitImage)
							{
								if (PixScanTracer.Trace.Enabled())
								{
									PixScanTracer.Trace.Info ("Run - SkipBlankPage: Set SplitImage first part = {0} to True",
									                                     m_SplitImageFirst);
								}
								m_SplitImageFirst = true;
							}
							if (m_StreamCountFront == -1)
							{
								m_StreamCountFront = ScanDriver.ConfiguredStreamsCount (m_PipeConfig.SourceDriver, PixPageSide.Front);
								if (PixScanTracer.Trace.Enabled())
								{
									PixScanTracer.Trace.Info ("Run - ConfiguredStreamsCount Front = {0}", m_StreamCountFront);
								}
							}
							if (m_StreamCountBack == -1)
							{
								m_StreamCountBack = ScanDriver.ConfiguredStreamsCount (m_PipeConfig.SourceDriver, PixPageSide.Back);
								if (PixScanTracer.Trace.Enabled())
								{
									PixScanTracer.Trace.Info ("Run - ConfiguredStreamsCount Back = {0}", m_StreamCountBack);
								}
							}
							// Example: front 1 and back 1 without split give 2, so one deleted
							// page leaves 1 % 2 != 0 and the side flips, while two keep it. With
							// split the divisor is 4. A total of 0 or less falls back to 1, where
							// nothing flips.
							int streamsCount = 1;
							if (m_StreamCountFront >= 0 && m_StreamCountBack >= 0)
							{
								streamsCount = m_StreamCountFront + m_StreamCountBack;
								if (m_SplitImage)
								{
									streamsCount *= 2;
								}
								if (streamsCount <= 0)
								{
									streamsCount = 1;
								}
							}
							if ((m_InfoDriverData.PagesDeletedCount % streamsCount) != 0)
							{
								runSide = CalculatePageSide(true);
							}
						}
						// Resets the counter and the endorsers so the skipped pages are not
						// counted again.
						m_InfoDriverData.PagesDeletedCount = 0;
						m_InfoDriverData.ResetEndorsers();
					}
					// Pipes are rebuilt for the expected side before any stream runs.
					m_PipeConfig.UpdatePipes(runSide);
					if (PixScanTracer.Trace.Enabled())
					{
						PixScanTracer.Trace.Info("Run - Driver {0}: Configured {1} stream(s) for {2} side ",
						                                     m_PipeConfig.SourceDriver.DriverName,
						                                     m_PipeConfig.StreamsCount, (runSide==PixPageSide.Front)? "front" : "back");
					}
					bool actualSideHasBeenDetected = false;
					m_HWSeparatorDetected = false;
					// Runs each stream in order, or fakes it; the first stream fixes the actual
					// side and fills the side-wide information.
					for (int stream = 0; stream < m_PipeConfig.StreamsCount; ++stream)
					{
						if (PixScanTracer.Trace.Enabled())
						{
							PixScanTracer.Trace.Info ("Run: Scan stream no {0}", stream);
						}
						PixImage scannedImage;
						if (imageDeletedSecond)
						{
							scannedImage = new PixImage();
						}
						else
						{
							// The info driver is attached only until the side has been detected,
							// that is, for the first stream.
							scannedImage = RunImage(runParams, stream, usingInfoDetectionDriver && !actualSideHasBeenDetected);
						}
						if (imageDeletedSecond)
						{
							scannedImage.Features.BlankPage = true;
							scannedImage.Features.PageDeleted = true;
							// Each placeholder uses up one pending deleted page.
							--m_InfoDriverData.PagesDeletedCount;
							if (PixScanTracer.Trace.Enabled())
							{
								PixScanTracer.Trace.Info("Run - imageDeleted: PagesDeletedCount = {0}", m_InfoDriverData.PagesDeletedCount);
							}
						}
						if (scannedImage != null) 
						{
							if (usingInfoDetectionDriver)
							{
								FillImageFeatures(scannedImage);
							}
							// The stream index is stored in the features so consumers can match
							// images to streams.
							scannedImage.Features.Add("StreamID", stream);
							result.Streams.Add(scannedImage);
						}
						if (!actualSideHasBeenDetected)
						{
							result.SideID = ScannedSide();
							if (PixScanTracer.Trace.Enabled())
							{
								PixScanTracer.Trace.Info("Run - Scanned side: {0}", result.SideID == PixPageSide.Front? "Front": "Back");
								if (m_SplitImage)
								{
									PixScanTracer.Trace.Info("Run - First stream: SplitImage first part: {0}", m_SplitImageFirst);
								}
							}
							// If the device reports a different side while deleted pages are still
							// pending, pipes are rebuilt for the reported side before the
							// remaining streams run.
							if (runSide != result.SideID && m_InfoDriverData.PagesDeletedCount > 0)
							{
								if (PixScanTracer.Trace.Enabled()) {
									PixScanTracer.Trace.Info("Run - The requested pageside {0} has been deleted. Switching to current pageside {1}. PagesDeletedCount = {2}", runSide, result.SideID, m_InfoDriverData.PagesDeletedCount);
								}
								m_PipeConfig.UpdatePipes(result.SideID);
								if (PixScanTracer.Trace.Enabled())
								{
									PixScanTracer.Trace.Info("Run - Driver {0}: Reconfigured {1} stream(s) for {2} side ",
									                         m_PipeConfig.SourceDriver.DriverName,
									                         m_PipeConfig.StreamsCount, (result.SideID == PixPageSide.Front)? "front" : "back");
								}
							}
							if (!imageDeletedSecond)
							{
								// After a real scan, any pending deleted pages are discarded.
								m_InfoDriverData.PagesDeletedCount = 0;
							}
							CheckHWJobSeparator();
							if (usingInfoDetectionDriver)
							{
								FillSideInfo(result);
								m_InfoDriverData.ResetEndorsers();
							}
							actualSideHasBeenDetected = true;
						}
					}
					if (m_SplitImage)
					{
						// Flips after every Run so CalculatePageSide knows which split part comes
						// next.
						m_SplitImageFirst = !m_SplitImageFirst;
						if (PixScanTracer.Trace.Enabled())
						{
							PixScanTracer.Trace.Info ("Run: Expected next SplitImage first part = {0}",
							                                     m_SplitImageFirst);
						}
					}
				}
				catch (PixFeederEmptyException ex)
				{
					if (PixScanTracer.Trace.Enabled())
					{
						PixScanTracer.Trace.Info ("Run - Scan image failed: {0}", ex.Message);
					}
					// With a scan-ahead page limit and at least one image, the exception is stored
					// and the partial result is returned; CheckException raises it on the next
					// Run.
					if (m_MaxPageCountSet && result.Streams.Count > 0)
					{
						PixScanTracer.Trace.Info ("Run - Exception is not thrown; side.Streams.Count = {0}", result.Streams.Count);
						m_Exception = ex;
					}
					else
					{
						throw;
					}
				}
				finally
				{
					// A multi-stream Run resets the current stream to 0, which records the last
					// stream, and then unlinks. A single-stream pipe stays linked and
					// GetStreamPipe reuses it on the next Run.
					if (m_PipeConfig.StreamsCount > 1)
					{
						m_PipeConfig.CurrentStream = 0;
						m_PipeConfig.UnlinkStreamPipe();
					}
				}
			}
			if (m_HWSeparatorDetected)
			{
				if (PixScanTracer.Trace.Enabled())
				{
					PixScanTracer.Trace.Info ("Detected HW job separator");
				}
				result.HWSeparator = true;
			}
			// Copies side-level data into each stream image once scanning has finished and the
			// lock is released.
			PropagateFeaturesToSideStreams(result);
			return result;
		}

		private static void PropagateFeaturesToSideStreams(PageSide side)
		{
			foreach (PixImage image in side.Streams)
			{
				image.Features.PageSide = side.SideID;
				image.Features.HardwareJobSeparator = side.HWSeparator;
				image.Features.BarcodeList = side.Barcodes;
				// Only the first endorser entry's string is used; it is empty when there are none.
				image.Features.EndorserString = side.EndorserInformationList.Count > 0? side.EndorserInformationList[0].LastEndorserString : string.Empty;
			}
		}

		private void CheckException()
		{
			// Clears the stored exception before throwing so it is raised only once.
			if (m_Exception != null)
			{
				Exception ex = m_Exception;
				PixScanTracer.Trace.Info("Stored exception: {0}", ex.Message);
				m_Exception = null;
				throw ex;
			}
		}

		// Calls after the scan, using properties of source driver, which
		// are set during scan. They don't understand, which stream this hardware separator
		// detected
		private void CheckHWJobSeparator()
		{
			// A nonzero tag value means a separator was detected, and a missing tag reads as 0;
			// the result replaces the flag's current value.
			m_HWSeparatorDetected = m_PipeConfig.SourceDriver.SafeGetTagValue(TagId.HardwareJobSeparatorDetected, 0) != 0;
		}
		
		private void FillImageFeatures(PixImage image)
		{
			// The blank flag reported by the info driver for the last run is copied onto the
			// image.
			if ((bool)m_InfoDriver.Value.GetTag(TagId.BlankPage).Value)
			{
				image.Features.BlankPage = true;
				if (PixScanTracer.Trace.Enabled())
				{
					PixScanTracer.Trace.Info ("FillImageFeatures: image is BlankPage");
				}
			}
		}
		
		private void FillSideInfo(PageSide side)
		{
			// Barcodes and endorser entries collected by the info driver are added to the side.
			foreach (Barcode barcode in (BarcodeList)m_InfoDriver.Value.GetTag(TagId.Barcodes).Value)
			{
				side.Barcodes.Add(barcode);
			}
			ReadOnlyCollection<EndorserInformation> endorserInfo = m_InfoDriverData.EndorserInformationList;
			if (endorserInfo.Count > 0)
			{
				side.AddEndorserInformationRange(endorserInfo);
			}
		}

		private PixPageSide ScannedSide()
		{
			// A side reported by the device wins over the calculated one; it is saved as an int
			// for the next CalculatePageSide.
			m_LastScannedSide = (int)(m_PipeConfig.SourceDriver.TagExists(TagId.PixEDside)
			                          ? (PixPageSide)m_PipeConfig.SourceDriver.GetTag(TagId.PixEDside).Value
			                          : CalculatePageSide());
			return (PixPageSide) m_LastScannedSide;
		}

		/// <summary>
		/// Predicts the side of the next page from the scan type, m_LastScannedSide and the split
		/// state. Scan types without a case, and sources without the tag, give Front.
		/// </summary>
		private PixPageSide CalculatePageSide(bool trackDeletedPages = false)
		{
			if (PixScanTracer.Trace.Enabled())
			{
				PixScanTracer.Trace.Info("CalculatePageSide: trackDeletedPages = {0}", trackDeletedPages);
			}
			PixPageSide sideId = PixPageSide.Front;
			if (m_PipeConfig.SourceDriver.TagExists(TagId.PixScanType))
			{
				PixScanType sourceAttachmentType = (PixScanType)m_PipeConfig.SourceDriver.GetTag(TagId.PixScanType).Value;
				if (PixScanTracer.Trace.Enabled())
				{
					PixScanTracer.Trace.Info("CalculatePageSide: scanType = {0}, LastScannedSide = {1}",
					                         sourceAttachmentType,  m_LastScannedSide);
				}
				switch (sourceAttachmentType)
				{
				case PixScanType.Duplex:
					if (m_LastScannedSide == -1)
					{
						sideId = PixPageSide.Front;
					}
					else if (m_SplitImage)
					{
						if (PixScanTracer.Trace.Enabled()) {
							PixScanTracer.Trace.Info ("CalculatePageSide Duplex: handle switch side, SplitImage first part = {0}",
							                                     m_SplitImageFirst);
						}
						// In split duplex mode the side alternates only when a first part is
						// expected. Example: last side Front with a first part expected gives
						// Back; with a second part expected it stays Front.
						if (m_SplitImageFirst)
						{
							sideId = (m_LastScannedSide == (int)PixPageSide.Back)? PixPageSide.Front: PixPageSide.Back;
						}
						else
						{
							sideId = (m_LastScannedSide == (int)PixPageSide.Front)? PixPageSide.Front: PixPageSide.Back;
						}
					}
					else
					{
						sideId = (m_LastScannedSide == (int)PixPageSide.Back)? PixPageSide.Front: PixPageSide.Back;
					}
					break;
				case PixScanType.BackOnly:
					sideId = PixPageSide.Back;
					break;
				case PixScanType.FrontOnly:
					sideId = PixPageSide.Front;
					break;
				case PixScanType.Reverse:
					// Reverse starts with Back and then alternates by the same rules with the
					// sides swapped.
					if (m_LastScannedSide == -1)
					{
						sideId = PixPageSide.Back;
					}
					else if (m_SplitImage)
					{
						if (PixScanTracer.Trace.Enabled()) {
							PixScanTracer.Trace.Info ("CalculatePageSide BackFront: change SplitImage first part = {0}",
							                                     m_SplitImageFirst);
						}
						if (m_SplitImageFirst)
						{
							sideId = (m_LastScannedSide == (int)PixPageSide.Front)? PixPageSide.Back: PixPageSide.Front;
						}
						else
						{
							sideId = (m_LastScannedSide == (int)PixPageSide.Front)? PixPageSide.Front: PixPageSide.Back;
						}
					}
					else
					{
						sideId = (m_LastScannedSide == (int)PixPageSide.Front)? PixPageSide.Back: PixPageSide.Front;
					}
					break;
				}
				// trackDeletedPages flips the result for Duplex and Reverse. In split mode it
				// flips only when a first part is expected, and otherwise keeps the side.
				if (trackDeletedPages &&
					(sourceAttachmentType == PixScanType.Duplex || sourceAttachmentType == PixScanType.Reverse))
				{
					if (m_SplitImage)
					{
						if (PixScanTracer.Trace.Enabled())
						{
							PixScanTracer.Trace.Info ("CalculatePageSide trackDeletedPages: m_SplitImageFirst = {0}, sideId = {1}",
							                                     m_SplitImageFirst, sideId);
						}
						if (m_SplitImageFirst)
						{
							sideId = (sideId == PixPageSide.Front)? PixPageSide.Back: PixPageSide.Front;
						}
						else
						{
							sideId = (sideId == PixPageSide.Front)? PixPageSide.Front: PixPageSide.Back;
						}
					}
					else
					{
						sideId = (sideId == PixPageSide.Front)? PixPageSide.Back: PixPageSide.Front;
					}
				}
			}
			if (PixScanTracer.Trace.Enabled())
			{
				PixScanTracer.Trace.Info ("CalculatePageSide return sideId = {0}", sideId);
			}
			return sideId;
		}

		/// <summary>
		/// RunImage driver pipe.
		/// </summary>
		/// <param name="streamNo">
		/// Index of the stream to run in the pipeline.
		/// </param>
		/// <param name="runParams">
		/// Additional pipe process parameters. 
		/// </param>
		/// <param name="useInfoDetectionDriver"></param>
		/// <returns>
		/// The scanned image if the destination driver is ToImage driver.
		/// Otherwise result is the image, which might be either might be either MetaPix or software pixm.
		/// </returns>
		private PixImage RunImage(ProcessConfig runParams, int streamNo, bool useInfoDetectionDriver)
		{
			// Setting the stream first lets PrepareToScan and GetStreamPipe use it, and records
			// the previous stream for unlinking.
			m_PipeConfig.CurrentStream = streamNo;
			m_PipeConfig.PrepareToScan(runParams.AlwaysPreview);
			Pipe pipe = m_PipeConfig.GetStreamPipe();
			PixImage scannedImage = null;
			try
			{
				OnPipeCreated(pipe);
				if (m_PipeConfig.NeedPreviewDriver)
				{
					// The preview driver is split off at the destination so it receives a copy of
					// the image.
					pipe.Split (m_PipeConfig.GetDestinationDriver(), m_PipeConfig.PreviewDriver);
				}
				if (useInfoDetectionDriver)
				{
					// The info driver is attached to the pipe at the source.
					pipe.Add(m_PipeConfig.SourceDriver, m_InfoDriver.Value);
				}
				try
				{
					pipe.Run();
					scannedImage = m_PipeConfig.ScannedImage;
					if (PixScanTracer.Trace.Enabled())
					{
						if (useInfoDetectionDriver)
						{
							PixScanTracer.Trace.Info ("RunImage: PagesDeletedCount = {0}", m_InfoDriverData.PagesDeletedCount);
						}
						if (scannedImage != null)
						{
							PixScanTracer.Trace.Info ("RunImage: scannedImage.Width = {0}, scannedImage.Height = {1}, scannedImage.ColorFormat = {2}",
							                                     scannedImage.Width, scannedImage.Height, scannedImage.ColorFormat);
						}
						else
						{
							PixScanTracer.Trace.Info ("RunImage: scannedImage = null");
						}
					}
					if (scannedImage != null)
					{
						scannedImage.StorageInformation = m_PipeConfig.ScannedImageStorageInfo;
					}
				}
				catch (PixJobSeparatorException)
				{
					if (PixScanTracer.Trace.Enabled())
					{
						PixScanTracer.Trace.Info ("Detected HW job separator");
					}
					m_HWSeparatorDetected = true;
					// The AllCopies modes run the pipe again for the image. The halt modes return
					// null while the separator flag stays set. Any other mode also leaves the
					// image null.
					switch(((ScanDriver)m_PipeConfig.SourceDriver).HWJobSeparator.Value)
					{
					case PixHWJobSepMode.AllCopies:
						// restart scan
					case PixHWJobSepMode.AllCopiesDetect:
						pipe.Run();
						scannedImage = m_PipeConfig.ScannedImage;
						if (scannedImage != null)
						{
							scannedImage.StorageInformation = m_PipeConfig.ScannedImageStorageInfo;
						}
						break;
					case PixHWJobSepMode.HaltAndEmpty:
						// fall through
					case PixHWJobSepMode.Halt:
						// fall through
					case PixHWJobSepMode.HaltAllCopies:
						// fall through
					case PixHWJobSepMode.HaltAndEmptyAllCopies:
						scannedImage = null;
						break;
					}
				}
			}
			finally
			{
				if (useInfoDetectionDriver)
				{
					// Removes the extra drivers and marks the image deleted when pages are pending
					// and blank sides are not skipped.
					pipe.Remove(m_InfoDriver.Value);
					if (scannedImage != null)
					{
						scannedImage.Features.PageDeleted = !runParams.SkipBlankSide && m_InfoDriverData.PagesDeletedCount > 0;
					}
				}
				if (m_PipeConfig.NeedPreviewDriver)
				{
					pipe.Remove(m_PipeConfig.PreviewDriver);
				}
				OnUnlinkPipe(pipe);
				// Runs last, after the unlink handlers have seen the pipe, because it clears the
				// preview image and restores file settings.
				m_PipeConfig.CleanupAfterScan();
				
			}
			if (scannedImage != null) {
				scannedImage.ChangeMemoryPressure();
			}
			return scannedImage;
		}

		private void OnPipeCreated (Pipe pipe)
		{
			if (PipeCreated != null) {
				PipeCreated(this, new PipeEventArgs(pipe));
			}
		}

		private void OnUnlinkPipe (Pipe pipe)
		{
			if (BeforePipeUnlink != null) {
				BeforePipeUnlink(this, new PipeEventArgs(pipe));
			}
		}

		/// <summary>
		/// Execute pipe process with default settings.
		/// </summary>
		/// <returns>Scanned image.</returns>
		public PageSide Run() 
		{
			// Uses a default ProcessConfig for the run parameters.
			return Run(new ProcessConfig()); 
		}
	}
}
