/*
 * Wraps a WatchFolder together with its editor model so the UI can edit the folder's media
 * options. A write to Options goes straight into the wrapped WatchFolder and makes the model
 * recheck its dirty state. OptionsSource builds the combo captions once and shares them across
 * every instance. Clone copies path and options into a new WatchFolder, and Equals compares only
 * the wrapped folders.
 */
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.WatchFolderEditor.Properties;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia.AssetWatcherService;
using System;
using System.Collections.Generic;
using System.Text;

namespace Braveren.NGStudio.EditorComponents.WatchFolderEditor
{
    /// <summary>
    /// View helper class that provides a watch folder for the UI, since the
    /// AssetWatcherService provides immutable objects.
    /// </summary>
    public class UiWatchFolder : IEquatable<UiWatchFolder>
    {
        private static List<string> _items;

        private WatchFolder _watchFolder;
        private WatchFolderEditorModel _model;

        public UiWatchFolder(WatchFolder f, WatchFolderEditorModel model)
        {
            _watchFolder = f;
            _model = model;
        }

        public string Path
        {
            get { return _watchFolder.Path; }
        }

        public Braveren.TaltaNia.AssetWatcherService.FolderWatcherOptions Options
        {
            get
            {
                // Recursive is hidden from the UI, so the converter sees only media flags.
                return _watchFolder.Options & (~FolderWatcherOptions.Recursive);
            }

            set
            {
                // Keeps every current bit outside WatchAllMediaFiles, since the value coming from
                // the combo carries media bits only.
                value |= _watchFolder.Options & ~FolderWatcherOptions.WatchAllMediaFiles;
                // CheckIsDirty runs only on a real change, not when the same value is written
                // again.
                if (_watchFolder.Options != value)
                {
                    _watchFolder.Options = value;
                    _model.CheckIsDirty();
                }
            }
        }

        /// <summary>
        /// Gets the list of strings to show as the edit options of a watch folder.
        /// </summary>
        public List<string> OptionsSource
        {
            get
            {
                // Built on the first read and then reused by all instances. The caption order
                // matches ComboIndexMediaConverter: audio 0, video 1, picture 2, all 3, none 4.
                if (_items == null)
                {
                    _items = new List<string>();
                    _items.Add(StringTranslator.GetString("watchFolderTypeAudio"));
                    _items.Add(StringTranslator.GetString("watchFolderTypeVideo"));
                    _items.Add(StringTranslator.GetString("watchFolderTypePic"));
                    _items.Add(StringTranslator.GetString("watchFolderTypeAll"));
                    IPixieHandler ph = Braveren.AppFramework.PublicInterface.Get<IPixieHandler>();
                    // The none entry is added only while WatchfoldersDbAutoInsert is off. With the
                    // feature on, the list has four entries and index 4 cannot be picked. The
                    // check runs only once, at the first build.
                    if (!ph.IsFeatureEnabled(PixieFeatureenum.WatchfoldersDbAutoInsert))
                    {
                        _items.Add(StringTranslator.GetString("watchFolderTypeNone"));
                    }
                }
                return _items;
            }
        }

        public UiWatchFolder Clone()
        {
            return new UiWatchFolder(new WatchFolder(_watchFolder.Path, _watchFolder.Options), _model);
        }

        public bool Equals(UiWatchFolder other)
        {
            if (other == null)
                return false;

            return _watchFolder.Equals(other._watchFolder);
        }
    }
}
