using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Runtime.InteropServices;
using ZaldeRix.PixIp.Serialization;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// Represents a filter that can apply an ordered list of other filters to an
	/// image.
	/// </summary>
	[Serializable]
	public class PixIpFilterProcessor : PixIpFilter
	{
		#region Constructor and Factory Methods

		/// <summary>
		/// Deep copy: each child filter is cloned into a new collection owned by this processor, so
		/// the copy shares no filters or list with the original.
		/// </summary>
		private PixIpFilterProcessor(PixIpFilterProcessor other):
			base(other)
		{
			m_filterList = new PixIpFilterCollection(this);
			foreach (PixIpFilter filter in other.m_filterList)
				m_filterList.Add(filter.Clone());
		}

		/// <summary>
		/// Creates a PixIpFilterProcessor
		/// </summary>
		public PixIpFilterProcessor()
		{
			m_filterList = new PixIpFilterCollection(this);
		}

		public virtual PixIpImageResult Run(PixImage image)
		{
			// The lock is held across the whole run, so the filter list cannot be changed while it
			// is in use.
			Lock();
			try
			{
				PixIpImageResult result = new PixIpImageResult();
				using (PixIpImage input = new PixIpImage(image))
				using (PixIpImage output = Run(input, result.Results))
				{
					// A null output is passed on as a result with no image.
					if (output != null)
						result.Image = output.ToPixImage();
					return result;
				}
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// Runs the filters in list order. Each filter's result is stored under the filter; an
		/// image a filter returns becomes the source of the next filter.
		/// </summary>
		/// <returns>The image of the last filter that returned one, or null if none did.</returns>
		internal PixIpImage Run(PixIpImage srcImage, Dictionary<PixIpFilter, PixIpResult> results)
		{
			PixIpImage output = null;
			PixIpImage current = srcImage;
			try
			{
				foreach (PixIpFilter filter in m_filterList)
				{
					PixIpResult filterResult = new PixIpResult();
					IPixIpImage processedImage = filter.RunFilter(current, filterResult);
					results[filter] = filterResult;
					if (processedImage != null)
					{
						current.DetachImage(processedImage);
						if (output == null)
							output = new PixIpImage();
						output.SetSourceImage(processedImage);
						current = output;
					}
				}
			}
			catch
			{
				if (output != null)
					output.Dispose();
				throw;
			}
			return output;
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets the list of filters managed by this PixIpFilterProcessor object
		/// </summary>
		[XmlArrayItem(typeof(CustomSerializer<PixIpFilter>), ElementName = "PixIpFilter")]
		public Collection<PixIpFilter> FilterList
		{
			// The lock only guards handing out the reference; callers then change the list without
			// it.
			get { Lock(); try { return m_filterList; } finally { Unlock(); } }
		}

		#endregion

		#region Overrides of PixIpFilter
		/// <summary>
		/// [Internal] Gets a function pointer to the filter's implementation function
		/// </summary>
		/// <param name="srcImage">Source image to filter</param>
		/// <param name="filterResult">PixIpResult to store additional process information</param>
		/// <returns>Pointer to a filter instantiation</returns>
		internal override IPixIpImage RunFilter(PixIpImage srcImage, PixIpResult filterResult)
		{
			Lock();
			try
			{
				IPixIpImage result = null;
				// Child results are gathered separately and added under "ResultsList" only when
				// the caller passes a result object.
				PixIpImageResult internalResult = new PixIpImageResult();
				using (PixIpImage srcImageClone = new PixIpImage())
				{
					// The clone shares the caller's source image rather than copying it, so Run
					// cannot replace or release the caller's image.
					srcImageClone.SetSourceImage(srcImage.GetSourceImage());
					try
					{
						using (PixIpImage outputImage = Run(srcImageClone, internalResult.Results))
						{
							if (outputImage != null)
							{
								// A PixmImage output is copied so the returned image outlives the
								// output wrapper disposed at the end of the using block; any other
								// image type is detached from that wrapper instead.
								PixmImage pixmSource = outputImage.GetSourceImage() as PixmImage;
								if (pixmSource != null)
								{
									PixmImage clone = new PixmImage();
									PixmImage.Copy(pixmSource, clone, pixmSource.ColorFormat, new ClrmapInfo());
									result = clone;
								}
								else
								{
									result = outputImage.GetSourceImage();
									outputImage.DetachImage(result);
								}
							}
							if (filterResult != null)
								filterResult.Add("ResultsList", internalResult.Results);
						}
					}
					finally
					{
						// Always true inside the using block.
						if (srcImageClone != null)
						{
							// The reason why we don't dispose of the Src from the clone of the source image is because we
							// didn't want their GC handle to be released and it's still being used by the source image
							IPixIpImage srcImg = srcImageClone.GetSourceImage();
							if(srcImg != null)
								srcImageClone.DetachImage(srcImg);
						}
					}

				}
				return result;
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// Creates a copy of the PixIpFilterProcessor object.
		/// </summary>
		/// <remarks>
		/// The copy will contain the same PixIpFilter objects as the original filter,
		/// but the two processors will not share a common PixIpFilterCollection. If 
		/// you change the FilterList on this object, the FilterList for the copy 
		/// will not reflect the change.
		/// </remarks>
		/// <returns>A PixIpFilter containing the same filter objects as this PixIpFilterProcessor object.</returns>
		public override PixIpFilter Clone()
		{
			Lock();
			try
			{
				return new PixIpFilterProcessor(this);
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// Checks if this filter can be performed on the specified color format.
		/// For cases where the filter cannot operate on the current image format
		/// the ColorConvert filter can be used to alter the image format.
		/// </summary>
		/// <remarks>
		/// If a PixIpFilterProcessor contains multiple filters, it initially checks to see
		/// if the first filter can process the image. If not, it returns false. PixIpFilterProcessor behaves
		/// as if it can handle all color formats if its filter list is empty.
		/// </remarks>
		/// <param name="colorFormat">Color format to check if this filter can process</param>
		/// <returns>
		///		True if the filter can process the specified color format,
		///		false otherwise
		///	</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		internal override bool CanProcessColorFormat(ColorFormat colorFormat)
		{
			Lock();
			try
			{
				// An empty or null list accepts every format; otherwise only the first filter
				// decides.
				return !(null != m_filterList && m_filterList.Count > 0) || m_filterList[0].CanProcessColorFormat(colorFormat);
			}
			finally
			{
				Unlock();
			}
		}

		/// <summary>
		/// Gets the preferred color format for executing this filter.  If this filter
		/// can operate on multiple image formats, it is necessary to pick a preferred
		/// format that the input image will be converted into; if this filter
		/// cannot operate on the specified image format, the ColorConvert filter
		/// can be used to alter the image format.
		/// </summary>
		/// <remarks>
		/// If a PixIpFilterProcessor contains multiple filters, it gets the preferred
		/// color format from the first filter in its list. If the filter list is empty,
		/// the corresponding color format is returned.
		/// </remarks>
		/// <param name="colorFormat">Current color format</param>
		/// <returns>
		///		The color format that this filter should use when processing the specified image,
		///		or an invalid color format if the filter cannot handle the specified color format
		///	</returns>
		internal override ColorFormat GetPreferredColorFormat(ColorFormat colorFormat)
		{
			Lock();
			try
			{
				// An empty list keeps the format unchanged; otherwise the first filter chooses.
				return (m_filterList == null || m_filterList.Count <= 0)
							 ? colorFormat
							 : m_filterList[0].GetPreferredColorFormat(colorFormat);
			}
			finally { Unlock(); }
		}

		/// <summary>
		/// The image type that this filter expects to work with.
		/// </summary>
		internal override Type UsedImageType
		{
			get
			{
				Lock();
				try
				{
					// PixmImage is assumed when there are no filters.
					return (m_filterList == null || m_filterList.Count <= 0)
								 ? typeof(PixmImage)
								 : m_filterList[0].UsedImageType;
				}
				finally { Unlock(); }
			}
		}

		/// <summary>
		/// Returns the name of the filter
		/// </summary>
		public override string Name
		{
			get { return "PixIpFilterProcessor"; }
		}

		/// <summary>
		/// Setting the region of a PixIpFilterProcessor is not supported. Region
		/// information will not be preserved. If you need to use a region with a 
		/// filter, explicitly create PixIpRegionedFilter object to encapsulate 
		/// PixIpFilterProcessor.
		/// </summary>
		/// <exception cref="System.NotSupportedException">If setting the region.</exception>
		public override PixIpRegion Region
		{
			// Any region set on the processor is rejected.
			set { throw new NotSupportedException(); }
		}
		#endregion

		#region Implementation
		private PixIpFilterCollection m_filterList;

		[OnDeserialized]
		private void OnDeserializedMethod(StreamingContext context)
		{
			// The collection is rebuilt by deserialization without its owner, so it is linked back
			// to this processor here.
			m_filterList.Processor = this;
		}
		#endregion
	}
}
