/*
 * Holds one sync conflict: a property of a DbRecord whose external value differs from its database
 * value, plus the resolution the user picks. The record, property name and both values are fixed
 * at construction. Only Resolution is writable, and SyncConflictViewControl writes it.
 */
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.WatchFolderEditor.Properties;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.AssetWatcherService;

namespace Braveren.NGStudio.EditorComponents.WatchFolderEditor
{
    internal class SyncConflictModel : Model
    {
        private DbRecord _record;
        private string _propertyName;
        private object _externalValue;
        private object _dbValue;
        private Braveren.TaltaNia.AssetWatcherService.ConflictResolution _resolution;

        public DbRecord Record => _record;
        public string PropertyName => _propertyName;
        public object ExternalValue => _externalValue;
        public object DbValue => _dbValue;

        public Braveren.TaltaNia.AssetWatcherService.ConflictResolution Resolution
        {
            get => _resolution;
            set => _resolution = value;
        }


        public SyncConflictModel(DbRecord record, string propertyName, object externalValue, object dbValue)
        {
            this._record = record;
            this._propertyName = propertyName;
            this._externalValue = externalValue;
            this._dbValue = dbValue;
            // Stays Unspecified until the view control writes a choice when it loads.
            _resolution = ConflictResolution.Unspecified;
        }
    }
}
