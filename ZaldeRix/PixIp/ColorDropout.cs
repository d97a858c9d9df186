/*
 * Recolours an image by looking up each pixel in a map from colour spheres (a centre colour plus a
 * radius) to replacement colours. ColorSphere is the key type, and ColorMap stores the pairs and
 * round-trips them through XML. The ColorDropout filter holds one map and guards access to it with
 * Lock/Unlock. Run snapshots the map's entries under that lock, then rewrites the pixels of a
 * 24-bit BGR buffer outside it.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Schema;
using System.Xml.Serialization;

using ZaldeRix;
using ZaldeRix.PixIp;

namespace ZaldeRix.PixIp
{
	[ Serializable ]
	public struct ColorSphere
	{
		/// <summary>
		/// The radius must lie in 1..255; any other value throws, and ReadXml relies on this check
		/// too.
		/// </summary>
		public ColorSphere(System.Drawing.Color srcColor, int magnitude)
		{
			if(magnitude >= 1 && magnitude <= 255)
			{
				m_srcColor = srcColor;
				m_Magnitude = magnitude;
			}
			else
			{
				throw new ArgumentOutOfRangeException("magnitude");
			}
		}

		public System.Drawing.Color Color
		{
			get
			{
				return m_srcColor;
			}
		}

		public int Magnitude 
		{
			get
			{
				return m_Magnitude;
			}
		}

		/// <summary>
		/// The ARGB value is XORed with the radius, so the same colour with radii 10 and 20 usually
		/// lands in different hash buckets; key equality falls back to the default field-by-field
		/// struct comparison.
		/// </summary>
		public override int GetHashCode()
		{
			return m_srcColor.ToArgb() ^ m_Magnitude;
		}
		
		System.Drawing.Color m_srcColor;
		int m_Magnitude;
	}
	
	[ Serializable ]
	[ System.Reflection.DefaultMemberAttribute("Item") ]
	public class ColorMap : System.Collections.DictionaryBase,
						 	System.Xml.Serialization.IXmlSerializable
	{
		public void Add(ColorSphere colorSphere, 
						System.Drawing.Color color)
		{
			// The first colour stored for a sphere wins, and adding an equal sphere again is
			// silently ignored, so Remove must come first to change its colour.
			if(!Dictionary.Contains(colorSphere))
			{
				Dictionary.Add(colorSphere, color);
			}
		}
		public void Remove(ColorSphere colorSphere)
		{
			Dictionary.Remove(colorSphere);
		}
		public bool Contains(ColorSphere colorSphere)
		{
			return Dictionary.Contains(colorSphere);
		}
		/// <summary>
		/// Returns a new map with the same entries.
		/// </summary>
		public ColorMap Clone()
		{
			// Keys and values are structs, so the clone shares no entries with this map, and later
			// edits to either map don't affect the other.
			ColorMap clone = new ColorMap();
			foreach (System.Collections.DictionaryEntry entry in Dictionary)
			{
				clone.Add((ColorSphere)entry.Key, (System.Drawing.Color)entry.Value);
			}
			return clone;
		}
		
        /// <summary>
        /// Each entry becomes an item element holding a sphere element, with a hex ARGB Color
        /// attribute and a decimal Magnitude attribute, followed by a colour element whose text is
        /// hex ARGB.
        /// </summary>
        public virtual void WriteXml(System.Xml.XmlWriter writer)
        {
			System.Collections.IEnumerator enumerator = Dictionary.Keys.GetEnumerator();
			while(enumerator.MoveNext())
			{
				ZaldeRix.PixIp.ColorSphere key = (ZaldeRix.PixIp.ColorSphere)enumerator.Current;
				
				writer.WriteStartElement(ColorMap.XmlNameItem);
				
				writer.WriteStartElement(ColorMap.XmlNameSphere);
				writer.WriteAttributeString(ColorMap.XmlAttrColor, 
					key.Color.ToArgb().ToString("x"));
				writer.WriteAttributeString(ColorMap.XmlAttrMagnitude, 
					key.Magnitude.ToString());
				writer.WriteEndElement();

				writer.WriteStartElement(ColorMap.XmlNameColor);
				int argb = ((System.Drawing.Color)Dictionary[key]).ToArgb();
				writer.WriteString(argb.ToString("x"));
				writer.WriteEndElement();
				
				writer.WriteEndElement();
			}
        }
        public virtual void ReadXml(System.Xml.XmlReader reader)
        {
			// For an empty element, the reader is just stepped past it, and nothing is added.
			bool isEmptyElement = reader.IsEmptyElement; 
			reader.Read();
			if(!isEmptyElement)
			{
				while(reader.NodeType == System.Xml.XmlNodeType.Element)
				{
					reader.ReadStartElement(ColorMap.XmlNameItem);
					// The attributes are read while the reader sits on the sphere element, before
					// ReadStartElement moves past it. Parsing the hex with HexNumber turns
					// "ff000000" back into the negative int that ToArgb produced.
					System.Drawing.Color colSphere = 
						System.Drawing.Color.FromArgb(int.Parse(
						reader.GetAttribute(ColorMap.XmlAttrColor), 
						System.Globalization.NumberStyles.HexNumber));
					int magnitude = int.Parse(
							reader.GetAttribute(ColorMap.XmlAttrMagnitude));
					reader.ReadStartElement(ColorMap.XmlNameSphere);
					System.Drawing.Color col = System.Drawing.Color.FromArgb(int.Parse(
						reader.ReadElementString(),
						System.Globalization.NumberStyles.HexNumber));
					reader.ReadEndElement();
					// A magnitude outside 1..255 in the XML throws here, and a repeated sphere is
					// dropped by Add.
					ColorSphere colorKey = new ColorSphere(colSphere, magnitude);
					this.Add(colorKey, col);
				}
				reader.ReadEndElement();
			}
        }
		public virtual XmlSchema GetSchema() 
		{ 
			return null; 
		}
		
		private static string XmlNameItem = "ColorMapItem";
		private static string XmlNameSphere = "ColorSphere";
		private static string XmlNameColor = "Color";
		private static string XmlAttrColor = "Color";
		private static string XmlAttrMagnitude = "Magnitude";
	}

	[ Serializable ]
	[ 
	PixIpFilter("ColorDropout", 
		PixIpPermissions.Flags.Color)
	]
	public sealed class ColorDropout : PixIpFilter
	{
		#region Construction

		internal ColorDropout(
			ColorDropout other
			)
			:
			base( other )
		{
			PixIpPermissions.Check(
				PixIpPermissions.Flags.Color
				);
			
			// The map is cloned so that editing the copy's map leaves the source filter's map
			// unchanged.
			ColorMap otherCM = other.m_ColorMap;	
			if (otherCM != null)
			{
				m_ColorMap = otherCM.Clone();
			}
			else
			{
				m_ColorMap = new ColorMap();
			}
		}
		
		public ColorDropout(
			)
		{
			PixIpPermissions.Check(
				PixIpPermissions.Flags.Color
				);

			m_ColorMap = new ColorMap();
		}
		#endregion
		
		#region Properties
		public ColorMap ColorMap
		{
			get
			{
				Lock();
				try
				{
					return m_ColorMap;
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
					m_ColorMap = value;
				}
				finally
				{
					Unlock();
				}
			}
		}
		public override PixIpRegion Region
		{
			set 
			{
				// The filter always processes the whole image, so setting a region always throws.
				throw new NotSupportedException(PixIpStrings.String("FilterDoesnotSupportRegions"));				
			}
		}
		#endregion

		#region Public Methods

		public override sealed PixIpFilter Clone()
		{
			Lock();
			try
			{
				return new ColorDropout( this );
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
			// Only 8 bits per sample, 3 samples and BGR order are accepted;
			// GetPreferredColorFormat asks for BGR so that other inputs can be converted first.
			if (   colorFormat.BitsPerSample != 8 
				|| colorFormat.SamplesPerPixel != 3 
				|| colorFormat.Photometric != PixPhotometric.Bgr)
			{
				return false;
			}
			return true;
		}

		internal override sealed ColorFormat GetPreferredColorFormat(ColorFormat colorFormat)
		{
			return ColorFormat.Bgr;
		}

		internal override Type UsedImageType
		{
			get
			{
				return typeof(PixmImage);
			}
		}

		/// <summary>
		/// Returns the image with each pixel that lies in a sphere of the color map (no farther
		/// from the sphere's color than its magnitude) in that sphere's new color.
		/// </summary>
		internal override PixmImage Run(PixmImage pixmImage, PixIpResult filterResult, bool allowModify)
		{
			// The entries are copied under the lock so that the pixel loop below runs without
			// holding it.
			List<ColorSphere> spheres = new List<ColorSphere>();
			List<Color> colors = new List<Color>();
			Lock();
			try
			{
				foreach (System.Collections.DictionaryEntry entry in m_ColorMap)
				{
					spheres.Add((ColorSphere)entry.Key);
					colors.Add((Color)entry.Value);
				}
			}
			finally
			{
				Unlock();
			}

			byte[] pixels = pixmImage.GetBgrPixels();
			// Each pixel takes 3 bytes, stored as B, G, R at i, i+1 and i+2.
			for (int i = 0; i < pixels.Length; i += 3)
			{
				for (int k = 0; k < spheres.Count; k++)
				{
					// The distance is compared with the squared radius: a radius of 10 gives 100,
					// so a pixel at squared distance exactly 100 still matches. The first sphere
					// in dictionary order wins, and the break stops any later sphere from
					// recolouring the same pixel.
					if (PixmImage.GetSquaredDistance(pixels, i, spheres[k].Color) <= spheres[k].Magnitude * spheres[k].Magnitude)
					{
						pixels[i] = colors[k].B;
						pixels[i + 1] = colors[k].G;
						pixels[i + 2] = colors[k].R;
						break;
					}
				}
			}
			// The image is rebuilt from the modified buffer.
			return pixmImage.CreateBgrImage(pixels);
		}

		#endregion

		#region Fields

		ColorMap m_ColorMap = null;
		
		#endregion
	}
}
