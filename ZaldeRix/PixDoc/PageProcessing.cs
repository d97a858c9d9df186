/*
 * Base class for routing each incoming page side into documents under a root PixDocument,
 * according to a job separator action. Add(side, action) may start a new numbered document, add a
 * pending deferred document to the root, or discard the page or side. It then calls the subclass's
 * Add(side), DiscardPage or DiscardSide. Subclasses get the AddInDocument hook with the current
 * and new documents, and can raise RequestImageName so handlers supply image names.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using ZaldeRix.PixScan;

namespace ZaldeRix.PixDoc
{
	[Serializable]
	internal abstract class PageProcessing
	{
		protected PageProcessing(PixDocument rootDoc, BatchCounters initialCounters)
		{
			m_RootDocument = rootDoc;
			// The constructor starts with a deferred document. For example, with DocumentCount 0,
			// a first None action adds it to the root as "Document1" and makes it current.
			m_DeferredDocument = new PixDocument();
			// Counts go to the object returned by Clone, not to initialCounters itself.
			m_Counters = initialCounters.Clone();
		}

		protected PixDocument RootDocument
		{
			get
			{
				return m_RootDocument;
			}
		}

		protected PixDocument CurrentDocument
		{
			get
			{
				return m_CurrentDocument;
			}
			set
			{
				m_CurrentDocument = value;
			}
		}

		public BatchCounters Counters
		{
			get
			{
				return m_Counters;
			}
		}

		public ReadOnlyCollection<PixNode> Add(PageSide side, JobSeparatorAction action)
		{
			PixDocument newDocument;
			ReadOnlyCollection<PixNode> nodes = null;

			switch(action)
			{
				case JobSeparatorAction.AddInNewDocument:
					if (PixDocTracer.Trace.Enabled())
					{
						PixDocTracer.Trace.Info("WorkspaceBatch - AddInNewDocument action");
					}

					// Any pending deferred document is added first, so it is numbered before the
					// document created here.
					AddDeferredDocument();
					newDocument = new PixDocument();
					AddInDocument(m_CurrentDocument, newDocument, true);
					AddNewCurrentDocument(newDocument);
					nodes = Add(side);
					break;
				case JobSeparatorAction.AddInOldDocument:
					if (PixDocTracer.Trace.Enabled())
					{
						PixDocTracer.Trace.Info("WorkspaceBatch - AddInOldDocument action");
					}

					AddDeferredDocument();
					newDocument = new PixDocument();
					AddInDocument(m_CurrentDocument, newDocument, false);
					nodes = Add(side);
					// If the subclass put nothing into the new document, it is kept as deferred
					// instead of being numbered now. The next call to AddDeferredDocument adds it
					// to the root.
					if (0 == newDocument.Children.Count)
					{
						m_DeferredDocument = newDocument;
					}
					else
					{
						AddNewCurrentDocument(newDocument);
					}
					break;
				// Both discard actions return null nodes and leave any deferred document pending.
				case JobSeparatorAction.DiscardPage:
					if (PixDocTracer.Trace.Enabled())
					{
						PixDocTracer.Trace.Info("WorkspaceBatch.PixNode - DiscardPage action");
					}
					DiscardPage(side);
					break;
				case JobSeparatorAction.DiscardSide:
					if (PixDocTracer.Trace.Enabled())
					{
						PixDocTracer.Trace.Info("WorkspaceBatch.PixNode - DiscardSide action");
					}
					DiscardSide(side);
					break;
				case JobSeparatorAction.None:
					AddDeferredDocument();
					nodes = Add(side);
					break;
			}
			return nodes;
		}

		protected abstract ReadOnlyCollection<PixNode> Add(PageSide side);

		public abstract void DiscardSide(PageSide side);

		public abstract void DiscardPage(PageSide side);

		private void AddDeferredDocument()
		{
			if (m_DeferredDocument != null)
			{
				AddNewCurrentDocument(m_DeferredDocument);
				m_DeferredDocument = null;
			}
		}

		protected virtual void AddInDocument(PixDocument oldDocument, PixDocument newDocument, bool isNewDocument)
		{
		}
	
		/// <summary>
		/// Marking the backing field NonSerialized keeps subscribers out of serialization.
		/// </summary>
		[field: NonSerialized]
		public event EventHandler<RequestNameEventArgs> RequestImageName;

		protected void OnRequestImageName(RequestNameEventArgs args)
		{
			var handler = RequestImageName;
			if (handler != null)
			{
				handler(this, args);
			}
		}

		private void AddNewCurrentDocument(PixDocument newDocument)
		{
			Counters.DocumentCount++;
			// Numbers follow the shared counter: with DocumentCount 2 the new document becomes
			// "Document3".
			newDocument.Name = "Document" + Counters.DocumentCount;
			RootDocument.Add(newDocument);
			CurrentDocument = newDocument;
		}
		private readonly BatchCounters m_Counters;
		private readonly PixDocument m_RootDocument;
		private PixDocument m_CurrentDocument;
		private PixDocument m_DeferredDocument; // PixDocument to hold Node when original PixDocument content can't be used.
	}
}
