/*
 * Holds a document's bookmarks as a list and moves them between that list and either an image
 * storage or a file driver. The Read methods copy what the source returns into a new list, and the
 * Write methods hand this list to the target.
 */
using System;
using System.Collections.Generic;
namespace ZaldeRix.PixScan
{
    [Serializable]
    public class Bookmarks : List<Bookmark>
    {
        #region Constructors

        public Bookmarks()
        { 
        }

        public Bookmarks(IEnumerable<Bookmark> bookmarks) : base(bookmarks)
        {            
        }

        #endregion

        #region Read/Write

        public static Bookmarks Read(PixImaging.PixImageStorage storage)
        {
            return new Bookmarks(storage.GetBookmarks());
        }

        public static Bookmarks Read(FileDriver fileDriver)
        {
            return new Bookmarks(fileDriver.GetBookmarks());
        }

        public void Write(PixImaging.PixImageStorage storage)
        {
            storage.SetBookmarks(this);
        }

        public void Write(WriteFileDriver writeDriver)
        {
            writeDriver.SetBookmarks(this);
        }

        #endregion
    }
}
