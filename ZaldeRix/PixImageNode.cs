using System;
using System.Runtime.Serialization;
using System.Xml;
using System.Xml.Serialization;

using ZaldeRix.PixDoc;

namespace ZaldeRix
{
	/// <summary>
	/// A page of a PixDocument: a scalar node holding one PixImage. Changes, loads and unloads of
	/// the image are raised as the node's ImageChanged, ImageLoaded and ImageUnloaded events.
	/// </summary>
	[Serializable]
	[XmlRoot(ElementName = "Image")]
	public class PixImageNode : PixNode
	{
		#region construction

		/// <summary>
		/// Creates a node without an image, for XML deserialization.
		/// </summary>
		public PixImageNode()
		{
		}

		public PixImageNode(PixImage image)
		{
			this.Image = image;
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				this.Unhook();
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		#endregion

		#region public

		public override PixNodeType Type
		{
			get
			{
				this.CheckDisposed();
				return PixNodeType.ScalarNode;
			}
		}

		/// <summary>
		/// Setting another image raises ImageChanged.
		/// </summary>
		public PixImage Image
		{
			get
			{
				this.CheckDisposed();
				return m_Image;
			}
			set
			{
				this.CheckDisposed();

				this.Unhook();
				m_Image = value;
				this.Hook();

				OnImageChanged(new PixNodeEventArgs(this));
			}
		}

		#endregion

		#region private

		private void Hook()
		{
			if (null != m_Image)
			{
				m_Image.Changed += Image_Changed;
				m_Image.Loaded += Image_Loaded;
				m_Image.UnloadedFromMemory += Image_Unloaded;
			}
		}

		private void Unhook()
		{
			if (null != m_Image)
			{
				m_Image.Changed -= Image_Changed;
				m_Image.Loaded -= Image_Loaded;
				m_Image.UnloadedFromMemory -= Image_Unloaded;
			}
		}

		private void Image_Changed(object sender, PixImageChangeEventArgs e)
		{
			OnImageChanged(new PixNodeEventArgs(this));
		}

		private void Image_Loaded(object sender, PixImageChangeEventArgs e)
		{
			OnImageLoaded(new PixNodeEventArgs(this));
		}

		private void Image_Unloaded(object sender, PixImageChangeEventArgs e)
		{
			OnImageUnloaded(new PixNodeEventArgs(this));
		}

		/// <summary>
		/// The image's events are not serialized, so they are hooked again.
		/// </summary>
		[OnDeserialized]
		private void OnDeserialized(StreamingContext context)
		{
			this.Hook();
		}

		private PixImage m_Image;

		#endregion

		#region XML serialization

		/// <summary>
		/// Writes the node's Name and Metadata, then the image as an Image element.
		/// </summary>
		protected override void WriteXml(XmlWriter writer)
		{
			this.CheckDisposed();

			base.WriteXml(writer);
			new XmlSerializer(typeof(PixImage)).Serialize(writer, m_Image);
		}

		/// <summary>
		/// Leaves the reader on the node's end tag, as PixDocument's reading loop expects.
		/// </summary>
		protected override void ReadXml(XmlReader reader)
		{
			this.CheckDisposed();

			base.ReadXml(reader);

			PixImage image = new PixImage();
			((IXmlSerializable)image).ReadXml(reader);
			// closes the image element, which PixImage leaves open
			reader.ReadEndElement();

			this.Image = image;
		}

		#endregion
	}
}
