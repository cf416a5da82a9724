/*
 * Keeps named view and filter presets in two places: a dictionary keyed by name for lookup, and an
 * observable list whose order is the display and save order. Adding and deleting presets update
 * both. Each preset holds an asset filter, view settings (display, sort and grouping), a selection
 * and an active item, plus a label, icon key, category and pinned flag. Presets are stored in a
 * settings category as parallel semicolon-separated lists matched by index. Each preset's own
 * filter, view and selection are stored under its name. Switching, adding and saving first copy
 * the library model's live state into a preset, so stored presets follow the model.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia.AssetDb;
using Braveren.AppFramework;


namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// helper for managing the FilterPresets collection.
    /// this collection represents two components:
    ///    (1) the list of named presets, which can also be saved to and restored from the app settings
    ///    (2) the "virtual preset" bound to the filter bar UI and the library model filter settings, which is distinct from the named presets
    /// this helper also interfaces with the app settings for preset persistence.
    /// </summary>
    class ViewFilterPresets
    {
        #region values/properties

        /// <summary>
        /// Null until assigned and again after ReadFromSettings, in which case SaveToSettings and
        /// SaveLabelsToSettings do nothing.
        /// </summary>
        ViewFilterPresetInfo _currentPresetInfo;
        public ViewFilterPresetInfo CurrentPreset
        {
            get
            {
                return _currentPresetInfo;
            }
            set
            {
                if (_currentPresetInfo != value)
                {
                    _currentPresetInfo = value;
                }
            }
        }

        /// <summary>
        /// Both collections hold the same preset objects; the dictionary serves lookup by name, the
        /// list serves ordering for navigation and for the saved lists.
        /// </summary>
        Dictionary<string, ViewFilterPresetInfo> _filterPresets = new Dictionary<string, ViewFilterPresetInfo>();
        ObservableCollection<ViewFilterPresetInfo> _filterPresetsSorted = new ObservableCollection<ViewFilterPresetInfo>();
        public ObservableCollection<ViewFilterPresetInfo> SortedPresets
        {
            get { return _filterPresetsSorted; }
        }

        #endregion

        #region lifecycle

        Braveren.AppFramework.ISettings _settings;

        public ViewFilterPresets()
        {
            // The settings service is resolved once, at construction, through the framework's
            // public interface lookup.
            _settings = Braveren.AppFramework.PublicInterface.Get<Braveren.AppFramework.ISettings>();
        }

        #endregion

        #region persistence

        void TracelnSettings(string msg)
        {
            Dbg.TracelnSettings(this, "ViewFilterPresets." + msg);
        }

        /// <summary>
        /// Returns null past the end, so with 3 labels for 5 names the last two presets get null
        /// labels instead of an index error.
        /// </summary>
        static string EntryAt(string[] list, int idx)
        {
            return idx < list.Length ? list[idx] : null;
        }

        public string ReadFromSettings(string settingsCategory)
        {
            TracelnSettings("ReadFromSettings()");

            string presetsList = _settings.ReadSettingString(settingsCategory, "FilterPresets2", "");
            string labelsList = _settings.ReadSettingString(settingsCategory, "FilterPresetLabels", "");
            string iconsList = _settings.ReadSettingString(settingsCategory, "FilterPresetIcons", "");
            string categoriesList = _settings.ReadSettingString(settingsCategory, "FilterPresetCategories", "");
            string pinnedList = _settings.ReadSettingString(settingsCategory, "FilterPresetPins", "");

            // Each list is split on ';' and matched by index, e.g. names "A;B" and pins
            // "True;False" pin A and not B; an empty setting yields one empty name, which the loop
            // skips.
            string[] presetNames = presetsList.Split(';');
            string[] presetLabels = labelsList.Split(';');
            string[] presetIcons = iconsList.Split(';');
            string[] presetCategories = categoriesList.Split(';');
            string[] presetPins = pinnedList.Split(';');

            if (presetNames.Length == 0)
            {
                return "Default";
            }

            // Existing presets are discarded first, so a read replaces the collections rather than
            // merging into them.
            _currentPresetInfo = null;
            _filterPresets.Clear();
            _filterPresetsSorted.Clear();

            for (int idx = 0; idx < presetNames.Length; idx++)
            {
                bool isPreset;
                // An entry missing from one of the other lists is read as null. An entry that is
                // not "True" or "False" parses as
                // false.
                bool.TryParse(EntryAt(presetPins, idx), out isPreset);
                if (!string.IsNullOrEmpty(presetNames[idx]))
                {
                    AssetFilter filter = new AssetFilter();
                    // Filter, view and selection are read per preset under its name, apart from
                    // the lists read above.
                    filter.ReadFromSettings(settingsCategory, presetNames[idx]);

                    ViewSettings view = new ViewSettings();
                    view.ReadFromSettings(settingsCategory, presetNames[idx]);

                    ViewFilterPresetInfo preset = new ViewFilterPresetInfo(presetNames[idx], filter, view, null, DbRecord.InvalidId, EntryAt(presetLabels, idx), EntryAt(presetIcons, idx), EntryAt(presetCategories, idx), isPreset);
                    preset.ReadSelectionFromSettings(settingsCategory);
                    // A name listed twice makes Dictionary.Add throw on the second occurrence.
                    _filterPresets.Add(presetNames[idx], preset);
                    _filterPresetsSorted.Add(preset);
                }
            }

            // Returns the name to activate, "Default" when none was stored; the current preset
            // stays null until the caller sets it.
            return _settings.ReadSettingString(settingsCategory, "ActiveFilterPreset", "Default");
        }

        public void SaveToSettings(string settingsCategory, MediaLibraryModel libModel)
        {
            TracelnSettings("SaveToSettings()");

            if (_currentPresetInfo == null)
            {
                TracelnSettings("  no current preset");
                return;
            }

            // The model's live view, filter and selection are captured into the current preset
            // first, so they are written with the rest.
            SaveCurrentViewAndFilterToPreset(_currentPresetInfo.Name, libModel);
            SaveCurrentSelectionToPreset(_currentPresetInfo.Name, libModel);

            // just for now: sanity check that _filterPresets and _filterPresetsSorted are balanced and don't have any rogue extras
            foreach (ViewFilterPresetInfo pinfo in _filterPresets.Values)
            {
                if (!_filterPresetsSorted.Contains(pinfo))
                {
                    TracelnSettings(string.Format("  _filterPresets ({0}) not in _filterPresetsSorted!", pinfo.Name));
                }
            }

            // Names are written in list order; the label, icon, category and pin lists from
            // SaveLabelsToSettings use the same order, which ReadFromSettings relies on to pair
            // them by index.
            string presetsList = string.Join(";", new List<ViewFilterPresetInfo>(_filterPresetsSorted).ConvertAll<string>(delegate(ViewFilterPresetInfo preset) { return preset.Name; }).ToArray());
            _settings.WriteSettingString(settingsCategory, "FilterPresets2", presetsList);

            // Only presets marked dirty are written; see SavePresetToSettings.
            foreach (var f in _filterPresets)
            {
                SavePresetToSettings(f.Value, settingsCategory);
            }

            SaveActiveFilterPresetToSettings(settingsCategory);
        }

        public void SaveLabelsToSettings(string settingsCategory)
        {
            TracelnSettings("SaveLabelsToSettings()");

            if (_currentPresetInfo == null)
            {
                TracelnSettings("  no current preset");
                return;
            }

            // Null labels join as empty entries, so positions stay aligned with the names list.
            string labelsList = string.Join(";", new List<ViewFilterPresetInfo>(_filterPresetsSorted).ConvertAll<string>(delegate(ViewFilterPresetInfo preset) { return preset.Label; }).ToArray());
            _settings.WriteSettingString(settingsCategory, "FilterPresetLabels", labelsList);

            string iconsList = string.Join(";", new List<ViewFilterPresetInfo>(_filterPresetsSorted).ConvertAll<string>(delegate(ViewFilterPresetInfo preset) { return preset.IconGeometryResourceKey; }).ToArray());
            // The settings refuse an empty string (a single preset without an icon): a separator
            // alone reads back as that preset's empty icon.
            _settings.WriteSettingString(settingsCategory, "FilterPresetIcons", iconsList.Length > 0 ? iconsList : ";");

            string presetCategories = string.Join(";", new List<ViewFilterPresetInfo>(_filterPresetsSorted).ConvertAll<string>(delegate(ViewFilterPresetInfo preset) { return preset.Category; }).ToArray());
            _settings.WriteSettingString(settingsCategory, "FilterPresetCategories", presetCategories);

            // Pins are written as "True" or "False", which bool.TryParse reads back on load.
            string pinnedList = string.Join(";", new List<ViewFilterPresetInfo>(_filterPresetsSorted).ConvertAll<string>(delegate(ViewFilterPresetInfo preset) { return preset.IsTabPinned.ToString(); }).ToArray());
            _settings.WriteSettingString(settingsCategory, "FilterPresetPins", pinnedList);
        }

        public void SaveCurrentViewAndFilterToPreset(string presetName, MediaLibraryModel libModel)
        {
            // An empty name falls back to the "Default" preset.
            if (string.IsNullOrEmpty(presetName))
            {
                presetName = "Default";
            }

            // store a copy: we don't want the preset's actual filter to reference the model's actual filter
            AssetFilter filter = new AssetFilter();
            filter.CopyFrom(libModel.CurrentViewFilter);

            // Captures display style, display options, sort key and order, and group key and order
            // from the model.
            ViewSettings view = new ViewSettings(
                libModel.ItemDisplay,
                libModel.ItemDisplayOptions,
                libModel.SortKey,
                libModel.SortOrder,
                libModel.GroupKey,
                libModel.GroupOrder
            );

            SaveViewAndFilterToPreset(presetName, view, filter);
        }

        void SaveViewAndFilterToPreset(string presetName, ViewSettings view, IAssetFilter filter)
        {
            ViewFilterPresetInfo preset = null;
            // An unknown name creates a preset with no selection, appended to the end of the list;
            // a known preset keeps its selection and position, and only its filter and view are
            // replaced.
            if (!_filterPresets.TryGetValue(presetName, out preset))
            {
                preset = new ViewFilterPresetInfo(presetName, filter, view, null, DbRecord.InvalidId, null, null, null, false);
                _filterPresets.Add(presetName, preset);
                _filterPresetsSorted.Add(preset);
            }
            else
            {
                preset.Filter = filter;
                preset.View = view;
            }
        }

        public void SaveCurrentSelectionToPreset(string presetName, MediaLibraryModel libModel)
        {
            if (string.IsNullOrEmpty(presetName))
            {
                presetName = "Default";
            }

            ViewFilterPresetInfo preset = null;
            if (!_filterPresets.TryGetValue(presetName, out preset))
            {
                // The selected records are copied into a new list, so later model changes do not
                // alter the stored selection; a preset created here has no filter or view yet.
                preset = new ViewFilterPresetInfo(presetName, null, null, new List<uint>(libModel.SelectedRecords), libModel.SelectionModel.ActiveItem, null, null, null, false);
                _filterPresets.Add(presetName, preset);
                _filterPresetsSorted.Add(preset);
            }
            else
            {
                preset.Selection = new List<uint>(libModel.SelectedRecords);
                preset.ActiveItem = libModel.SelectionModel.ActiveItem;
            }
        }

        void SavePresetToSettings(ViewFilterPresetInfo preset, string settingsCategory)
        {
            // save the preset to the eventual save location
            if (preset.IsDirty)
            {
                // After writing, the preset is marked clean, so later saves skip it until it
                // changes again.
                preset.WriteToSettings(settingsCategory);
                preset.MarkClean();
            }
        }

        public void SaveActiveFilterPresetToSettings(string settingsCategory)
        {
            // Needs a current preset; ReadFromSettings returns this name on the next load.
            _settings.WriteSettingString(settingsCategory, "ActiveFilterPreset", _currentPresetInfo.Name);
        }

        internal void SaveCurrentPresetToSettings(string settingsCategory, MediaLibraryModel libModel)
        {
            // Stores the current preset's view and filter, not its selection, and writes it only
            // if dirty.
            SaveCurrentViewAndFilterToPreset(_currentPresetInfo.Name, libModel);
            SavePresetToSettings(_currentPresetInfo, settingsCategory);
        }

        #endregion

        #region preset switching

        public void SwitchToPreset(string presetName, MediaLibraryModel libModel, out bool presetChanged, out bool haveTargetPreset)
        {
            // A null current preset counts as a change. This method never sets CurrentPreset
            // itself; the out values tell the caller what to apply.
            presetChanged = (_currentPresetInfo == null) || (presetName != _currentPresetInfo.Name);
            // Taken before any saving, so it reports whether the target existed on entry even when
            // it is created below.
            haveTargetPreset = PresetExists(presetName);

            if (presetChanged)
            {
                if (_currentPresetInfo != null)
                {
                    // make sure our stored presets reflect the current model settings
                    SaveCurrentViewAndFilterToPreset(_currentPresetInfo.Name, libModel);
                    SaveCurrentSelectionToPreset(_currentPresetInfo.Name, libModel);
                }

                if (!haveTargetPreset)
                {
                    // A missing target is created from the model's current state, so switching to
                    // a new name clones the view now shown.
                    SaveCurrentViewAndFilterToPreset(presetName, libModel);
                    SaveCurrentSelectionToPreset(presetName, libModel);
                }
            }
        }

        // query
        public bool PresetExists(string presetName)
        {
            if (string.IsNullOrEmpty(presetName))
            {
                return false;
            }

            return _filterPresets.ContainsKey(presetName);
        }

        public ViewFilterPresetInfo PresetByName(string presetName)
        {
            ViewFilterPresetInfo preset;
            // Unlike PresetExists, this does no empty check, so a null name makes TryGetValue
            // throw.
            if (_filterPresets.TryGetValue(presetName, out preset))
            {
                return preset;
            }

            return null;
        }

        public string AdjacentPreset(bool next)
        {
            if (_filterPresetsSorted == null || _filterPresetsSorted.Count == 0)
            {
                return null;
            }

            string presetName = "";
            // With no current preset, next picks the first preset and previous picks the last.
            if (_currentPresetInfo == null)
            {
                if (next)
                {
                    presetName = _filterPresetsSorted[0].Name;
                }
                else
                {
                    presetName = _filterPresetsSorted[_filterPresetsSorted.Count - 1].Name;
                }
            }
            else
            {
                // Example with four presets and the current one at index 3: next gives 4, past the
                // end, so null is returned; previous gives index 2.
                int currentIndex = _filterPresetsSorted.IndexOf(_currentPresetInfo);
                int newIndex = currentIndex + (next ? 1 : -1);
                if (newIndex < 0 || newIndex > (_filterPresetsSorted.Count - 1))
                {
                    // the current preset is either the first or the last slot in the list
                    // do not wrap the preset UI control
                    // we will just redisplay the current preset
                    return null;
                }

                presetName = _filterPresetsSorted[newIndex].Name;
            }

            return presetName;
        }

        #endregion

        #region preset management

        // add
        public void AddPreset(string presetName, MediaLibraryModel libModel)
        {
            // Existing names are left as they are; an empty name fails PresetExists and is then
            // saved into "Default".
            if (PresetExists(presetName))
            {
                return;
            }

            SaveCurrentViewAndFilterToPreset(presetName, libModel);
            SaveCurrentSelectionToPreset(presetName, libModel);
        }

        // delete
        public bool DeletePreset(string presetName, out string newCurrentPreset)
        {
            newCurrentPreset = null;
            ViewFilterPresetInfo preset;
            if (!_filterPresets.TryGetValue(presetName, out preset))
            {
                return false;
            }

            // note: this is possibly an invalid thing to do... but our UI disabled the delete button whenever this is true,
            // meaning that if the user is seeing this then the above tryGetValue() must have succeeded anyway...
            if (_filterPresetsSorted.Count == 1)
            {
                return false;
            }

            int iPresetToDelete = _filterPresetsSorted.IndexOf(preset);
            // The preset before the deleted one becomes the replacement, or the new first one when
            // index 0 is deleted. E.g. in [A,B,C,D], deleting C (index 2) picks B at index 1, and
            // deleting A (index 0) picks B, now at index 0.
            int newCurrent = System.Math.Max(iPresetToDelete - 1, 0);
            _filterPresetsSorted.RemoveAt(iPresetToDelete);

            // see if we are about to remove the current preset from the UI
            if (_currentPresetInfo == preset)
            {
                // When a preset other than the current one is deleted, newCurrentPreset stays
                // null.
                newCurrentPreset = _filterPresetsSorted[newCurrent].Name;
            }

            // Only the in-memory collections change; the saved names list drops this preset at the
            // next SaveToSettings.
            _filterPresets.Remove(presetName);
            return true;
        }

        public string FindPresetByLabel(string presetLabel)
        {
            // Searched in dictionary enumeration order; with duplicate labels the first match
            // found wins, and null is returned when none match.
            foreach (var item in _filterPresets.Values)
            {
                if (item.Label == presetLabel)
                {
                    return item.Name;
                }
            }

            return null;
        }

        #endregion
    }
}
