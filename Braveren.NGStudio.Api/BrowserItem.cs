/*
 * Declares the contracts for items in a media browser and the small tools drawn on them. It
 * includes enums for whether a tool is required, where it sits and how an item plays, and
 * delegates that create tools and item actions. It also declares the item model, backed by a
 * database record and raising events on initialization and record change, and the tool model that
 * takes its state from an item.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.Api
{
    public enum BrowserItemToolOptions
    {
        Optional = 0,
        Required = 1
    }

    /// <summary>
    /// Four corner slots take 0 to 3 and the three inner slots 4 to 6.
    /// </summary>
    public enum BrowserItemToolPlacement
    {
        TopLeft = 0,
        TopRight = 1,
        BottomLeft = 2,
        BottomRight = 3,
        InnerCenter = 4,
        InnerLeft = 5,
        InnerRight = 6
    }

    /// <summary>
    /// None is zero, the default for an item with no play mode set.
    /// </summary>
    public enum BrowserItemPlayMode
    {
        None = 0,
        InPlacePlay = 1,
        WindowPlay = 2,
        WindowPreview = 3
    }

    public delegate IBrowserItemToolModel CreateBrowserItemToolDelegate();

    /// <summary>
    /// Given a database object and an action, returns a list of ItemAction entries.
    /// </summary>
    public delegate List<ItemAction> CreateItemActionsCallback(IDbObject dbObject, ItemAction action);

    /// <summary>
    /// Through IComparable, items can be sorted without a separate comparer.
    /// </summary>
    public interface IBrowserItemModel : IModel, INotifyPropertyChanged, IComparable
    {
        event EventHandler Initialized;
        event EventHandler RecordChanged;

        uint RecordId { get; }
        DbRecord Record { get; }
        IMediaLibraryModel LibraryModel { get; }

        bool IsCurrent { get; }
        bool IsActive { get; }
        bool IsSelected { get; }
        bool IsPlayable { get; }
        bool IsPreviewable { get; }
        bool IsPlaying { get; set; }
        bool IsOffline { get; }
        bool IsScene { get; }
        bool HasScenes { get; }
        bool IsReadOnlyCaption { get; }

        string Caption { get; }
        int Rating { get; }

        void UpdateContentFromDb();
    }

    public interface IBrowserItemToolModel : IModel, INotifyPropertyChanged
    {
        BrowserItemToolPlacement Placement { get; }
        int SlotPosition { get; }
        BrowserItemToolDescription ToolDescription { get; set; }
        bool IsVisible { get; set; }

        /// <summary>
        /// Tools read their state from a browser item here; DetachFromLibrary is a separate call.
        /// </summary>
        void UpdateFromBrowserItemModel(IBrowserItemModel browserItem);
        void DetachFromLibrary();
    }
}
