using System.Collections;
using System.Collections.Generic;

namespace ZaldeRix.WinControls
{
    /// <summary>
    /// Collection of PixThumbnailNode objects.
    /// </summary>
    public class PixThumbnailNodes : ReadOnlyCollectionBase, IEnumerable<PixThumbnailNode>
    {
        public PixThumbnailNodes()
        {
        }

        /// <summary>
        /// Intializes a new instance of the PixThumbnailNodes object.
        /// </summary>
        /// <param name="sourceList">Collection objects are made from.</param>
        public PixThumbnailNodes(ICollection sourceList)
        {
            // Copies the references, so later changes to sourceList are not seen.
            InnerList.AddRange(sourceList);
        }

        /// <summary>
        /// Gets the thumbnail node at the specified position.
        /// </summary>
        /// <param name="index">Position of the node which is to be returned.</param>
        /// <returns>The node at the requested position in the list.</returns>
        /// <exception cref="T:ArgumentOutOfRangeException">Is raised when index is less than 0 or greater than the collection size.</exception>
        public PixThumbnailNode this[int index]
        {
            get
            {
                lock (InnerList.SyncRoot)
                {
                    return (PixThumbnailNode)InnerList[index];
                }
            }
        }

        /// <summary>
        /// Returns the position of a specified PixThumbnailNode object in the collection.
        /// </summary>
        /// <param name="value">Member of collection to locate.</param>
        /// <returns>The position of the node in the collection or -1 if the object is not a member of the collection.</returns>
        public int IndexOf(PixThumbnailNode value)
        {
            lock (InnerList.SyncRoot)
            {
                return (InnerList.IndexOf(value));
            }
        }

        /// <summary>
        /// Returns indication if the specified PixThumbnailNode object is a member of the collection.
        /// </summary>
        /// <param name="value">Object which is to be tested for as a member of collection.</param>
        /// <returns>If the value is a member of the collection or not.</returns>
        public bool Contains(PixThumbnailNode value)
        {
            lock (InnerList.SyncRoot)
            {
                return (InnerList.Contains(value));
            }
        }

        /// <summary>
        /// Returns an enumerator over the nodes, typed so that foreach yields PixThumbnailNode.
        /// </summary>
        public new IEnumerator<PixThumbnailNode> GetEnumerator()
        {
            foreach (PixThumbnailNode node in InnerList)
            {
                yield return node;
            }
        }

        #region: internal methods

        /// <summary>
        /// Add, Insert and Remove are internal so only the tree code can change membership and keep
        /// Parent consistent.
        /// </summary>
        internal void Add(PixThumbnailNode node)
        {
            lock (InnerList.SyncRoot)
            {
                InnerList.Add(node);
            }
        }

        internal void Insert(int positionIndex, PixThumbnailNode node)
        {
            lock (InnerList.SyncRoot)
            {
                // Throws ArgumentOutOfRangeException if positionIndex is outside 0 to Count.
                InnerList.Insert(positionIndex, node);
            }
        }

        internal void Remove(PixThumbnailNode node)
        {
            lock (InnerList.SyncRoot)
            {
                InnerList.Remove(node);
            }
        }

        internal void Clear()
        {
            lock (InnerList.SyncRoot)
            {
                InnerList.Clear();
            }
        }

        #endregion
    }
}
