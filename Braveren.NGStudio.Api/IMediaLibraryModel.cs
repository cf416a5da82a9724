using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Model of the media library: the records in view, their selection, the view options and
    /// filters, and the actions that the item menus offer.
    /// </summary>
    public interface IMediaLibraryModel : ICommandEnabledModel
    {
        event EventHandler<BrowserSelectionChangedEventArgs> BrowserSelectionChanged;
        event EventHandler<BrowserItemExecuteEventArgs> BrowserItemExecute;
        event EventHandler<BrowserItemTappedEventArgs> BrowserItemTapped;
        event EventHandler<BrowserSelectionChangedEventArgs> SelectionChangeEnded;
        event EventHandler<AssetDbChangedEventArgs> RecordChanged;
        event EventHandler<BrowserItemEventArgs> DragStarted;
        event Action<List<uint>> LibraryItemUnlocked;

        AssetTypeSet AllAssetTypes { get; }
        AssetTypeSet AllPreviewableAssetTypes { get; }
        AssetTypeSet AllMediaAssetTypes { get; }
        AssetTypeSet ProjectAssetTypes { get; }
        AssetTypeSet ProjectBundlesAssetTypes { get; }
        AssetTypeSet FileAssetTypes { get; }

        WrappedBraverenObservableCollection<uint> AssetRecordView { get; }
        bool IsLibraryInitialized { get; }
        bool IsActive { get; set; }
        bool HasActiveLibraryModelChanged { get; }
        bool IsUpdateViewEnabled { get; set; }
        bool UpdateDbViewImmediate();
        string SettingsCategory { get; set; }
        bool UseStoredSettings { get; set; }
        void SaveOptions(LibraryOptionsBlock optionsBlock);
        IPixieHelper IsFeatureEnabled { get; }

        ItemDisplayStyle ItemDisplay { get; set; }
        ThumbnailOptions ThumbnailOptions { get; set; }
        ItemDisplayOptions ItemDisplayOptions { get; set; }
        double TextItemDisplaySize { get; }
        double ItemDisplaySize { get; set; }
        double ItemDisplayMinSize { get; }
        double ItemDisplayMaxSize { get; }
        bool IsZooming { get; set; }
        BrowserColumnList Columns { get; set; }

        BrowserSortKey SortKey { get; set; }
        ListSortDirection SortOrder { get; set; }
        BrowserSortKey GroupKey { get; set; }
        ListSortDirection GroupOrder { get; set; }
        IList<BrowserSortKey> AvailableColumnSortKeys { get; }

        SelectionModel<uint> SelectionModel { get; }
        IList<uint> SelectedRecords { get; set; }
        IList<IDbObject> SelectedDbObjects { get; set; }
        bool AreSelectedItemsUserOwned { get; }
        void SingleSelect(uint recordId);
        uint HoverRecord { get; set; }
        bool DisableHoverRecord { set; }

        bool IsItemPlayable(IDbObject dbObject);
        bool IsItemPreviewable(IDbObject dbObject);
        bool IsItemPlayEnabled { get; set; }
        bool IsItemEditable(IDbObject dbObject, string hint = null);
        void TriggerBrowserItemExecute(uint recordId);

        ItemAction RegisterItemAction(AssetTypeSet assetTypes, object tag, string label, ItemActionCallback actionCallback, double position);
        ItemAction RegisterItemAction(AssetTypeSet assetTypes, object tag, string label, ItemActionCallback actionCallback, double position, ItemActionOptions options);
        ItemAction RegisterItemAction(AssetTypeSet assetTypes, object tag, string label, ItemActionCallback actionCallback, double position, ItemActionOptions options, ItemActionFlags flags);
        void RegisterSeparatorAction(AssetTypeSet assetTypes, double position);
        void RegisterSeparatorAction(AssetTypeSet assetTypes, double position, ItemActionOptions options);
        ItemAction RegisterDynamicItemAction(AssetTypeSet assetTypes, object tag, string label, CreateItemActionsCallback createActionsCallback, double position);
        ItemAction RegisterDynamicItemAction(AssetTypeSet assetTypes, object tag, string label, CreateItemActionsCallback createActionsCallback, double position, ItemActionOptions options);
        ItemAction RegisterDynamicItemAction(AssetTypeSet assetTypes, object tag, string label, CreateItemActionsCallback createActionsCallback, double position, ItemActionOptions options, ItemActionFlags flags);
        void UnregisterSeparatorAction(double position);
        void UnregisterItemAction(CreateItemActionsCallback callback);
        void UnregisterItemAction(ItemActionCallback callback);
        ReadOnlyCollection<ItemAction> GetRegisteredActions(uint recordId);
        ReadOnlyCollection<ItemAction> GetRegisteredUniversalActions();

        void RegisterCustomFilter(CustomFilterDescription filter);
        ReadOnlyCollection<CustomFilterDescription> CustomFilters { get; }
        IAssetFilter CurrentViewFilter { get; }
        IViewFilterPresetInfo CurrentViewFilterPreset { get; }
        string CurrentViewFilterPresetLabel { get; }
        void SetCurrentViewFilterPreset(string label, string categoryIcon);
        void SetCurrentViewFilterPreset(string label, string categoryIcon, string category);
        string FindPresetByLabel(string presetLabel);
        void SwitchViewFilterPreset(string presetName);
        void SwitchViewFilterPreset(bool bForward);
        void DeleteViewFilterPreset(string presetName);
        bool CanShowScenesFromSelection { get; set; }
        bool IsScenesViewActive { get; set; }

        bool IsMediaUsed(DbRecord record);
        void RefreshUsedMedia(IMediaContainer usedMediaContainer);
        void CommitRecord(uint recordId);
        IDbObject GetDbObject(uint recordId);
        bool GetSubRecordClipInOut(DbSubRecord subRecord, out MTime clipIn, out MTime clipOut);
        void ApplyRatingToSelectedItems(int rating);
        void AddTagsToSelectedItems(string systemTagClassId, IList<string> tags);
        void AddTagsToSelectedItems(IList<string> tags);
        void RemoveTagsFromSelectedItems(IList<string> tags);
        void RemoveTagsFromSelectedItems(string systemTagClassId, IList<string> tags);
        void ExecuteChangeCaption(uint recordId);
    }
}
