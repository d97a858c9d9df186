/*
 * Wraps an object so that XML serialization records its concrete runtime type. WriteXml writes
 * "FullName,AssemblyName" into a Type attribute and then serializes the object as child content.
 * ReadXml reads that attribute back, resolves the type and deserializes the child with a
 * serializer for that type. The implicit conversions let a collection of ItemType, such as a
 * filter list, use the wrapper as its XML item type.
 */
using System;
using System.Xml;
using System.Xml.Serialization;

namespace ZaldeRix.PixIp.Serialization {
	public class CustomSerializer<ItemType> : IXmlSerializable where ItemType : class {
		private ItemType m_Serializee;
		private string XmlNameType;

		public ItemType Serializee {
			get { return m_Serializee; }
		}

		public CustomSerializer() {
			XmlNameType = "Type";
		}

		public CustomSerializer(ItemType parameters) {
			XmlNameType = "Type";
			m_Serializee = parameters;
		}

		public static implicit operator CustomSerializer<ItemType>(ItemType p) {
			// A null item converts to a null wrapper, so WriteXml is not reached for it through
			// this conversion.
			if (null == p) {
				return null;
			}
			return new CustomSerializer<ItemType>(p);
		}

		public static implicit operator ItemType(CustomSerializer<ItemType> p) {
			return null == p ? default(ItemType) : p.m_Serializee;
		}

		#region IXmlSerializable Members

		public virtual System.Xml.Schema.XmlSchema GetSchema() {
			return null;
		}

		public virtual void ReadXml(XmlReader reader) {
			// The resolver loads assemblies by simple name only. Because throwOnError is true, an
			// unknown type throws instead of returning null.
			Type t = Type.GetType(reader.GetAttribute(XmlNameType), name => AppDomain.CurrentDomain.Load(name.Name), null, true);
			if (!typeof(ItemType).IsAssignableFrom(t)) {
				throw new InvalidOperationException(string.Format("Type '{0}' is not a {1}.", t.FullName, typeof(ItemType).FullName));
			}
			// ReadStartElement enters the wrapper element, and ReadEndElement consumes its close.
			// This matches WriteXml, which writes the object as the wrapper's only child.
			reader.ReadStartElement();
			XmlSerializer xmlSer = new XmlSerializer(t);
			m_Serializee = (ItemType)xmlSer.Deserialize(reader);
			reader.ReadEndElement();
		}

		public virtual void WriteXml(XmlWriter writer) {
			string t = string.Format("{0},{1}", m_Serializee.GetType().FullName, m_Serializee.GetType().Assembly.GetName().Name);
			writer.WriteAttributeString(XmlNameType, t);
			XmlSerializer xmlSer = new XmlSerializer(m_Serializee.GetType());
			xmlSer.Serialize(writer, m_Serializee);
		}
		#endregion
	}
}
