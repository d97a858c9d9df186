/*
 * Describes a kind of filter by name, display name and description; it creates filters, clones
 * itself and configures a given filter through a dialog.
 */
namespace ZaldeRix.PixIp.Dialogs {
    public interface IPixIpFilterConfigInfo {
        string Name { get; }
        string DisplayName { get; }
        string Description { get; }
        bool Configurable { get; }
        PixIpFilter ShowConfigurationDialog(PixIpFilterConfigDialogParams configParams, PixIpFilter filter);
        IPixIpFilterConfigInfo Clone();
        PixIpFilter CreateFilter();
    }
}
