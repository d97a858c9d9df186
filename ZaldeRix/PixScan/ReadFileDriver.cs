/*
 * Opens an image file for reading through PixIFManager and binds the returned PixIFDriver to this
 * wrapper's native driver. It then exposes image properties read from tags and static queries
 * about supported formats. Every OpenFile overload passes through to the five-argument one,
 * filling in Default mode, Read access, ReadWriteAccess sharing and a null rio. Opening and
 * closing both hold SyncRoot. Opening first closes any file already open, and a failed open
 * releases the manager's reference and rethrows.
 */
using System;
using System.Collections.Generic;
using ZaldeRix.Drivers;
using ZaldeRix.Annotation;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixScan
{
	//
	// Proxy class to IsisRead driver
	//
	public class ReadFileDriver : FileDriver
	{
        public ReadFileDriver() : base("PIXFREAD")
        {
        }

#region Implementation of 	OpenFile member functions 
      public void OpenFile(string fileName, OpenFileMode openMode, PixFileAccess accessMode, PixFileShare shareMode, IReplaceableIO rio)
		{
            lock (SyncRoot)
            {
			    CheckDisposed();
			    // Any file still open is released first, so one wrapper holds at most one file.
			    CloseFile();

			    try 
			    {
				    if (PixScanTracer.Trace.Enabled())
				    {
					    PixScanTracer.Trace.Info("Opening file {0} for read.", fileName);
				    }

					m_IfDriver = PixIFManager.Instance.GetReadFileDriver(fileName, openMode, accessMode, shareMode, rio);
					// Only runs if GetReadFileDriver succeeded. If this line throws, the catch
					// still releases the file through the driver's RIO.
					m_IfDriver.SetupReadFileDriver(IsisDriver.Driver);
			    }
			    catch (PixException e)
			    {
				    if (PixScanTracer.Trace.Enabled())
				    {
					    PixScanTracer.Trace.Error("Can't open {0}. Error: {1}", fileName, e.Message);
				    }
					// If GetReadFileDriver threw, m_IfDriver is still null because CloseFile
					// cleared it, so the caller's rio is used; otherwise the driver's own RIO is
					// used.
					PixIFManager.Instance.CloseFile(fileName, true, m_IfDriver == null ? rio : m_IfDriver.RIO);
				    m_IfDriver = null;
				    throw;	// forward exception
			    }
            }
		}

		public void OpenFile(string fileName, OpenFileMode openMode, PixFileAccess accessMode, PixFileShare shareMode)
		{
			OpenFile(fileName, openMode, accessMode, shareMode, null);
		}

		public void OpenFile(string fileName, OpenFileMode openMode, PixFileAccess accessMode, IReplaceableIO rio)
		{
			OpenFile(fileName, openMode, accessMode, PixFileShare.ReadWriteAccess, rio);
		}

        public void OpenFile(string fileName, OpenFileMode openMode, PixFileAccess accessMode)
		{
			OpenFile(fileName, openMode, accessMode, PixFileShare.ReadWriteAccess, null);
		}

		public void OpenFile(string fileName, OpenFileMode openMode, IReplaceableIO rio)
		{
			OpenFile(fileName, openMode, PixFileAccess.Read, PixFileShare.ReadWriteAccess, rio);
		}

        public void OpenFile(string fileName, OpenFileMode openMode)
        {
            OpenFile(fileName, openMode, PixFileAccess.Read, PixFileShare.ReadWriteAccess, null);
        }

		public void OpenFile(string fileName, PixFileAccess accessMode, IReplaceableIO rio)
		{
			OpenFile(fileName, OpenFileMode.Default, accessMode, PixFileShare.ReadWriteAccess, rio);
		}

		public void OpenFile(string fileName, IReplaceableIO rio)
		{
			OpenFile(fileName, OpenFileMode.Default, PixFileAccess.Read, PixFileShare.ReadWriteAccess, rio);
		}

         public void OpenFile(string fileName)
         {
            OpenFile(fileName, OpenFileMode.Default, PixFileAccess.Read, PixFileShare.ReadWriteAccess, null);
         }
#endregion

		public override void CloseFile()
		{
            lock (SyncRoot)
            {
                base.CheckDisposed();

                if (m_IfDriver != null)
                {
                    // Read while m_IfDriver is still set. FileName calls CheckFileOpened, which
                    // throws if the driver reports that the file is not open.
                    string fileName = FileName;

                    // These three steps undo OpenFile's setup: the driver pointer tag is zeroed,
                    // this driver is unsubscribed, and the manager reference is released with the
                    // same RIO.
                    SetTag(new TagIntPtr(TagId.IDRIVER_DRIVERPTR, IntPtr.Zero));
                    m_IfDriver.UnsubscribeFileDriver(IsisDriver.Driver);
					PixIFManager.Instance.CloseFile(fileName, true, m_IfDriver.RIO);

                    m_IfDriver = null;
                }

                base.CloseFile();
            }
		}

		public int StripBytesCount
		{
			get 
			{
				CheckFileOpened(); 
				// Non-TIFF files report 0, and CompressionRatio then also returns 0.
				return (FileType == PixFileType.TIFF) ? (int)GetTag(TagId.TIFF_STRIPBYTECOUNTS).Value : 0;
			}
		}

		public int CompressionRatio
		{
			get
			{
				CheckFileOpened(); 
				int ret = 0;

				try
				{
					// Calculate
					int uncomprSize = this.ImageWidth * this.ImageLength * this.BitsPerSample * this.SamplesPerPixel / 8;        
					int comprSize =  this.StripBytesCount;

					if(comprSize!=0 && uncomprSize != 0)
					{
						// Example: 125000 uncompressed bytes over 25000 strip bytes gives 5. If
						// 1000 uncompressed bytes grow to 3000, the result is -3, so negative
						// values mean expansion.
						ret = (uncomprSize > comprSize) ? (uncomprSize / comprSize) : ( - (comprSize / uncomprSize));
					}
				}
				catch(PixException)
				{
					// Any tag read failure reports a ratio of 0 instead of throwing.
					ret = 0;
				}
				return ret;
			}
		}

		public int ImageWidth
		{
			get 
			{
				CheckFileOpened(); 
				return (int)GetTag(TagId.TIFF_IMAGEWIDTH).Value;
			}
		}

		public int ImageLength
		{
			get 
			{
				CheckFileOpened(); 
				return (int)GetTag(TagId.TIFF_IMAGELENGTH).Value;
			}
		}
		
		public new ColorFormat ColorFormat
		{
			get
			{
				CheckFileOpened(); 
				return base.ColorFormat;
			}
		}

		public new int SamplesPerPixel
		{
			get
			{
				CheckFileOpened(); 
				return base.SamplesPerPixel;
			}
		}

		public new int BitsPerSample
		{
			get
			{
				CheckFileOpened(); 
				return base.BitsPerSample;
			}
		}

		public new PixPhotometric Photometric
		{
			get
			{
				CheckFileOpened(); 
				return base.Photometric;
			}
		}

        public new PixCompression Compression
		{
			get
			{
				CheckFileOpened(); 
				return base.Compression.Value;
			}
		}

        //
        // Gets or sets PDF rendering settings of the environment.
        //
        public static PDFRenderingSettings PDFRendering
        {
            get
            {
                return PixIFEnvironment.Instance().PDFRendering;
            }

            set
            {
                // Static setting on the shared environment, so it affects every reader, not just
                // this instance.
                PixIFEnvironment.Instance().PDFRendering = value;
            }
        }

        internal override List<Bookmark> GetBookmarks()
        {
            CheckFileOpened();
            if (PixFileType.PDF != FileType )
            {
                // Only PDF files have bookmarks; other types get an empty list, never null.
                return new List<Bookmark>();
            }
            return m_IfDriver.GetBookmarks();
        }
   
        //
        // a map type of packaging to its description
        //		for supported file formats(read)
        //
        public static FileTypes SupportedFileTypes
        {
            get
            {
                // A new map is built on each access, reflecting the read drivers available at that
                // moment.
                return new FileTypes(true);
            }
        }
      
        //
        // color formats supported by given packaging(read)
        //
        public static ColorFormats SupportedColorFormats(PixFileType packaging)
        {
            return new ColorFormats(packaging, true);
        }

        //
        // compressions supported for a given packaging and color format(read)
        //
        public static Compressions SupportedCompressions(PixFileType packaging, ColorFormat colorFormat)
        {
            return new Compressions(packaging, colorFormat, true);
        }
	}
}
