/*
 * Represents a tree of image nodes and nested documents, keeps a running total of the images
 * beneath it, and registers its direct image nodes with a cache manager. Node added/removed and
 * image changed/loaded/unloaded notifications drive both the count and the cache calls. Structural
 * edits (Add from a page side, Remove, Insert) take a document-level lock, while cache-manager
 * access and XML reading and writing lock SyncRoot. XML reading validates against a schema
 * embedded in the assembly and rebuilds children from Document and Image elements.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;


using ZaldeRix.Caching;
using ZaldeRix.PixScan;

namespace ZaldeRix.PixDoc
{
	/// <summary>
	/// PixDocument
	/// </summary>
	[Serializable]
	[XmlRoot(ElementName="Document", DataType="DocumentType")]
	[XmlSchemaProvider("DocumentSchema")]
	public class PixDocument : PixNode
	{
		//
		// private fields
		//

		#region private

		private int					m_TotalImageCount = 0;
		/// <summary>
		/// Not serialized, so after deserialization it is null and AddToCache/RemoveFromCache fall
		/// back to DocumentEnvironment.CacheManager until a manager is assigned again.
		/// </summary>
		[NonSerialized]
		private ICacheManager		m_CacheManager = null;
		/// <summary>
		/// Lock for Add(PageSide), Remove and Insert; being non-serialized, it is recreated in
		/// OnDeserialized because the field initializer does not run then.
		/// </summary>
		[NonSerialized]
		private object				m_DocSyncRoot = new object();

		#endregion

		//
		// constructor
		//

		#region construction

		public PixDocument() 
		{
			this.Name = "Document";
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				// Only the reference is dropped here; the cache manager itself is not disposed by
				// this method.
				m_CacheManager	= null;
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		#endregion

		//
		// public members
		//

		#region public 

		public int TotalImageCount
		{
			get
			{
				this.CheckDisposed();
				// Includes images in nested documents: an added child document contributes its
				// total at the time it is added, so adding a document holding 3 images raises this
				// by 3.
				return m_TotalImageCount;
			}
		}

		public IEnumerable<PixImageNode> Images
		{
			get
			{
				this.CheckDisposed();

				// Only direct children are yielded, not images inside nested documents; as an
				// iterator, CheckDisposed runs on the first MoveNext rather than when the property
				// is read.
				foreach (PixNode node in this.Children)
				{
					if (node is PixImageNode)
					{
						yield return node as PixImageNode;
					}
				}
			}
		}

		public IEnumerable<PixDocument> Documents
		{
			get
			{
				this.CheckDisposed();

				// Only direct child documents are yielded; deeper documents are reached through
				// their own Documents property.
				foreach (PixNode node in this.Children)
				{
					if (node is PixDocument)
					{
						yield return node as PixDocument;
					}
				}
			}
		}

		public override PixNodeType Type
		{
			get
			{
				this.CheckDisposed();
				return PixNodeType.ContainerNode;
			}
		}

		public ICacheManager CacheManager
		{
			get
			{
				this.CheckDisposed();

				lock(this.SyncRoot)
				{
					return m_CacheManager;
				}
			}
			set
			{
				this.CheckDisposed();

				lock(this.SyncRoot)
				{
					m_CacheManager	= value;
				}
			}
		}

		public void Unload()
		{
			this.CheckDisposed();

			if (PixDocTracer.Trace.Enabled()) 
			{
				PixDocTracer.Trace.Info("Unload all images to disk");
			}

			// Direct images are unloaded first, then each nested document recurses, so every image
			// in the tree is unloaded.
			foreach (PixImageNode imageNode in this.Images)
			{
				imageNode.Image.UnloadFromMemory();
			}

			foreach (PixDocument document in this.Documents)
			{
				document.Unload();
			}
		}
	
		#endregion

		//
		// public XML serialization 
		//

		#region xml serialization

		public static System.Xml.XmlQualifiedName DocumentSchema(XmlSchemaSet xs)
		{
			// load schema
			XmlSchema	xsd	= XmlSchema.Read(new XmlTextReader(typeof(PixDocument).Assembly.GetManifestResourceStream("ZaldeRix.PixDoc.document.xsd")), null);
			
			// The URL resolver lets the set resolve external references in the schema when it is
			// added.
			xs.XmlResolver	= new XmlUrlResolver();
			xs.Add(xsd);

			// The returned type name matches the DataType given on the XmlRoot attribute.
			return new XmlQualifiedName("DocumentType", "http://www.zalderix.com");
		}

		#endregion

		//
		// Add overloads
		//

		#region Add

		public virtual System.Collections.ObjectModel.ReadOnlyCollection<PixNode> Add(PageSide pageSide)
		{
			this.CheckDisposed();

			if (PixDocTracer.Trace.Enabled()) PixDocTracer.Trace.Info("PixDocument.Add - add new page side");

			lock(m_DocSyncRoot)
			{
				// Create new image nodes from the page side streams
				List<PixNode>	list	= new List<PixNode>();
				// One image node is created per stream, in stream order; holding the lock keeps
				// these adds from interleaving with other Add(PageSide), Remove or Insert calls on
				// this document.
				foreach (PixImage image in pageSide.Streams) 
				{
					list.Add(this.Add(image));
				}

				// Return as read only collection
				return new ReadOnlyCollection <PixNode> (list);
			}
		}

		public virtual PixNode Add (PixImage image) 
		{
			this.CheckDisposed();
			// The image is wrapped in a new PixImageNode and added as a direct child of this
			// document.
			return base.Add(new PixImageNode(image));
		}


		public virtual PixNode Add (PixDocument document)
		{
			this.CheckDisposed();
			return base.Add(document);
		}

		#endregion Add

		//
		// Remove & Insert override
		//

		#region INodeCollection

		public override bool Remove(PixNode node)
		{
			this.CheckDisposed();

			lock(m_DocSyncRoot)
			{
				// Find the parent of the node
				PixNode parent = this.FindParent(node);

				// We found it.
				if (null != parent)
				{
					// The node may sit anywhere in the tree, so it is removed from whichever
					// parent FindParent returns, which may be a nested document.
					return parent.RemoveFromChildrenList(node);
				}

				// Not Found.
				return false;
			}
		}

		public override PixNode Insert(PixNode nodePosition, PixNode node)
		{
			this.CheckDisposed();

			lock(m_DocSyncRoot)
			{
				// If no position in the list, just Add
				if (null == nodePosition)
				{
					return base.Insert (null, node);
				}

				PixNode parent = this.FindParent(nodePosition);

				// The new node goes into the same children list as nodePosition; if no parent
				// holds nodePosition, an exception is thrown instead of appending.
				if (null != parent)
				{
					return parent.InsertToChildrenList(nodePosition, node);
				}

				// Not Found.
				throw new PixNodeNotFoundException(Resources.InsertPositionNotFound);
			}
		}

		#endregion INodeCollection

		//
		// events and cache handling
		//

		#region events

		protected override void OnNodeAdded(PixNodeAddedEventArgs args)
		{
			PixImageNode	imageNode	= args.Node as PixImageNode;
			PixDocument		document	= args.Node as PixDocument;

			// An added image counts as one; an added document adds its whole total, so counts roll
			// up through nesting.
			if (null != imageNode)
			{
				m_TotalImageCount++;

				// keep ref in cache manager
				this.AddToCache(imageNode);
			}
			else if (null != document)
			{
				m_TotalImageCount += document.TotalImageCount;
			}

			base.OnNodeAdded(args);
		}

		protected override void OnNodeRemoved(PixNodeEventArgs args)
		{
			PixImageNode	imageNode	= args.Node as PixImageNode;
			PixDocument		document	= args.Node as PixDocument;

			if (null != imageNode)
			{
				// Mirrors OnNodeAdded: a removed document subtracts its current total.
				m_TotalImageCount--;

				// remove ref in cache manager
				this.RemoveFromCache(imageNode);
			}
			else if (null != document)
			{
				m_TotalImageCount -= document.TotalImageCount;
			}

			base.OnNodeRemoved(args);
		}

		protected override void OnImageChanged(PixNodeEventArgs args)
		{
			// args.Node may not be an image node; AddToCache ignores null, so other node types
			// pass through untouched.
			PixImageNode	imageNode	= args.Node as PixImageNode;

			// keep ref in cache manager
			this.AddToCache(imageNode);

			base.OnImageChanged(args);
		}

		protected override void OnImageLoaded(PixNodeEventArgs args)
		{
			PixImageNode	imageNode	= args.Node as PixImageNode;

			// keep ref in cache manager
			this.AddToCache(imageNode);

			base.OnImageLoaded(args);
		}
		
		protected override void OnImageUnloaded(PixNodeEventArgs args)
		{
			// Unloaded images are dropped from the cache so it stops holding them.
			PixImageNode	imageNode	= args.Node as PixImageNode;

			// remove ref from cache manager
			this.RemoveFromCache(imageNode);

			base.OnImageUnloaded(args);
		}

		#endregion

		//
		// private members
		//

		#region private 

		private void AddToCache(PixImageNode imageNode)
		{
			// Only images whose direct parent is this document and that have an Image are
			// registered; the document's own manager is used if set, otherwise the
			// environment-wide one.
			if ((null != imageNode) 
			&& (imageNode.Parent == this)
			&& (null != imageNode.Image))
			{
				(m_CacheManager ?? DocumentEnvironment.CacheManager).Add (imageNode.Image);
			}
		}

		private void RemoveFromCache(PixImageNode imageNode)
		{
			if ((null != imageNode) 
			&& (imageNode.Parent == this)
			&& (null != imageNode.Image))
			{
				(m_CacheManager ?? DocumentEnvironment.CacheManager).Remove(imageNode.Image);
			}
		}

		#endregion

		#region XML serialization

		protected override void WriteXml(XmlWriter writer)
		{
			this.CheckDisposed();

			lock (this.SyncRoot)
			{
				// write default PixNode properties
				base.WriteXml(writer);

				// write children
				writer.WriteStartElement("Children");

				XmlSerializer	nodeSerializer		= new XmlSerializer(typeof(PixDocument));
				XmlSerializer	imageSerializer		= new XmlSerializer(typeof(PixImageNode));

				// Only PixDocument and PixImageNode children are written; children of any other
				// type are left out.
				foreach (PixNode childNode in this.Children)
				{
					if (childNode is PixDocument)
					{
						nodeSerializer.Serialize(writer, childNode);
						continue;
					}
					if (childNode is PixImageNode)
					{
						imageSerializer.Serialize(writer, childNode);
						continue;
					}
				}

				writer.WriteEndElement();
			}
		}

		protected override void ReadXml(XmlReader reader)
		{
			this.CheckDisposed();

			lock (this.SyncRoot)
			{
				if (reader == null)
				{
					throw new ArgumentNullException("reader");
				}

				// create document validating reader
				XmlReaderSettings	settings		= new XmlReaderSettings();
				settings.ValidationType		= ValidationType.Schema;
				// Validation uses the same embedded schema that DocumentSchema supplies to the
				// serializer.
				DocumentSchema(settings.Schemas);

				XmlReader			validator		= XmlReader.Create(reader, settings);

				// read default PixNode properties
				base.ReadXml(validator);
			
				// read children
				bool	done	= false;
				bool	consumed	= false;
				// When the current element is empty there is no Children section, so nothing
				// further is read.
				if (!validator.IsEmptyElement)
				{
					validator.ReadStartElement("Children");

					do
					{
						// Deserialize moves the reader past the child element, so consumed skips
						// the next Read; reading again would pass over the following sibling.
						consumed	= false;
						switch (validator.NodeType)
						{
							case XmlNodeType.Element:
							{
								// create child nodes			
								PixNode	childNode	= null;
				
								// Elements other than Document and Image produce no child and are
								// skipped by the next Read.
								switch (validator.Name)
								{
									case "Document":
									{
										// Create Document
										XmlSerializer	pxdSerializer	= new XmlSerializer(typeof(PixDocument));
										childNode	= (PixNode) pxdSerializer.Deserialize(validator);
										consumed	= true;
										break;
									}
									case "Image":
									{
										// Create ImageNode
										XmlSerializer	pixSerializer	= new XmlSerializer(typeof(PixImageNode));
										childNode	= (PixNode) pixSerializer.Deserialize(validator);
										consumed	= true;
										break;
									}
								}

								if (null != childNode)
								{
									// Children are added in the order they appear in the XML.
									this.Add(childNode);
								}
								break;
							}
							case XmlNodeType.EndElement:
							{
								// Only the closing Children element ends the loop; end elements
								// with other names are read past.
								if (validator.Name == "Children")
								{
									done		= true;
								}
								break;
							}
						}
					} while ((consumed || validator.Read()) && !done);
				}
			}
		}

		#endregion XML serialization

		#region OnDeserialized
		/// <summary>
		/// Runs after runtime serialization restores the object, not after XML deserialization.
		/// </summary>
		[System.Runtime.Serialization.OnDeserialized]
		private void OnDeserialized(System.Runtime.Serialization.StreamingContext context)
		{
			// Create m_DocSyncRoot
			m_DocSyncRoot = new object();
		}
		#endregion
	}
}
