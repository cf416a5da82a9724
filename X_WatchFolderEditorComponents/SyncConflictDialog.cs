using Braveren.AppFramework.WPF;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.AssetWatcherService;
using System;
using System.Windows;
using System.Windows.Threading;

namespace Braveren.NGStudio.EditorComponents.WatchFolderEditor
{
    /// <summary>
    /// The asset watcher service's conflict callback: asks the user on the UI thread whether the
    /// file's value or the database's wins.
    /// </summary>
    internal static class SyncConflictDialog
    {
        public static Dispatcher UiDispatcher { get; set; }

        public static ConflictResolution ResolveSyncConflict(IAssetDbImport importer, DbRecord record, string propertyName, object externalValue, object storedDbValue)
        {
            var model = new SyncConflictModel(record, propertyName, externalValue, storedDbValue);
            bool? ok = (bool?)UiDispatcher.Invoke((Func<bool?>)(() =>
            {
                IView view = ModelViewManager.GetView(model);
                view.Initialize(new MVCInfo());
                string title = string.Format(StringTranslator.GetString("Braveren.NGStudio.EditorComponents.WatchFolderEditor.SyncConflict"), propertyName, externalValue, storedDbValue);
                return StandardDialog.Create(title, view, Application.Current.MainWindow).ShowDialog();
            }));

            // Closed without OK: both values stay as they are.
            return ok == true ? model.Resolution : ConflictResolution.NoChange;
        }
    }
}
