using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Editors.SoundstageEditor
{
    /// <summary>
    /// One of the soundstage editor's selectors: the elements of the provider's category at Index
    /// and the one selected among them, which is the provider's current selection there. The next
    /// view's elements depend on this selection, so a new selection reloads the next view.
    /// </summary>
    public class CategoryView : INotifyPropertyChanged
    {
        private readonly CategoryView _next;
        private ISoundstageProvider _provider;
        private IList<ISoundstageElementDescription> _items = new List<ISoundstageElementDescription>();
        private ISoundstageElementDescription _selectedItem;
        private string _rememberedName;

        public CategoryView(int index, CategoryView next)
        {
            Index = index;
            _next = next;
        }

        public event EventHandler SelectedItemChanging;
        public event EventHandler SelectedItemChanged;
        public event PropertyChangedEventHandler PropertyChanged;

        public int Index { get; private set; }

        /// <summary>
        /// The provider's category name; null when the provider has fewer categories.
        /// </summary>
        public string CategoryName
        {
            get
            {
                IList<ISoundstageElementDescription> names = _provider == null ? null : _provider.CategoryNames;
                return names != null && names.Count > Index ? names[Index].Name : null;
            }
        }

        public ISoundstageProvider Provider
        {
            set
            {
                _provider = value;
                LoadItemsAndResetSelection();
            }
        }

        public IList<ISoundstageElementDescription> Items
        {
            get { return _items; }
        }

        /// <summary>
        /// A new selection becomes the provider's, and the next view reloads its elements.
        /// </summary>
        public ISoundstageElementDescription SelectedItem
        {
            get { return _selectedItem; }
            set
            {
                if (_selectedItem == value) return;
                if (SelectedItemChanging != null) SelectedItemChanging(this, EventArgs.Empty);

                _selectedItem = value;
                if (value != null) _provider.SetCurrentSelection(CategoryName, value.Name);
                OnPropertyChanged("SelectedItem");

                if (SelectedItemChanged != null) SelectedItemChanged(this, EventArgs.Empty);
                if (_next != null)
                {
                    _next.LoadItemsAndResetSelection();
                    _next.ValidateSelection();
                }
            }
        }

        /// <summary>
        /// Reads the elements again; the selection is the provider's current one among them, if any.
        /// </summary>
        public void LoadItemsAndResetSelection()
        {
            string name = CategoryName;
            _items = (name == null ? null : _provider.GetCategoryList(name)) ?? new List<ISoundstageElementDescription>();
            string current = name == null ? null : _provider.GetCurrentSelection(name);
            _selectedItem = _items.FirstOrDefault(item => item.Name == current);
            OnPropertyChanged("Items");
            OnPropertyChanged("SelectedItem");
        }

        /// <summary>
        /// Without a selection among the elements, the first one is selected.
        /// </summary>
        public void ValidateSelection()
        {
            if (_selectedItem == null && _items.Count > 0)
            {
                SelectedItem = _items[0];
            }
        }

        public void RememberSelection()
        {
            _rememberedName = _selectedItem == null ? null : _selectedItem.Name;
        }

        /// <summary>
        /// Selects the element of the remembered name again, if it is still there.
        /// </summary>
        public void TryRestoreSelection()
        {
            ISoundstageElementDescription item = _items.FirstOrDefault(i => i.Name == _rememberedName);
            if (item != null)
            {
                SelectedItem = item;
            }
        }

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
