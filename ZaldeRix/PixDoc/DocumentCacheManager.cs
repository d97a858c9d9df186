/*
 * Extends the cache manager so that an image leaving memory is first written to a temporary file
 * when it is modified or has no source file. The UnloadImage override hands such images to
 * SaveToTempStorageWorkflow. On an image's first save, SaveImage picks a random file in
 * CacheFolder, records it on the image and adds the image to m_SavedImages. Later saves overwrite
 * that recorded file. DeleteTemporaryFiles walks m_SavedImages under SyncRoot, deleting each file
 * and clearing the image's temp record.
 */
using System;
using System.Collections.Generic;
using System.IO;

using ZaldeRix.Caching;
using ZaldeRix.PixCore;
using ZaldeRix.PixImaging;
using ZaldeRix.PixScan;

namespace ZaldeRix.PixDoc
{

	public class DocumentCacheManager : CacheManager
	{
		public void DeleteTemporaryFiles()
		{
			lock (SyncRoot)
			{
				foreach (PixImage image in m_SavedImages)
				{
					String tempName = String.Empty;
					// If Delete throws, the warning is traced and the loop goes on. The image then
					// keeps its TempStorageInformation, because the line that clears it is
					// skipped.
					try
					{
						tempName = image.Features.TempStorageInformation.FileName;
						File.Delete(tempName);
						image.Features.TempStorageInformation = null;
					}
					catch (Exception)
					{
						PixDocTracer.Trace.Warning("File {0} is not correctly deleted", tempName);
					}
				}
			}
		}

		protected override void UnloadImage(PixImage imageForUnload)
		{
			#region body

			try
			{
				// An unmodified image that has storage information is not written again. If saving
				// throws, the catch also skips UnloadFromMemory, so the image stays loaded.
				if (imageForUnload.Modified || imageForUnload.StorageInformation == null)
				{
					SaveToTempStorageWorkflow(imageForUnload);
				}
				imageForUnload.UnloadFromMemory();
			}
			catch (Exception)
			{
				if (PixDocTracer.Trace.Enabled())
				{
					PixDocTracer.Trace.Warning("Image from cache don't save to temporaty storage correctly");
				}
			}

			#endregion body
		}

        private void SaveToTempStorageWorkflow(PixImage image)
        {
        	if (PixDocTracer.Trace.Enabled())
        	{
        		PixDocTracer.Trace.Info("Image should be saved to the temp storage");
        	}

			var tempStorageInfo = image.Features.TempStorageInformation;

			// An image saved before already has a temp record, so its own file is overwritten. No
			// new file or new list entry is created.
			if (tempStorageInfo != null)
			{
				PixImageStorage.Save(image, tempStorageInfo, PageInsertMode.LastPage, OpenFileMode.OverwriteOrCreatePixTIFFile);
			}
			else
			{
				SaveImage(image);
			}
        }


		/// <summary>
		/// Example: an image with no source file is saved as PixTIFF in its color format, or the
		/// nearest one the writer accepts, with the first compression other than none offered for it.
		/// </summary>
		private void SaveImage(PixImage image)
		{
			var tempStorageName = Path.Combine(CacheFolder, Path.GetRandomFileName());

			PixFileType fileType;
			PixCompressionSettings settings;

			// Keeps the source file type and compression when they are known. Otherwise it asks
			// the writer for a color format and compression that PixTIFF accepts, starting from
			// Unknown compression.
			if (image.StorageInformation != null)
			{
				fileType = image.StorageInformation.FileType;
				settings = image.StorageInformation.OriginalCompressionSettings;
			}
			else
			{
				ColorFormat correctColorFormat;
				PixCompression validCompression;
				WriteFileDriver.ApproximateSaveSettings(PixFileType.PixTIFF, image.ColorFormat, PixCompression.Unknown, out correctColorFormat, out validCompression);
				fileType = PixFileType.PixTIFF;
				settings = new PixCompressionSettings(correctColorFormat, validCompression);
			}

			var tempInformation = new PixStorageInformation(tempStorageName, 0, fileType, settings, null);

			try
			{
				PixImageStorage.Save(image, tempInformation.FileType, tempInformation.FileName, 0, tempInformation.OriginalCompressionSettings, OpenFileMode.OverwriteOrCreatePixTIFFile, PageInsertMode.LastPage);
			}
			catch (PixInvalidFileFormatException)
			{
				PixImageStorage.Save(image, tempInformation.FileType, tempInformation.FileName, 0, PixCompressionSettings.None, OpenFileMode.OverwriteOrCreatePixTIFFile, PageInsertMode.LastPage);
			}

			// The image is listed and given its temp record only after a save succeeds, so
			// DeleteTemporaryFiles finds a real file name.
			m_SavedImages.Add(image);
			image.Features.TempStorageInformation = tempInformation;

			if (PixDocTracer.Trace.Enabled())
			{
				PixDocTracer.Trace.Info("Image was saved to the {0} file", tempInformation.FileName);
			}
		}

		#region Fields

		private readonly List<PixImage> m_SavedImages = new List<PixImage>();

		#endregion Fields
	}
}
