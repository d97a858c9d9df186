using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using System.Xml.Schema;

namespace ZaldeRix
{
    /// <summary>
    /// This structure holds information about the destination link.
    /// </summary>
    [Serializable]
    public struct DestPageRect
    {
        /// <summary>
        /// Coordinates are stored exactly as given. Nothing here checks that Left is not greater
        /// than Right or that Top and Bottom are ordered.
        /// </summary>
        private Double m_Left;
        private Double m_Top;
        private Double m_Right;
        private Double m_Bottom;

        /// <summary>
        /// Create a new destination rectangle struct using the member values provided.
        /// </summary>
        /// <param name="left"></param>
        /// <param name="top"></param>
        /// <param name="right"></param>
        /// <param name="bottom"></param>
        public DestPageRect(Double left, Double top, Double right, Double bottom)
        {
            m_Left = left;
            m_Top = top;
            m_Right = right;
            m_Bottom = bottom;
        }

        /// <summary>
        /// Left coordinate
        /// </summary>
        public Double Left
        {
            get
            {
                return m_Left;
            }
            set
            {
                m_Left = value;
            }
        }

        /// <summary>
        /// Top coordinate
        /// </summary>
        public Double Top
        {
            get
            {
                return m_Top;
            }
            set
            {
                m_Top = value;
            }
        }

        /// <summary>
        /// Right coordinate
        /// </summary>
        public Double Right
        {
            get
            {
                return m_Right;
            }
            set
            {
                m_Right = value;
            }
        }

        /// <summary>
        /// Bottom coordinate
        /// </summary>
        public Double Bottom
        {
            get
            {
                return m_Bottom;
            }
            set
            {
                m_Bottom = value;
            }
        }
    }

    /// <summary>
    /// This structure holds information about target page link.
    /// </summary>
    [Serializable]
    public struct DestPageLink
    {
        /// <summary>
        /// The default instance has page 0, the default DestDisplayMode, zoom 0 and an all-zero
        /// Rect.
        /// </summary>
        private Int32 m_PageNumber;
        private DestDisplayMode m_Mode;
        private Double m_Zoom;
        private DestPageRect m_Rect;

        /// <summary>
        /// Destination page number
        /// </summary>
        public Int32 PageNumber
        {
            get
            {
                return m_PageNumber;
            }
            set
            {
                m_PageNumber = value;
            }
        }

        /// <summary>
        /// Display mode such as Xyz, FitWidth.
        /// </summary>
        public DestDisplayMode Mode
        {
            get
            {
                return m_Mode;
            }
            set
            {
                m_Mode = value;
            }
        }

        /// <summary>
        /// Zoom Ratio.
        /// </summary>
        public Double Zoom
        {
            get
            {
                return m_Zoom;
            }
            set
            {
                m_Zoom = value;
            }
        }

        /// <summary>
        /// Destination rectangle.
        /// </summary>
        public DestPageRect Rect
        {
            get
            {
                return m_Rect;
            }
            set
            {
                m_Rect = value;
            }
        }
    }

    /// <summary>
    /// A tree to hold bookmarks or table of contents in the document.
    /// </summary>
    [Serializable]
    public class Bookmark
    {
        /// <summary>
        /// A new bookmark starts with an empty title rather than null and an empty child list, so
        /// walking the tree needs no null checks on these.
        /// </summary>
        private String m_Title;
        private DestPageLink m_Link;
        /// <summary>
        /// Only a getter is exposed, so the list instance is fixed. Children are added to or
        /// removed from this same list, which holds the tree below this node.
        /// </summary>
        private List<Bookmark> m_ChildItems;

        /// <summary>
        /// Default constructor.
        /// </summary>
        public Bookmark()
        {
            m_Title = String.Empty;
            m_ChildItems = new List<Bookmark>();
        }

        /// <summary>
        /// Title for bookmark item.
        /// </summary>
        public String Title
        {
            get
            {
                return m_Title;
            }
            set
            {
                m_Title = value;
            }
        }

        /// <summary>
        /// Destination link information
        /// </summary>
        public DestPageLink Link
        {
            get
            {
                return m_Link;
            }
            set
            {
                m_Link = value;
            }
        }

        /// <summary>
        /// List of child bookmarks.
        /// </summary>
        public List<Bookmark> ChildItems
        {
            get
            {
                return m_ChildItems;
            }
        }

    }
}
