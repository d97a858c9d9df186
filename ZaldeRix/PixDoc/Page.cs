/*
 * Models one scanned sheet as a front Side and a back Side plus a page-level discard flag. Each
 * Side holds the image nodes added to it and its own discard flag.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace ZaldeRix.PixDoc
{
	[Serializable]
	class Page
	{
		public Side FrontSide
		{
			get
			{
				return m_FrontSide;
			}
		}

		public Side BackSide
		{
			get
			{
				return m_BackSide;
			}
		}

		public Boolean PageDiscarded
		{
			get
			{
				return m_PageDiscarded;
			}
			set
			{
				m_PageDiscarded = value;
			}
		}

		[Serializable]
		internal class Side
		{
			public void AddNode(PixNode node)
			{
				m_ImageNodes.Add(node);
			}

			public void ClearImages()
			{
				m_ImageNodes.Clear();
			}

			public ReadOnlyCollection<PixNode> ImageNodes
			{
				get
				{
					// Wraps the live list, so callers see later AddNode and ClearImages changes
					// but cannot change the list themselves.
					return new ReadOnlyCollection<PixNode>(m_ImageNodes);
				}
			}

			public Boolean SideDiscarded
			{
				get
				{
					return m_SideDiscarded;
				}
			}

			public void SetSideDiscard(Boolean discarded)
			{
				m_SideDiscarded = discarded;
			}

			private readonly List<PixNode> m_ImageNodes = new List<PixNode>();
			private Boolean m_SideDiscarded;
		}

		private readonly Side m_FrontSide = new Side();
		private readonly Side m_BackSide = new Side();
		private Boolean m_PageDiscarded;
	}
}
