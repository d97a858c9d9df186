/*
 * Lists three filter actions callers can pick: Apply, PreviewChange or UndoChanges.
 */
namespace ZaldeRix.PixIp.Dialogs {
    public enum FilterState { Apply, PreviewChange, UndoChanges };
}
