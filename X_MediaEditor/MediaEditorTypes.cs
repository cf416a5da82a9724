using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Media.Imaging;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace MediaEditor
{
    /// <summary>
    /// The media editor's model, as the studio publishes it.
    /// </summary>
    public interface IMediaEditorModel
    {
    }

    /// <summary>
    /// A sub-editor of the media editor (image corrections, pan and zoom, audio/video): what the
    /// media editor's model and view ask of the current one. Nested in the media editor's model,
    /// it is handed that editor's command sequence.
    /// </summary>
    public interface IMediaEditorSubEditorModel : IModel, ICommandSequenceHolder
    {
        event Action<object> ViewModeChanged;

        ISource Source { get; }
        IDbObject CurrentAsset { get; }
        string Caption { get; set; }
        bool IsDirty { get; }
        bool AllowZooming { get; }
        bool IsEffectEditorMode { set; }
        bool IsTransitionInMode { set; }
        bool IsTransitionOutMode { set; }
        int SelectedEffectIdx { get; set; }
        FxStackEffectsCollection FxEffects { get; }
        IPanZoomModel M_PanZoomModel { get; }
        StateModelCommand FullscreenCommand { get; }
        StateModelCommand RotateLeftCommand { get; }
        StateModelCommand RotateRightCommand { get; }

        void SetAsset(IDbObject dbObject);
        void SetAssetID(Guid DBMainGuid, int[] DBSubPath);
        void SetDocument(IDocument doc, ID objectID, bool bCloseDocumentOnExit);
        void SetParentTrack(ITrack track);
        void SetParentSequence(ISequence Sequence);
        void SetInitialViewPos(MTime pos);
        void SetClip(IBaseClip clip);
        void ApplyStaticCorrections(IBaseClip clip);
        void RebuildFxStack();
        void RebuildEffectEditor();
        bool SaveDocument();
        bool SaveDocumentVariation();
    }

    /// <summary>
    /// The view of a sub-editor, as the media editor's view asks it.
    /// </summary>
    public interface IMediaEditorSubEditorView
    {
        string HelpTopic { get; }
        string HelpCaption { get; }
        void KeyActivity(object sender, System.Windows.Input.KeyEventArgs e);
    }

    /// <summary>
    /// The parameters of the pan and zoom formatter, in this order.
    /// </summary>
    public enum PZParam
    {
        zoom = 0,
        x = 1,
        y = 2
    }

    /// <summary>
    /// Zoom and position of the pan and zoom formatter at one time.
    /// </summary>
    public struct PZParameter
    {
        public double zoom;
        public double x;
        public double y;

        public PZParameter(double zoom, double x, double y)
        {
            this.zoom = zoom;
            this.x = x;
            this.y = y;
        }
    }

    /// <summary>
    /// The effects of one list of the effect stack. An item asks for its effect to be edited
    /// through OnEditEffect.
    /// </summary>
    public class FxStackEffectsCollection : ObservableCollection<FxStackEffectItem>
    {
        public event Action<int> EditEffect;

        public void OnEditEffect(int index)
        {
            if (EditEffect != null)
                EditEffect(index);
        }

        /// <summary>
        /// The position of the item of the effect object, -1 when none is.
        /// </summary>
        public int GetEffectIndex(ID objectId)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ObjectID != null && this[i].ObjectID.Equals(objectId))
                    return i;
            }
            return -1;
        }

        public bool GetEffectIDIdx(int index, out OperatorId id, out int pos, out EffectUsage usage, out SourceCategories category)
        {
            if (index < 0 || index >= Count)
            {
                id = OperatorId.Empty;
                pos = -1;
                usage = EffectUsage.Effect;
                category = SourceCategories.None;
                return false;
            }
            return GetEffectIDIdx(this[index], out id, out pos, out usage, out category);
        }

        /// <summary>
        /// The item's operator, which of the items of that operator (and list and category) it
        /// is, counted from 0 from the list's end (the engine's order where the list holds the
        /// effects last first), and its list and category; false when the item is not here.
        /// </summary>
        public bool GetEffectIDIdx(FxStackEffectItem item, out OperatorId id, out int pos, out EffectUsage usage, out SourceCategories category)
        {
            id = item.EffectId;
            usage = item.Usage;
            category = item.Category;
            pos = 0;
            for (int i = Count - 1; i >= 0; i--)
            {
                FxStackEffectItem other = this[i];
                if (other == item)
                    return true;
                if (other.EffectId == id && other.Usage == usage && other.Category == category)
                    pos++;
            }
            pos = -1;
            return false;
        }
    }

    /// <summary>
    /// One category of the effect library: selecting it filters the library on its effect
    /// group path. It may hold sub-categories, one of which can be selected.
    /// </summary>
    public class EffectCategory : INotifyPropertyChanged
    {
        private EffectCategory _selectedSubCategory;

        public EffectCategory(string name, string path, string description, string displayName, uint assetType, System.Windows.Input.ICommand command)
        {
            Name = name;
            Path = path;
            Description = description;
            DisplayName = displayName;
            AssetType = assetType;
            Command = command;
        }

        public string Name { get; private set; }
        public string Path { get; private set; }
        public string Description { get; private set; }
        public string DisplayName { get; private set; }
        public uint AssetType { get; private set; }
        public System.Windows.Input.ICommand Command { get; private set; }

        public EffectCategory SelectedSubCategory
        {
            get { return _selectedSubCategory; }
            set
            {
                _selectedSubCategory = value;
                OnPropertyChanged("SelectedSubCategory");
                OnPropertyChanged("IsSubCategorySelected");
            }
        }

        public bool IsSubCategorySelected { get { return _selectedSubCategory != null; } }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }

    /// <summary>
    /// The categories of the effect library, built from a category list of the resources: each
    /// entry an ArrayList of name, description and (optionally) effect group path.
    /// </summary>
    public class FxCategoriesCollection : ObservableCollection<EffectCategory>
    {
        private EffectCategory _selectedSubCategory;

        public uint AssetType { get; private set; }
        public System.Windows.Input.ICommand Command { get; private set; }

        public EffectCategory SelectedSubCategory
        {
            get { return _selectedSubCategory; }
            private set
            {
                _selectedSubCategory = value;
                OnPropertyChanged(new PropertyChangedEventArgs("SelectedSubCategory"));
            }
        }

        /// <summary>
        /// Selects the category of the name; selecting the selected one again clears the
        /// selection.
        /// </summary>
        public void ToggleSubCategory(string name)
        {
            if (_selectedSubCategory != null && _selectedSubCategory.Name == name)
            {
                SelectedSubCategory = null;
                return;
            }
            EffectCategory found = null;
            foreach (EffectCategory category in this)
            {
                if (category.Name == name)
                    found = category;
            }
            SelectedSubCategory = found;
        }

        public static FxCategoriesCollection GetCategories(DbEffectTypeFlags flags, uint assetType, System.Windows.Input.ICommand selectCommand, ArrayList categories, ArrayList addOns)
        {
            FxCategoriesCollection collection = new FxCategoriesCollection { AssetType = assetType, Command = selectCommand };
            AddEntries(collection, categories);
            AddEntries(collection, addOns);
            return collection;
        }

        private static void AddEntries(FxCategoriesCollection collection, ArrayList entries)
        {
            if (entries == null)
                return;
            foreach (object o in entries)
            {
                ArrayList entry = o as ArrayList;
                if (entry == null || entry.Count == 0)
                    continue;
                string name = entry[0] as string;
                string description = entry.Count > 1 ? entry[1] as string : null;
                string path = entry.Count > 2 ? entry[2] as string : name;
                collection.Add(new EffectCategory(name, path, description, name, collection.AssetType, collection.Command));
            }
        }

        /// <summary>
        /// The category of the user's effect compositions: name [0], path [1], display name [2]
        /// and description [3] of the entry.
        /// </summary>
        public void AddMyEffectCompositionsCategory(ArrayList entry)
        {
            if (entry == null || entry.Count == 0)
                return;
            string name = entry[0] as string;
            Add(new EffectCategory(name, entry.Count > 1 ? entry[1] as string : name, entry.Count > 3 ? entry[3] as string : null,
                entry.Count > 2 ? entry[2] as string : name, AssetDbHelper.GetTypeId(Braveren.NGStudio.EditorComponents.Util.EffectCompositionModel.AssetTypeString), Command));
        }

        public static void AddExpandCategory(string name, string path, string description, string displayName, Collection<EffectCategory> categories)
        {
            if (categories == null)
                return;
            FxCategoriesCollection collection = categories as FxCategoriesCollection;
            categories.Add(new EffectCategory(name, path, description, displayName,
                collection == null ? 0 : collection.AssetType, collection == null ? null : collection.Command));
        }
    }

    /// <summary>
    /// The three values of an equalizer band (frequency, Q and gain) shown as one property.
    /// </summary>
    public class EqBandValueProperty : Braveren.AppFramework.ValuePropertyBag
    {
        public EqBandValueProperty(string id, string name, Braveren.AppFramework.ValuePropertyBase freq, Braveren.AppFramework.ValuePropertyBase q, Braveren.AppFramework.ValuePropertyBase gain)
            : base(name)
        {
            ID = id;
            ValueFreq = freq;
            ValueQ = q;
            ValueGain = gain;
            Add(freq);
            Add(q);
            Add(gain);
        }

        public Braveren.AppFramework.ValuePropertyBase ValueFreq { get; private set; }
        public Braveren.AppFramework.ValuePropertyBase ValueQ { get; private set; }
        public Braveren.AppFramework.ValuePropertyBase ValueGain { get; private set; }
    }
}
