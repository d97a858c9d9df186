/*
 * Holds the settings of a deskew operation and hands the actual work to one of two implementation
 * classes. Every property getter and setter runs under the base class's Lock and Unlock. The enum
 * and integer setters reject values outside fixed sets or ranges, while FillColor, Features and
 * RemoveShear accept any value. RunFilter picks the binary or colour implementation from the
 * source image and passes this filter to it. Clone goes through the internal copy constructor.
 * WriteXml and ReadXml store the settings as ten child elements in one fixed order.
 */
using System;
using System.Globalization;
using System.Xml.Schema;
using System.Xml.Serialization;
using ZaldeRix;
using ZaldeRix.PixIp;


namespace ZaldeRix.PixIp
{
	[ Serializable ]
	[ 
	PixIpFilter("Deskew", 
	PixIpPermissions.Flags.Color)]
	public sealed class Deskew : PixIpFilter, System.Xml.Serialization.IXmlSerializable
	{
		#region Fields
		private DeskewMode m_Mode;
		private DeskewDirection m_Direction;
		/// <summary>
		/// Kept in 1..100 by the AreaPercent setter. Defaults to 80.
		/// </summary>
		private int m_AreaPercent;
		/// <summary>
		/// Kept in 0..45 by its setter. MaxAngle is kept in 1..45 by its own setter.
		/// </summary>
		private int m_MinAngle;
		private int m_MaxAngle;
		private DeskewFeatures m_Features;
		private DeskewQuality m_Quality;
		/// <summary>
		/// Only checked against -360..360 by its setter.
		/// </summary>
		private double m_FixedAngle;
		private System.Drawing.Color m_FillColor;
		private bool m_RemoveShear;
		#endregion

		#region Construction

		/// <summary>
		/// Copies all ten fields directly, without going through the setters. A field added to the
		/// class must also be copied here, or clones will fall back to its default value. Clone
		/// calls this constructor while holding the source's lock.
		/// </summary>
		internal Deskew( Deskew other )
			:
			base( other )
		{
			m_Mode = other.m_Mode;
			m_Direction = other.m_Direction;
			m_AreaPercent = other.m_AreaPercent;
			m_MinAngle = other.m_MinAngle;
			m_MaxAngle = other.m_MaxAngle;
			m_Features = other.m_Features;
			m_Quality = other.m_Quality;
			m_FixedAngle = other.m_FixedAngle;
			m_FillColor = other.m_FillColor;
			m_RemoveShear = other.m_RemoveShear;
			
			
			// The permission check runs after the copy. If it throws, the half-built object is
			// never returned.
			PixIpPermissions.Check(
				PixIpPermissions.Flags.Standard
				);
		}
		
		/// <summary>
		/// Defaults: detect and deskew horizontally, angles 0..25, 80 percent area, white fill.
		/// These values stay within the ranges the setters enforce.
		/// </summary>
		public Deskew( )
		{
			m_Mode = DeskewMode.DetectAndDeskew;	
			m_Direction = DeskewDirection.Horizontal;	
			m_AreaPercent = 80;
			m_MinAngle = 0;
			m_MaxAngle = 25;
			m_Features = DeskewFeatures.Text;
			m_Quality = DeskewQuality.Fast;
			m_FixedAngle = 0.0;
			m_FillColor = System.Drawing.Color.White;
			m_RemoveShear = false;
			// As in the copy constructor, a failed permission check makes construction throw.
			PixIpPermissions.Check(
				PixIpPermissions.Flags.Standard
				);
		}
	
		#endregion
		#region Properties

		public DeskewMode Mode
		{
			get
			{
				Lock();
				try
				{
					return m_Mode;
				}
				finally
				{
					Unlock();
				}
			}

			set
			{
				// Lock is released in finally, so a setter that throws on a bad value does not
				// leave the lock held.
				Lock();
				try
				{
					// Only the three named members pass. DetectAngle has the same value as
					// DetectOnly, so it passes as well. A cast such as (DeskewMode)0 throws, and
					// m_Mode keeps its old value.
					switch (value)
					{
						case DeskewMode.DetectAndDeskew:
						case DeskewMode.FixedAngle:
						case DeskewMode.DetectOnly: break;

						default:
						{
							throw new ArgumentOutOfRangeException(); 
						}
					}
				
					m_Mode = value;
				}
				finally
				{
					Unlock();
				}
			}
		}

