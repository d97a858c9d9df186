namespace ZaldeRix.PixIp.Serialization
{
	#region Using Directives
	using System;
	using System.Xml;
	using System.Xml.Serialization;
	using System.Xml.Schema;
	#endregion

	/// <summary>
	/// The purpose of this class is to provide a largely transparent mechanism
	/// for a class that does not support IXmlSerializable to leverage it. The
	/// method we use to do this leverages the operator overload support of C# 
	/// to injest and secrete items that are expected to be of type m_Serializee.
	/// </summary>
	public partial class CustomSerializer<ItemType> : IXmlSerializable where ItemType : class
	{
		#region Public Properties
		/// <summary>
		/// The item you want serialized/deserialized.
		/// </summary>
		public ItemType Serializee { get { return m_Serializee; } }
		#endregion

		#region Constructors
		/// <summary>
		/// Serialization requires a parameterless constructor. This constructor
		/// is for use by .NET only.
		/// </summary>
		public CustomSerializer() 
		{
			XmlNameType = "Type"; 
		}

		/// <summary>
		/// Construct a CustomSerializer given an object to serialize.
		/// </summary>
		/// <param name="parameters">
		/// Can be almost anything. An object that does not support
		/// IXmlSerializable. Can be created implicitly using assignment.</param>
		public CustomSerializer(ItemType parameters) 
		{
			XmlNameType = "Type";
			m_Serializee = parameters;
		}

		#endregion

		#region Conversion Operators
	    /// <summary>
	    /// Allows us to return a serializee directly as a CustomSerializer.
	    /// </summary>
        public static implicit operator CustomSerializer<ItemType>(ItemType p)
	    {
	        // A null item converts to a null wrapper rather than an empty one.
	        return p == null ? 
			   null : 
			   new CustomSerializer<ItemType>(p);
	    }

	    /// <summary>
	    /// Allows implicit conversion of a CustomSerializer into its serializee using an assignment operator.
	    /// </summary>
	    public static implicit operator ItemType(CustomSerializer<ItemType> p)
	    {
	        return (p == null ? default(ItemType) : p.m_Serializee);
	    }
		#endregion

		#region Overrides
		/// <summary>
		/// As specified by .NET framework usage. Will return NULL.
		/// </summary>
		/// <returns>NULL</returns>
		public XmlSchema GetSchema() { return null; }

		/// <summary>
		/// Extract the serializee using the XmlSerializer().Deserialize() member.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			// The attribute holds "FullName,AssemblyName" as written by WriteXml; an unresolvable
			// name yields null and skips the assignability check.
			Type type = Type.GetType(reader.GetAttribute(XmlNameType));
			if (type != null && !typeof(ItemType).IsAssignableFrom(type))
			{
				throw new InvalidCastException(string.Format("Type '{0}' is not assignable to '{1}'.",
					type.FullName, typeof(ItemType).FullName));
			}
			// Steps into the wrapper element so the inner serializer sees only the serializee,
			// then consumes the closing tag.
			reader.ReadStartElement();
			m_Serializee = (ItemType)new XmlSerializer(type).Deserialize(reader);
			reader.ReadEndElement();
		}

		/// <summary>
		/// Serialize the serializee using the XmlSerializer().Serialize() member.
		/// </summary>
		public void WriteXml(XmlWriter writer)
		{
			// The assembly name is stored so ReadXml can resolve types outside the calling
			// assembly through Type.GetType.
			string ms_typeName = string.Format("{0},{1}",
				m_Serializee.GetType().FullName,
				m_Serializee.GetType().Assembly.GetName().Name);

			writer.WriteAttributeString(XmlNameType, ms_typeName);
			// Uses the runtime type, not ItemType, so derived fields are written and the attribute
			// matches what ReadXml reconstructs.
			new XmlSerializer(m_Serializee.GetType()).Serialize(writer, m_Serializee);
		}
		#endregion
	}
}
