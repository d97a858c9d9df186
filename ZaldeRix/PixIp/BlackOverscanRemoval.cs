using System;
using System.Runtime.InteropServices;
using ZaldeRix.PixCore;
using ZaldeRix.PixIp.Statistics;

namespace ZaldeRix.PixIp
{
	/// <summary>
	/// Represents a filter that removes black overscan from the top, bottom, left, right, or all four sides of an image.
	/// </summary>
	[Serializable]
	[PixIpFilter( "BlackOverscanRemoval", PixIpPermissions.Flags.Standard )]
	public sealed class BlackOverscanRemoval: PixIpFilter
	{
		/// <summary>
		/// Specifies whether to remove black overscan or to clear black overscan.
		/// </summary>
		public enum FilterMode
		{
			/// <summary>
			/// Remove and crop the black overscan.
			/// </summary>
			RemoveBlackOverscan = 1,
			/// <summary>
			/// Fill in the black overscan with white. (equivalent to Clean Borders Filter).
			/// </summary>
			ClearBlackOverscan = 2,
			Remove = RemoveBlackOverscan,
			SetToWhite = ClearBlackOverscan,
		}

		#region Constructor and Factory Methods

		/// <summary>
		/// Creates a BlackOverscanRemoval filter from an existing one.
		/// </summary>
		/// <param name="other">BlackOverscanRemoval to copy</param>
		internal BlackOverscanRemoval(BlackOverscanRemoval other):
			base( other )
		{
			// A field-by-field copy; the distance values are assigned, not cloned.
			m_Mode							= other.m_Mode;
			m_DoInvertCheck					= other.m_DoInvertCheck;
			m_MaxProcessingLeft				= other.m_MaxProcessingLeft;
			m_MaxProcessingRight			= other.m_MaxProcessingRight;
			m_MaxProcessingTop				= other.m_MaxProcessingTop;
			m_MaxProcessingBottom			= other.m_MaxProcessingBottom;

			// Permission is checked on each construction, copies included.
			PixIpPermissions.Check( PixIpPermissions.Flags.Standard );
		}

		/// <summary>
		/// Creates a Black Overscan Removal filter. <c>Mode</c>
		/// by default is <c>FilterMode.RemoveBlackOverscan</c>, and 
		/// <c>DoInvertCheck</c> is enabled. 
		/// By default allocates <c>0 inches</c>
		/// in <c>MaxProcessingLeft</c>,<c>MaxProcessingRight</c>
		/// <c>MaxProcessingTop</c>, <c>MaxProcessingBottom</c>.
		/// 	
		/// </summary>
		public BlackOverscanRemoval()
		{
			// Defaults: crop mode, invert check on, and all four processing limits zero inches.
			m_Mode					= FilterMode.RemoveBlackOverscan;
			m_DoInvertCheck			= true;
			m_MaxProcessingLeft		= new PixIpDistance(0, PixIpDistanceUnit.Inches);
			m_MaxProcessingRight	= new PixIpDistance(0, PixIpDistanceUnit.Inches);
			m_MaxProcessingTop		= new PixIpDistance(0, PixIpDistanceUnit.Inches);
			m_MaxProcessingBottom	= new PixIpDistance(0, PixIpDistanceUnit.Inches);
			PixIpPermissions.Check( PixIpPermissions.Flags.Standard );
		}
		#endregion

		#region Properties
		/// <summary>
		/// Gets or sets the mode for the filter: 
		/// <para>It removes the black overscan regions from the image and crops it
		/// or it will clear the black overscan to white.</para>
		/// </summary>
		public FilterMode Mode
		{
			get { Lock(); try { return m_Mode; } finally { Unlock(); } }
			set
			{
				Lock();
				try
				{
					// Only the two defined enum values are accepted; any other integer cast to
					// FilterMode throws.
					if (FilterMode.RemoveBlackOverscan != value &&
						FilterMode.ClearBlackOverscan != value
						)
					{
						throw new ArgumentOutOfRangeException("Mode");
					}

					m_Mode = value;
				}
				finally { Unlock(); }
			}
		}

		/// <summary>
		/// Gets or sets whether the filter should look for white black overscan 
		/// after it has found, removed/cleared the first black
		/// overscan region it finds. For example, if there is a small white box where black overscan
		/// was, a new check for black overscan would start at the white box.
		/// </summary>
		public bool DoInvertCheck
		{
			get
			{
				Lock();
				try { return m_DoInvertCheck; }
				finally { Unlock(); }
			}
			set { Lock(); try { m_DoInvertCheck = value; } finally { Unlock(); } }
		}

		/// <summary>
		/// Gets or sets the size of the region from the left edge of the image
		/// whose black overscan can be removed or cleared.
		/// </summary>
		public PixIpDistance MaxProcessingLeft
		{
			get { Lock(); try { return m_MaxProcessingLeft; } finally { Unlock(); } }
			set
			{
				Lock();
				try
				{
					// Negative distances are rejected; zero is allowed.
					if (value.GetValue() < 0)
					{
						throw new ArgumentOutOfRangeException("MaxProcessingLeft");
					}
					m_MaxProcessingLeft = value;
				}
				finally { Unlock(); }
			}
		}