		public DeskewDirection Direction
		{
			get
			{
				Lock();
				try
				{
					return m_Direction;
				}
				finally
				{
					Unlock();
				}
			}

			set
			{
				Lock();
				try
				{
					// Accepts only the values 1, 2 and 3. (DeskewDirection)4 throws.
					switch (value)
					{
						case DeskewDirection.Vertical:
						case DeskewDirection.Horizontal:
						case DeskewDirection.Both: break;

						default:
						{
							throw new ArgumentOutOfRangeException(); 
						}
					}
				
					m_Direction = value;
				}
				finally
				{
					Unlock();
				}
			}
		}

		public int AreaPercent
		{
			get
			{
				Lock();
				try
				{
					return m_AreaPercent;
				}
				finally
				{
					Unlock();
				}
			}

			set
			{
				Lock();
				try
				{
					// AreaPercent must be in 1..100. Zero is rejected.
					if (value >= 1 && value <= 100)
					{
						m_AreaPercent = value;
					}
					else
					{
						throw new ArgumentOutOfRangeException(); 
					}
				}
				finally
				{
					Unlock();
				}
			}
		}

		public int MinAngle
		{
			get
			{
				Lock();
				try
				{
					return m_MinAngle;
				}
				finally
				{
					Unlock();
				}
			}

			set
			{
				Lock();
				try
				{
					// MinAngle may be 0, but MaxAngle must be at least 1. Both are capped at 45.
					if (value >= 0 && value <= 45)
					{
						m_MinAngle = value;
					}
					else
					{
						throw new ArgumentOutOfRangeException(); 
					}
				}
				finally
				{
					Unlock();
				}
			}
		}

		public int MaxAngle
		{
			get
			{
				Lock();
				try
				{
					return m_MaxAngle;
				}
				finally
				{
					Unlock();
				}
			}

			set
			{
				Lock();
				try
				{
					if (value >= 1 && value <= 45)
					{
						m_MaxAngle = value;
					}
					else
					{
						throw new ArgumentOutOfRangeException(); 
					}
				}
				finally
				{
					Unlock();
				}
			}
		}

		public DeskewFeatures Features
		{
			get
			{
				Lock();
				try
				{
					return m_Features;
				}
				finally
				{
					Unlock();
				}
			}

			// Unlike the other enum setters, this one has no check, so a cast value such as
			// (DeskewFeatures)2 is stored as it is.
			set
			{
				Lock();
				try
				{
					m_Features = value;
				}
				finally
				{
					Unlock();
				}
			}
		}

		public DeskewQuality Quality
		{
			get
			{
				Lock();
				try
				{
					return m_Quality;
				}
				finally
				{
					Unlock();
				}
			}

			set
			{
				Lock();
				try
				{
					// Only Fast (1) and Good (2) are accepted.
					switch (value)
					{
						case DeskewQuality.Fast:
						case DeskewQuality.Good: break;

						default:
						{
							throw new ArgumentOutOfRangeException(); 
						}
					}
				
					m_Quality = value;
				}
				finally
				{
					Unlock();
				}
			}
		}

		public double FixedAngle
		{
			get
			{
				Lock();
				try
				{
					return m_FixedAngle;
				}
				finally
				{
					Unlock();
				}
			}

			set
			{
				Lock();
				try
				{
					// The negated comparisons allow -360 to 360 inclusive. They also let NaN
					// through, because every comparison with NaN is false.
					if (!(value < -360.0) && !(value > 360.0))
					{
						m_FixedAngle = value;
					}
					else
					{
						throw new ArgumentOutOfRangeException(); 
					}
				}
				finally
				{
					Unlock();
				}
			}
		}

		public System.Drawing.Color FillColor
		{
			get
			{
				Lock();
				try
				{
					return m_FillColor;
				}
				finally
				{
					Unlock();
				}
			}

			// Any ARGB value is stored, including transparent ones. WriteXml writes it as hex.
			set
			{
				Lock();
				try
				{
					m_FillColor = value;
				}
				finally
				{
					Unlock();
				}
			}
		}

