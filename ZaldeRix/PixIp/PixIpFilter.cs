using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading;
using System.Runtime.InteropServices;
using ZaldeRix.PixCore;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// The exception that is thrown when a filter fails
	/// </summary>
	public class PixFilterException : PixException
	{
		private string m_FilterName;

		/// <summary>
		/// Initializes a new instance of the PixFilterException class.
		/// </summary>
		/// <param name="filterName">the name of filter has been occurred an error</param>
		/// <param name="innerException">the exception which has been caused the current exception</param>
		public PixFilterException(String filterName, Exception innerException)
			: base(PixIpStrings.String("FilterCannotProcessThisImage"),
				innerException)
		{
			m_FilterName = filterName;
		} // PixIpException

		/// <summary>
		/// Initializes a new instance of the PixFilterException class.
		/// </summary>
		/// <param name="filterName">the name of filter has been occurred an error</param>
		/// <param name="message">a message that describes the current exception</param>
		public PixFilterException(String filterName, string message)
			: base(message)
		{
			m_FilterName = filterName;
		} // PixIpException

		/// <summary>
		/// Initializes a new instance of the PixFilterException class.
		/// </summary>
		/// <param name="filterName">the name of filter has been occurred an error</param>
		public PixFilterException(String filterName)
			: base(PixIpStrings.String("FilterCannotProcessThisImage"))
		{
			m_FilterName = filterName;
		} // PixIpException

		/// <summary>
		/// The name of filter which has been occurred an error
		/// </summary>
		public String FilterName
		{
			get { return m_FilterName; }
		}

	} // class PixFilterException

	/// <summary>
	/// The exception that is thrown when the value of a distance is in a wrong format.
	/// </summary>
	public class PixDistanceFormatException : PixException
	{
		/// <summary>
		/// Initializes a new instance of the PixDistanceFormatException class.
		/// </summary>
		/// <param name="message">a message that describes the current exception</param>
		public PixDistanceFormatException(string message)
			: base(message)
		{
		}

	} // class PixDistanceFormatException

	/// <summary>
	/// A PixLicenseException is an exception thrown when the application tries to perform
	/// an illegal action.
	/// </summary>
	public class PixLicenseException : PixException
	{
		/// <summary>
		/// Initializes a new instance of the PixLicenseException class.
		/// </summary>
		public PixLicenseException()
			: base(PixIpStrings.String("NoLicense"))
		{ // PixLicenseException
		} // PixLicenseException
	} // PixLicenseException

	/// <summary>
	/// The PixIpFilter is the base class for the filter classes derived from it.
	///
	/// You can apply filters to instances of the following classes:
	///   - PixIpDocument and
	///   - PixIpImage.
	/// </summary>
	[Serializable]
	public abstract class PixIpFilter
	{
		// The clipping region
		private PixIpRegion m_Region;
		// The PixIpFilterProcessor which executes the filter
		[NonSerialized]
		private PixIpFilterProcessor m_Processor;
		/// <summary>
		/// Serialization skips this field, so OnDeserializingHandler has to recreate it before any
		/// lock is taken.
		/// </summary>
		[NonSerialized]
		private Object m_SyncRoot;

		#region Static interface

		/// <summary>
		/// One lock shared by every filter, so at most one filter runs on a PixM image at any time.
		/// </summary>
		[NonSerialized]
		private static object ms_PixmSyncRoot = new object();

		/// <summary>
		/// The static list of available filters
		/// </summary>
		[NonSerialized]
		private static List<Type> m_availableFilterList = new List<Type>();

		/// <summary>
		/// The static constructor will find all avaliable filters
		/// </summary>
		static PixIpFilter()
		{
			// Enumerate all available filters
			Type[] availableTypeList = Assembly.GetExecutingAssembly().GetTypes();

			// Only types in this assembly that carry PixIpFilterAttribute directly are registered;
			// attributes inherited from a base class are ignored.
			for (int i = 0; i < availableTypeList.Length; ++i)
			{
				Type currentType = availableTypeList[i];

				object[] filterClassAttribute = currentType.GetCustomAttributes(
					typeof(PixIpFilterAttribute),
					false
					);

				if (filterClassAttribute.Length != 0)
				{
					// Only one attribute allowed for current type
					Debug.Assert(filterClassAttribute.Length == 1);
					PixIpFilterAttribute filterAttribute = (PixIpFilterAttribute)filterClassAttribute[0];

					m_availableFilterList.Add(currentType);
				}
			}
		}

		/// <summary>
		/// Gets the list of available filters
		/// </summary>
		public static String[] GetAvailableFilters()
		{
			ArrayList names = new ArrayList();

			foreach (Type currentType in m_availableFilterList)
			{
				object[] filterClassAttribute = currentType.GetCustomAttributes(typeof(PixIpFilterAttribute), false);
				Debug.Assert(filterClassAttribute.Length == 1);
				PixIpFilterAttribute filterAttribute = (PixIpFilterAttribute)filterClassAttribute[0];
				// Filters whose permissions are not licensed are left out of the names, but
				// CreateFilter can still find them by name.
				if (PixIpPermissions.IsCheck(filterAttribute.Permissions))
				{
					names.Add(filterAttribute.ClassName);
				}
			}

			return names.ToArray(typeof(string)) as string[];
		}

		/// <summary>
		/// Creatre instance of filter defined by Name
		/// </summary>
		public static PixIpFilter CreateFilter(string name)
		{
			PixIpFilter currentFilter = null;
			foreach (Type currentType in m_availableFilterList)
			{
				// Get filter attributes
				object[] filterClassAttribute = currentType.GetCustomAttributes(
					typeof(PixIpFilterAttribute),
					false
					);

				// Verify attribute
				Debug.Assert(filterClassAttribute.Length != 0);
				Debug.Assert(filterClassAttribute.Length == 1);

				// Get class name
				PixIpFilterAttribute filterAttribute = (PixIpFilterAttribute)filterClassAttribute[0];

				// The match is exact and case-sensitive. An unknown name returns null, and when
				// two classes share a name the first in type order wins.
				if (filterAttribute.ClassName == name)
				{
					// Create instance
					currentFilter = (PixIpFilter)Assembly.GetAssembly(currentType).CreateInstance(currentType.FullName); 
					break;
				}
			}

			return currentFilter;
		}

		#endregion Static interface

		#region Constructor

		/// <summary>
		/// Constructor to always be called from other derived filter classes.
		/// </summary>
		internal PixIpFilter(PixIpFilter other)
		{
			m_Region = other.m_Region;
			// A copy never takes over the source's processor, and it gets its own lock.
			m_Processor = null;
			m_SyncRoot = new Object();
		} // PixIpFilter

		/// <summary>
		/// Constructor to always be called from other derived filter classes.
		/// </summary>
		public PixIpFilter()
		{
			// Default values
			m_Region = null;
			m_Processor = null;
			m_SyncRoot = new Object();
		} // PixIpFilter

		#endregion Constructor

		#region Run methods

		/// <summary>
		/// The Run method will try to execute the filter on the DIB image.
		/// You should implement this method in a derived filter class.
		/// </summary>
		/// <param name="dibImage">The image to be modified by the filter.</param>
		/// <param name="filterResult">Contains the result of the filter.</param>
		/// <param name="allowModify">If true then the original image is changed.
		/// Otherwise the operation are performed on the copy of the original, and
		/// the result copy is returned.</param>
		/// <returns>The modified image.</returns>
		internal virtual DibImage Run(
			DibImage dibImage,
			PixIpResult filterResult,
			bool allowModify)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// The Run method will try to execute the filter on the DIB image.
		/// </summary>
		/// <param name="inliteImage">The image to be modified by the filter.</param>
		/// <param name="filterResult">Contains the result of the filter.</param>
		/// <param name="allowModify">If true then the original image is changed.
		/// Otherwise the operation are performed on the copy of the original, and
		/// the result copy is returned.</param>
		/// <returns>The modified image.</returns>
		internal virtual InliteImage Run(
			InliteImage inliteImage,
			PixIpResult filterResult,
			bool allowModify)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// The Run method will try to execute the filter on the PixM image.
		/// </summary>
		/// <param name="pixmImage">The PixM image.</param>
		/// <param name="filterResult">Contains the result of the filter.</param>
		/// <param name="allowModify">If true then the original image is changed.
		/// Otherwise the operation are performed on the copy of the original, and
		/// the result copy is returned.</param>
		/// <returns>The modified image.</returns>
		internal virtual PixmImage Run(PixmImage pixmImage, PixIpResult filterResult, bool allowModify)
		{
			throw new NotSupportedException();
		}

		/// <summary>
		/// This method defines what PixIpImage, will proceded by ImpFilter
		/// </summary>
		internal abstract Type UsedImageType { get; }

		/// <summary>
		/// Run filter on PixIpImage
		/// </summary>
		/// <param name="srcImage">PixIpImage which will be proceeded by ImpFilter</param>
		/// <param name="filterResult"></param>
		/// <returns>Processed PixIpImage or null</returns>
		/// <exception cref="PixFilterException"></exception>
		internal virtual IPixIpImage RunFilter(
			PixIpImage srcImage, PixIpResult filterResult)
		{
			IPixIpImage processedImage = null;

			// The image is handed over in the form this filter asks for, and the casts below
			// depend on that form matching UsedImageType.
			IPixIpImage sourceImage = srcImage.GetImageForFilter(this);

			Type imageForFilterType = UsedImageType;
			// Inlite image
			if (imageForFilterType == typeof(InliteImage))
			{
				// Inlite work is serialised through a library-wide lock. It is released in finally
				// so that a failing filter does not leave it held.
				InlitePageWrapper.InliteLib.Lock();
				try
				{
					processedImage = Run((InliteImage)sourceImage, filterResult, true);
				}
				finally
				{
					InlitePageWrapper.InliteLib.Unlock();
				}
			}
			else if (imageForFilterType == typeof(DibImage))
			{
				processedImage = Run((DibImage)sourceImage, filterResult, true);
			}
			else if (imageForFilterType == typeof(PixmImage))
			{
				Monitor.Enter(ms_PixmSyncRoot);
				try
				{
					processedImage = Run((PixmImage)sourceImage, filterResult, true);
				}
				finally
				{
					Monitor.Exit(ms_PixmSyncRoot);
				}
			}
			else
			{
				// An image type that is not one of the three supported kinds is reported as a
				// filter failure, not returned as null.
				throw new PixFilterException(this.Name);
			}

			return processedImage;
		}

		/// <summary>
		/// The part of the image that a filter taking a region works on: the region's rectangle
		/// within the image, or the whole image without a region; exclude tells that the filter
		/// works outside the rectangle instead.
		/// </summary>
		internal Rectangle GetRegionRectangle(IPixIpImage image, out bool exclude)
		{
			Rectangle imageRectangle = new Rectangle(0, 0, image.Width, image.Height);
			PixIpRegion region = Region;
			exclude = region != null && region.RegionType == PixIpRegionType.ExcludeRegion;
			return region == null ? imageRectangle :
				PixIpRegion.Intersect(imageRectangle, region.GetRectangle(image.XResolution, image.YResolution));
		}

		#endregion Run methods

		#region Procedures

		/// <summary>
		/// Locks the PixIpFilter
		/// </summary>
		/// <seealso cref="Unlock"/>
		public void Lock()
		{
			Monitor.Enter(m_SyncRoot);
		} // Lock

		/// <summary>
		/// Unlocks the PixIpFilter
		/// </summary>
		/// <seealso cref="Lock"/>
		public void Unlock()
		{
			Monitor.Exit(m_SyncRoot);
		} // Unlock

		#endregion Procedures

		#region Internal properties
		/// <summary>
		/// Gets or sets the PixIpFilterProcessor
		/// </summary>
		internal PixIpFilterProcessor Processor
		{
			get
			{
				Monitor.Enter(m_SyncRoot);
				PixIpFilterProcessor processor;
				try
				{
					processor = m_Processor;
				}
				finally
				{
					Monitor.Exit(m_SyncRoot);
				} // try-catch

				return processor;
			} // get
			set
			{
				Monitor.Enter(m_SyncRoot);
				try
				{
					// A filter can be attached to only one processor at a time; it must be set to
					// null before another processor is assigned, or an exception is thrown.
					if (m_Processor != null && value != null)
						throw new PixException();

					m_Processor = value;
				}
				finally
				{
					Monitor.Exit(m_SyncRoot);
				} // try-catch
			} // set
		} // Processor
		#endregion Internal properties

		#region Public properties

		/// <summary>
		/// Retrieves the SyncRoot object. A filter instance can contain the volatile
		/// properties. The HetGet() and SetItem() methods is not synchronised.
		/// Below you can see example of method of getting the changes of property
		/// value.
		/// <example>
		/// <code lang="C#">
		/// ScalingFilter scalingFilter = (ScalingFilter)filter;
		/// Monitor.Enter(scalingFilter.SyncRoot);
		/// try
		/// {
		///      DPI = scalingFilter.PageWidth.GetDpi();
		/// }
		/// finally
		/// {
		///      Monitor.Exit(scalingFilter.SyncRoot);
		/// }
		/// </code>
		/// </example>
		///
		/// </summary>
		public Object SyncRoot
		{
			get { return m_SyncRoot; }
		} // SyncRoot

		/// <summary>
		/// Retrieves a descriptive name of the filter.
		/// </summary>
		public virtual String Name
		{
			get
			{
				Monitor.Enter(m_SyncRoot);
				PixIpFilterAttribute filterAttribute;
				object[] filterClassAttribute;

				try
				{
					filterClassAttribute = GetType().GetCustomAttributes(
								typeof(PixIpFilterAttribute),
								false
								);

					Debug.Assert(filterClassAttribute.Length == 1);
					filterAttribute = filterClassAttribute[0] as PixIpFilterAttribute;

					Debug.Assert(filterAttribute != null);
				}
				finally
				{
					Monitor.Exit(m_SyncRoot);
				}

				// The name comes from the class attribute, so every concrete filter has to carry
				// PixIpFilterAttribute or this line fails.
				return filterAttribute.ClassName;
			} // Get
		} // Name

		/// <summary>
		/// Gets or sets the region used for filtering.
		/// </summary>
		public virtual PixIpRegion Region
		{
			get
			{
				Monitor.Enter(m_SyncRoot);
				PixIpRegion region;
				try
				{
					region = m_Region;
				}
				finally
				{
					Monitor.Exit(m_SyncRoot);
				} // try-catch

				return region;
			} // get
			set
			{
				Monitor.Enter(m_SyncRoot);
				try
				{
					m_Region = value;
				}
				finally
				{
					Monitor.Exit(m_SyncRoot);
				} // try-catch
			} // set
		} // Region
		#endregion Public properties

		#region Methods

		/// <summary>
		/// Clone current PixIpFilter
		/// </summary>
		[SuppressMessage("Microsoft.Design", "CA1011:ConsiderPassingBaseTypesAsParameters")]
		public abstract PixIpFilter Clone();
		#endregion Methods

		/// <summary>
		/// Checks whether the filter can process the image in the specified color format
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		internal abstract bool CanProcessColorFormat(ColorFormat colorFormat);

		internal abstract ColorFormat GetPreferredColorFormat(ColorFormat colorFormat);
		// OnDeserializing
		[OnDeserializing()]
		[SuppressMessage("Microsoft.Usage", "CA2238:ImplementSerializationMethodsCorrectly")]
		private void OnDeserializingHandler(StreamingContext context)
		{
			// Runs before the fields are restored, so that the lock exists as soon as the object
			// can be used.
			m_SyncRoot = new Object();
		} // OnDeserializing
	}; // PixIpFilter
} // namespace ZaldeRix.PixIp
