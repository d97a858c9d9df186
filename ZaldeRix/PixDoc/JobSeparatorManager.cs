using System;
using ZaldeRix.PixScan;

namespace ZaldeRix.PixDoc
{
	/// <summary>
	/// Route all job separator detections to individuals filters.
	/// </summary>
	public static class JobSeparatorManager
	{
		/// <summary>
		/// The method for detecting job separator using one jobSeparatorCollection.
		/// PixColorFormat is not important for running Detect function.
		/// </summary>
		/// <param name="jobSeparators">JobSeparatorCollection to detect JobSeparator</param>
		/// <param name="image">Image to detect job separator</param>
		/// <returns>JobSeparatorCollectionItem for which there is detected job separator</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when one or more required arguments are null.</exception>
		public static JobSeparator Detect(JobSeparatorCollection jobSeparators, PixImage image)
		{
			// Wraps the single image in a new side, so side-level data such as hardware barcodes
			// or separator flags are absent.
			var side = new PageSide();
			side.Streams.Add(image);
			return Detect(jobSeparators, side);
		}

		/// <summary>
		/// The method for detecting job separator using on jobSeparator.
		/// PixColorFormat is not important for running Detect function.
		/// </summary>
		/// <param name="jobSeparator">JobSeparator to detect job separator</param>
		/// <param name="image">Image to detect job separator</param>
		/// <returns>True if some job separator is detected</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when one or more required arguments are null.</exception>
		public static Boolean Detect(JobSeparator jobSeparator, PixImage image)
		{
			if (jobSeparator == null)
			{
				throw new ArgumentNullException("jobSeparator");
			}
			if (image == null)
			{
				throw new ArgumentNullException("image");
			}

			var side = new PageSide();
			side.Streams.Add(image);
			return jobSeparator.Detect(side);
		}

		/// <summary>
		/// The method for detecting job separator using on jobSeparator.
		/// PixColorFormat is not important for running Detect function.
		/// </summary>
		/// <param name="jobSeparator">JobSeparator to detect job separator</param>
		/// <param name="side">Side to detect job separator</param>
		/// <returns>True if some job separator is detected</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when one or more required arguments are null.</exception>
		public static Boolean Detect(JobSeparator jobSeparator, PageSide side)
		{
			if (jobSeparator == null)
			{
				throw new ArgumentNullException("jobSeparator");
			}
			if (side == null)
			{
				throw new ArgumentNullException("side");
			}

			return jobSeparator.Detect(side);
		}

		/// <summary>
		/// The method for detecting job separator using one jobSeparatorCollection
		/// </summary>
		/// <param name="jobSeparators">JobSeparatorCollection to detect JobSeparator</param>
		/// <param name="side">PageSide to detect JobSeparator</param>
		/// <returns>JobSeparatorCollectionItem for which there is detected job separator</returns>
		/// <exception cref="System.ArgumentNullException">Thrown when one or more required arguments are null.</exception>
		public static JobSeparator Detect(JobSeparatorCollection jobSeparators, PageSide side)
		{
			if (jobSeparators == null)
			{
				throw new ArgumentNullException("jobSeparators");
			}
			if (side == null)
			{
				throw new ArgumentNullException("side");
			}

			// Items are tried in insertion order and the first separator that detects wins; later
			// ones are not run, so a page-count separator placed later does not count that side.
			foreach (var jobSeparatorCollectionItem in jobSeparators)
			{
				//If Job Separator detection is without ColorFormat or this ColorFormat is into Images then
				if ((jobSeparatorCollectionItem.Format == ColorFormat.Empty) || IsSideContainsColorFormat(side, jobSeparatorCollectionItem.Format))
				{
					//If the Job Separator if detected then
					if (jobSeparatorCollectionItem.Separator.Detect(side))
					{
						//Separator is returned
						return jobSeparatorCollectionItem.Separator;
					}
				}
			}
			// Null means no rule matched on this side.
			return null;
		}

		private static Boolean IsSideContainsColorFormat(PageSide side, ColorFormat format)
		{
			// Uses ColorFormat equality; a side with no streams never matches.
			return side.Streams.Exists(image => image.ColorFormat == format);
		}
	}
}
