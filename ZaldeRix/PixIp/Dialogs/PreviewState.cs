/*
 * Preview modes, from the full filter stack down to a single filter, or no preview.
 */
namespace ZaldeRix.PixIp.Dialogs {
    public enum PreviewState { ShowFullFiltersStackPreview, ShowFiltersStackPreview, ShowFilterPreview, DoNotShowPreview };
}
