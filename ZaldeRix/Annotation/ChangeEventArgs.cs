/*
 * Carries a proposed change to an annotation item to event handlers: the sender, document, item, a
 * method name and a value, all fixed at construction, plus an AllowChange flag that handlers may
 * clear.
 */
using System;

namespace ZaldeRix.Annotation
{
	public class ChangeEventArgs : EventArgs
	{
        private bool m_AllowChange = true;
        private object m_Sender;
		private AnnotationDocument m_Document;
		private AnnotationItem m_Item;
		private string m_Method;
		private object m_Value;

		public ChangeEventArgs(Object sender, AnnotationDocument document, AnnotationItem item, string method, object value)
		{
			m_Sender = sender;
			m_Document = document;
			m_Item = item;
			m_Method = method;
			m_Value = value;
		}

		public Object Sender { get { return m_Sender; } }

		public AnnotationDocument Document { get { return m_Document; } }

		public AnnotationItem Item { get { return m_Item; } }

		public String Method { get { return m_Method; } }

		public Object Value { get { return m_Value; } }

		/// <summary>
		/// Starts true and is the only member that can change after construction, so a handler can
		/// set it to false to signal that the change is not allowed.
		/// </summary>
		public bool AllowChange { get { return m_AllowChange; } set { m_AllowChange = value; } }
	}
}