		public bool RemoveShear
		{
			get
			{
				Lock();
				try
				{
					return m_RemoveShear;
				}
				finally
				{
					Unlock();
				}
			}

			set
			{
				Lock();
				try
				{
					m_RemoveShear = value;
				}
				finally
				{
					Unlock();
				}
			}
		}

		#endregion
		#region Internal Methods

	
		internal sealed override IPixIpImage RunFilter(PixIpImage srcImage, PixIpResult filterResult)
		{
		

			IPixIpImage resultImage;

			// Binary images and all other images go to separate implementations. Both receive this
			// filter's current settings.
			if(srcImage.IsImageBinary())
			{
				// A new implementation object is created on each call, and it is given this filter
				// as its source of settings.
				BinaryDeskewImpl bDeskew = new BinaryDeskewImpl(this);
				resultImage = bDeskew.RunFilter(srcImage, filterResult);
			}
			else
			{
				ColorDeskewImpl cDeskew = new ColorDeskewImpl(this);
				resultImage =  cDeskew.RunFilter(srcImage, filterResult);
			}

			return resultImage;
		}


		/// <summary>
		/// Only the setter is overridden, and it always throws, so no region can be assigned to
		/// this filter.
		/// </summary>
		public override PixIpRegion Region
		{
			set 
			{
				throw new NotSupportedException(PixIpStrings.String("FilterDoesnotSupportRegions"));				
			}
		}
		#endregion

		#region Public Methods

		public override sealed PixIpFilter Clone()
		{
			// The copy constructor reads the fields directly, so the lock is held for the whole
			// copy rather than once per property.
			Lock();
			try
			{
				return new Deskew( this );
			}
			finally
			{
				Unlock();
			}
		}
		#endregion

		#region Internal Methods

		internal override sealed bool CanProcessColorFormat(ColorFormat colorFormat)
		{
			// Exactly five formats are accepted. Any other format, including other Bgr-like
			// variants, returns false.
			if (   colorFormat != ColorFormat.Bgr 
				&& colorFormat != ColorFormat.Gray8White1
				&& colorFormat != ColorFormat.Gray8White0
				&& colorFormat != ColorFormat.BlackWhite1
				&& colorFormat != ColorFormat.BlackWhite0)
			{
				return false;
			}
			return true;
		}

		internal override sealed ColorFormat GetPreferredColorFormat(ColorFormat colorFormat)
		{
			// Either black/white polarity maps to BlackWhite0. Both gray photometrics map to
			// Gray8White1, and anything else maps to Bgr.
			if( colorFormat == ColorFormat.BlackWhite0 ||
				colorFormat == ColorFormat.BlackWhite1)
					return ColorFormat.BlackWhite0;
			
			if(colorFormat.Photometric == PixPhotometric.Gray ||
				colorFormat.Photometric == PixPhotometric.Inv_Gray )
			{
				return ColorFormat.Gray8White1;
			}
			
			return ColorFormat.Bgr;
		}

		
		internal override Type UsedImageType
		{
			get
			{
				return typeof(PixmImage);
			}
		}
		#endregion

		/// <summary>
		/// Values start at 1. DetectAngle is an alias with value 3, so Enum.Parse maps either name
		/// to 3. ToString on that value may write either name.
		/// </summary>
		public enum DeskewMode
		{
			DetectAndDeskew = 1,
			FixedAngle,
			DetectOnly,
			DetectAngle = DetectOnly
		};

		/// <summary>
		/// Vertical is 1, Horizontal is 2 and Both is 3. These are the only values the Direction
		/// setter allows.
		/// </summary>
		public enum DeskewDirection
		{
			Vertical = 1,
			Horizontal,
			Both
		};

		/// <summary>
		/// Text is 1 and Image is 4. Graphic is an alias of Image, so its name round-trips through
		/// XML the same way as DetectAngle does.
		/// </summary>
		public enum DeskewFeatures
		{
			Text = 1,
			Image = 4,
			Graphic = Image
		};

		public enum DeskewQuality
		{
			Fast = 1,
			Good
		};

