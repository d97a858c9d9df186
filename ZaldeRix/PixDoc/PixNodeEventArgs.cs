/*
 * Event data for node notifications: the base type carries the affected node, and the added-node
 * variant also carries an index supplied by whoever raises it.
 */
using System;

namespace ZaldeRix.PixDoc
{
	public class PixNodeEventArgs : EventArgs
	{
		private readonly PixNode	m_Node;

		public PixNodeEventArgs(PixNode node)
		{
			m_Node = node;
		}

		public PixNode Node
		{
			get { return m_Node; }
		}
	}

	public class PixNodeAddedEventArgs : PixNodeEventArgs
	{
		private readonly int		m_Index;

		public PixNodeAddedEventArgs(int index, PixNode node)
			: base(node)
		{
			m_Index = index;
		}

		public int NodeIndex
		{
			get { return m_Index; }
		}
	}
}
