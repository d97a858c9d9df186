using System.Collections.Generic;

namespace ZaldeRix.WinControls
{
    /// <summary>
    /// Information about thumbnails at specific level. Thumbnails of the same level are put in the same row.
    /// Rows are put in the same level information only when there is a singled tree level.
    /// </summary>
    internal class LevelInfo
    {
        /// <summary>
        /// Each node added here gets DrawLevel pointing back to this entry, and its width is added
        /// to Width.
        /// </summary>
        public List<PixThumbnailNode> Row;
        public bool IsContainer;
        public int Height;
        public int CompositeHeight;
        public int Width;
        public int Indent;
        public int LevelFromRoot;

        public LevelInfo() : this(1) //probably 1 item in a list will be OK
        { 
        }

        public LevelInfo(int thumbInRow)
        {
            Row = new List<PixThumbnailNode>(thumbInRow);
        }

        /// <summary>
        /// Order of calls sets the row order. The width passed in is summed as given, so the caller
        /// decides whether spacing is part of it.
        /// </summary>
        public void Add(PixThumbnailNode node, LinkedListNode<LevelInfo> level, int width)
        {
            Row.Add(node);
            node.DrawLevel = level;
            Width += width;
        }

        public int Count
        {
            get { return Row.Count; }
        }

        /// <summary>
        /// Only the row and Width are reset; Height, Indent and the other fields keep their values.
        /// </summary>
        public void Clear()
        {
            Row.Clear();
            Width = 0;
        }
    }
}
