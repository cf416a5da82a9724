using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// One tab (preset) of the media library: its filter, its view settings, and the selection and
    /// active item it had. A preset is dirty from its creation and after every change, until
    /// MarkClean; WriteToSettings stores it under its name in the given settings category.
    /// </summary>
    public class ViewFilterPresetInfo : IViewFilterPresetInfo
    {
        private IAssetFilter _filter;
        private ViewSettings _view;
        private List<uint> _selection;
        private uint _activeItem;
        private string _label;
        private bool _isTabPinned;

        public ViewFilterPresetInfo(string name, IAssetFilter filter, ViewSettings view, List<uint> selection, uint activeItem,
                                    string label, string iconGeometryResourceKey, string category, bool isTabPinned)
        {
            Name = name;
            _filter = filter;
            _view = view;
            _selection = selection ?? new List<uint>();
            _activeItem = activeItem;
            _label = label;
            IconGeometryResourceKey = iconGeometryResourceKey;
            Category = category;
            _isTabPinned = isTabPinned;
            IsDirty = true;
        }

        public string Name { get; private set; }

        public IAssetFilter Filter
        {
            get { return _filter; }
            set { _filter = value; IsDirty = true; }
        }

        public ViewSettings View
        {
            get { return _view; }
            set { _view = value; IsDirty = true; }
        }

        public List<uint> Selection
        {
            get { return _selection; }
            set { _selection = value ?? new List<uint>(); IsDirty = true; }
        }

        public uint ActiveItem
        {
            get { return _activeItem; }
            set { _activeItem = value; IsDirty = true; }
        }

        public string Label
        {
            get { return _label; }
            set { _label = value; IsDirty = true; }
        }

        public bool IsTabPinned
        {
            get { return _isTabPinned; }
            set { _isTabPinned = value; IsDirty = true; }
        }

        public string IconGeometryResourceKey { get; set; }

        public string Category { get; set; }

        /// <summary>
        /// Where the tab's list was scrolled to; it is not stored in the settings.
        /// </summary>
        public double ScrollPosition { get; set; }

        public bool IsDirty { get; private set; }

        public void MarkClean()
        {
            IsDirty = false;
        }

        public void WriteToSettings(string settingsCategory)
        {
            AssetFilter filter = _filter as AssetFilter;
            if (filter != null)
                filter.WriteToSettings(settingsCategory, Name);
            if (_view != null)
                _view.WriteToSettings(settingsCategory, Name);

            ISettings settings = PublicInterface.Get<ISettings>();
            if (settings == null)
                return;
            DictionaryString dict = new DictionaryString();
            dict.AddList("Selection", _selection);
            dict.AddUInt("ActiveItem", _activeItem);
            settings.WriteSettingString(settingsCategory, Name + "_selection", dict.ToString());
        }

        /// <summary>
        /// A preset that was never stored keeps an empty selection and no active item.
        /// </summary>
        public void ReadSelectionFromSettings(string settingsCategory)
        {
            ISettings settings = PublicInterface.Get<ISettings>();
            if (settings == null)
                return;
            DictionaryString dict = new DictionaryString(settings.ReadSettingString(settingsCategory, Name + "_selection", ""));
            _selection = new List<uint>(dict.GetUIntList("Selection", new List<uint>()));
            _activeItem = dict.GetUInt("ActiveItem", DbRecord.InvalidId);
        }
    }
}