		#region XML Stuff
		/// <summary>
		/// These element names are shared by WriteXml and ReadXml. Renaming one stops XML written
		/// with the previous name from being read.
		/// </summary>
		private static string XmlNameMode = "Mode";
		private static string XmlNameDirection = "Direction";
		private static string XmlNameFeatures = "Features";
		private static string XmlNameQuality = "Quality";
		private static string XmlNameFixedAngle = "FixedAngle";
		private static string XmlNameFillColor = "FillColor";
		private static string XmlNameRemoveShear = "RemoveShear";
		private static string XmlNameMinAngle = "MinAngle";
		private static string XmlNameMaxAngle = "MaxAngle";
		private static string XmlNameAreaPercent = "AreaPercent";

		/// <summary>
		/// Each getter takes the lock separately, so the ten values are not read under one lock.
		/// The caller is expected to have opened the enclosing element already.
		/// </summary>
		public void WriteXml(System.Xml.XmlWriter writer)
		{

			// Colours are written as hex ARGB and numbers in invariant culture, so ReadXml parses
			// them back the same way on any locale.
			writer.WriteElementString(XmlNameFillColor, this.FillColor.ToArgb().ToString("x"));
			writer.WriteElementString(XmlNameFixedAngle,
				this.FixedAngle.ToString(System.Globalization.CultureInfo.InvariantCulture));
			// Enums are written by name, for example Quality Good becomes "Good", and they are
			// parsed back with Enum.Parse.
			writer.WriteElementString(XmlNameQuality, Quality.ToString());
			writer.WriteElementString(XmlNameFeatures, Features.ToString());
			writer.WriteElementString(XmlNameDirection, Direction.ToString());
			writer.WriteElementString(XmlNameMode, Mode.ToString());
			// Lower-cased, as in XML boolean style. bool.Parse on read accepts either case.
			writer.WriteElementString(XmlNameRemoveShear, RemoveShear.ToString().ToLower());
			writer.WriteElementString(XmlNameAreaPercent,
				this.AreaPercent.ToString(System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString(XmlNameMaxAngle,
				this.MaxAngle.ToString(System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteElementString(XmlNameMinAngle,
				this.MinAngle.ToString(System.Globalization.CultureInfo.InvariantCulture));
		}
        /// <summary>
        /// ReadStartElement consumes the wrapping element, so an empty wrapping element such as
        /// &lt;Deskew/&gt; is not handled here.
        /// </summary>
        public void ReadXml(System.Xml.XmlReader reader)
        {
			reader.ReadStartElement();

			// Elements are read in the fixed order written by WriteXml, so the two methods must
			// change together. Each value goes through its property setter, so out-of-range or
			// unknown values throw, just as they do when set in code.
			this.FillColor = System.Drawing.Color.FromArgb(int.Parse(
				reader.ReadElementString(XmlNameFillColor), 
				System.Globalization.NumberStyles.HexNumber));
			this.FixedAngle = double.Parse(reader.ReadElementString(XmlNameFixedAngle),
				System.Globalization.CultureInfo.InvariantCulture);
			this.Quality = (DeskewQuality)Enum.Parse(typeof(DeskewQuality),
				reader.ReadElementString(XmlNameQuality));
			this.Features = (DeskewFeatures)Enum.Parse(typeof(DeskewFeatures),
				reader.ReadElementString(XmlNameFeatures));
			this.Direction = (DeskewDirection)Enum.Parse(typeof(DeskewDirection),
				reader.ReadElementString(XmlNameDirection));
			this.Mode = (DeskewMode)Enum.Parse(typeof(DeskewMode),
				reader.ReadElementString(XmlNameMode));
			this.RemoveShear = bool.Parse(reader.ReadElementString(XmlNameRemoveShear));
			this.AreaPercent = int.Parse(reader.ReadElementString(XmlNameAreaPercent));
			this.MaxAngle = int.Parse(reader.ReadElementString(XmlNameMaxAngle));
			// MinAngle is read last, as it is written last. Neither setter compares MinAngle with
			// MaxAngle.
			this.MinAngle = int.Parse(reader.ReadElementString(XmlNameMinAngle));
			// If any value fails to parse or validate, an exception is thrown here, and the
			// properties set before it keep their new values.
			reader.ReadEndElement();
        }
		/// <summary>
		/// Returning null is allowed for IXmlSerializable. No schema is provided for this format.
		/// </summary>
		public XmlSchema GetSchema() 
		{ 
			return null; 
		}
		#endregion
	}
}