		/// <summary>
		/// Gets or sets the size of the region from the right edge of the image
		/// whose black overscan can be removed or cleared.
		/// </summary>
		public PixIpDistance MaxProcessingRight
		{
			get { Lock(); try { return m_MaxProcessingRight; } finally { Unlock(); } }
			set
			{
				Lock();
				try
				{
					// Same non-negative rule as MaxProcessingLeft.
					if (value.GetValue() < 0)
					{
						throw new ArgumentOutOfRangeException("MaxProcessingRight");
					}
					m_MaxProcessingRight = value;
				}
				finally { Unlock(); }
			}
		}

		/// <summary>
		/// Gets or sets the size of the region from the top edge of the image
		/// whose black overscan can be removed or cleared.
		/// </summary>
		public PixIpDistance MaxProcessingTop
		{
			get { Lock(); try { return m_MaxProcessingTop; } finally { Unlock(); } }
			set
			{
				Lock();
				try
				{
					// Same non-negative rule as MaxProcessingLeft.
					if (value.GetValue() < 0)
					{
						throw new ArgumentOutOfRangeException("MaxProcessingTop");
					}
					m_MaxProcessingTop = value;
				}
				finally { Unlock(); }
			}
		}

		/// <summary>
		/// Gets or sets the size of the region from the bottom edge of the image
		/// whose black overscan can be removed or cleared.
		/// </summary>
		public PixIpDistance MaxProcessingBottom
		{
			get { Lock(); try { return m_MaxProcessingBottom; } finally { Unlock(); } }
			set
			{
				Lock();
				try
				{
					// Same non-negative rule as MaxProcessingLeft.
					if (value.GetValue() < 0)
					{
						throw new ArgumentOutOfRangeException("MaxProcessingBottom");
					}
					m_MaxProcessingBottom = value;
				}
				finally { Unlock(); }
			}
		}
		#endregion

		#region Overrides of PixIpFilter
		/// <summary>
		/// Do the work of Removing/Clearing black overscan on the image
		/// </summary>
		internal sealed override IPixIpImage RunFilter(PixIpImage srcImage, PixIpResult filterResult)
		{
			// Binary input goes to the binary implementation and every other image to the color
			// one; a new implementation object is made on each run.
			return ( srcImage.IsImageBinary() ?
				new BinaryBlackOverscanRemovalImpl( this).RunFilter(srcImage, filterResult)
				: new ColorBlackOverscanRemovalImpl( this).RunFilter(srcImage, filterResult));
		}

		/// <summary>
		/// Setting the region of BlackOverscanRemoval is not supported. Attempting to do so will result in a runtime exception.
		/// </summary>
		/// <exception cref="System.NotSupportedException">
		/// Thrown when trying to set the region.
		/// </exception>
		public override PixIpRegion Region
		{
			set { throw new NotSupportedException(PixIpStrings.String("FilterDoesnotSupportRegions")); }
		}

		/// <summary>
		/// Creates a copy of the PixIpFilter object.
		/// </summary>
		/// <returns>A PixIpFilter that is a copy of this PixIpFilter object.</returns>
		public sealed override PixIpFilter Clone()
		{
			Lock();
			try
			{
				return new BlackOverscanRemoval(this);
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
		/// <param name="colorFormat">Color format to check if this filter can process</param>
		/// <returns>
		///		True if the filter can process the specified color format,
		///		false otherwise
		///	</returns>
		[return: MarshalAs(UnmanagedType.U1)]
		internal sealed override bool CanProcessColorFormat(ColorFormat colorFormat)
		{
			// Every format is accepted, and each is kept as it is.
			return true;
		}

		/// <summary>
		/// Gets the preferred color format for executing this filter.  If this filter
		/// can operate on multiple image formats, it is necessary to pick a preferred
		/// format that the input image will be converted into; if this filter can not
		/// operate on the specified image, an invalid color format is returned.
		/// </summary>
		/// <param name="colorFormat">Current color format</param>
		/// <returns>
		///		The color format that this filter should use when processing the specified image,
		///		or an invalid color format if the filter cannot handle the specified color format
		///	</returns>
		internal sealed override ColorFormat GetPreferredColorFormat(ColorFormat colorFormat)
		{
			return colorFormat;
		}

		/// <summary>
		/// The image type that this filter expects to work with.
		/// </summary>
		internal override Type UsedImageType
		{
			get { return typeof(PixmImage); }
		}
		#endregion

		#region Implementation
		private FilterMode m_Mode;
		private bool m_DoInvertCheck;
		private PixIpDistance m_MaxProcessingLeft, m_MaxProcessingRight, m_MaxProcessingTop, m_MaxProcessingBottom;
		#endregion
	}
}
