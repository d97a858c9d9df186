/*
 * Callbacks for page moves, deletions and insertions in a named file, and a cleaner setter.
 */
namespace ZaldeRix.PixScan
{
  interface IFileEvents
  {
    void PagesMoved(string fileName, int first, int last, int pos);
    void PagesDeleted(string fileName, int first, int last);
    void PageInserted(string fileName, int pos);
    void SetCleaner(object cleaner);
  }
}
