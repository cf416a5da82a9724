/*
 * Turns the dialog's radio buttons and check box into the Resolution of the SyncConflictModel in
 * DataContext, on load and on every click.
 */
namespace Braveren.NGStudio.EditorComponents.WatchFolderEditor
{
    public partial class SyncConflictViewControl
    {
        public SyncConflictViewControl()
        {
            InitializeComponent();
        }

        private void OnLoaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // The default is OverrideExternal without apply-to-all, written at once so Resolution
            // leaves Unspecified even without a click.
            overrideFile.IsChecked = true;
            overrideDb.IsChecked = false;
            applyToAll.IsChecked = false;

            UpdateModel();
        }

        private void OnClicked(object sender, System.Windows.RoutedEventArgs e)
        {
            UpdateModel();
        }

        private void UpdateModel()
        {
            var model = DataContext as SyncConflictModel;
            // OverrideDb wins if both are checked. If neither is checked, the previous resolution
            // stays, and ApplyToAll is then ORed onto it.
            if (overrideDb.IsChecked == true)
                model.Resolution = Braveren.TaltaNia.AssetWatcherService.ConflictResolution.OverrideDbEntry;
            else if (overrideFile.IsChecked == true)
                model.Resolution = Braveren.TaltaNia.AssetWatcherService.ConflictResolution.OverrideExternal;

            if (applyToAll.IsChecked == true)
                model.Resolution |= Braveren.TaltaNia.AssetWatcherService.ConflictResolution.ApplyToAll;
        }
    }
}
