using System;
using System.Collections.Generic;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Called when an item action is executed.
    /// </summary>
    public delegate void ItemActionCallback(IDbObject dbObject, object tag, IMediaLibraryModel libraryModel);

    /// <summary>
    /// Called when missing media has been relinked.
    /// </summary>
    public delegate void RelinkMissingMediaEventHandler(IList<uint> changedIds);

    /// <summary>
    /// The flags of an item action.
    /// </summary>
    [Flags]
    public enum ItemActionFlags
    {
        /// <summary>
        /// Bit flags combined with OR; test one bit with bitwise AND.
        /// </summary>
        None                    = 0x0000,
        IsSeparator             = 0x0001,
        IsEnabled               = 0x0002,
        IsChecked               = 0x0004,
        IsAvailableInScenesView = 0x0008,
        Preview                 = 0x0010,
        ShowInExplorer          = 0x0020,
        EditCaption             = 0x0040,
        OpenInCorrections       = 0x0080,
        ApplyTag                = 0x0100,
        ApplyRaiting            = 0x0200,
        AddToCorrections        = 0x0400,
        BurnDisk                = 0x0800,
        UploadTo                = 0x1000,
        DeleteSelected          = 0x2000,
        DisplayInformation      = 0x4000,
        RelinkMedia             = 0x8000,
        /// <summary>
        /// NotUsedMediaItems = 0x8000 | 0x4000 | 0x2000 | 0x0040 = 0xE040.
        /// </summary>
        NotUsedMediaItems       = RelinkMedia | DisplayInformation | DeleteSelected | EditCaption,
        ActionNeedsOnline       = NotUsedMediaItems,
        Default                 = 0x20000,
        More                    = 0x40000,
        Primary                 = 0x80000
    }

    /// <summary>
    /// The options of an item action.
    /// </summary>
    [Flags]
    public enum ItemActionOptions
    {
        None        = 0x0,
        /// <summary>
        /// IsGlobal marks an action that applies globally.
        /// </summary>
        IsGlobal    = 0x1,
        Private     = 0x2       // kept in the list shared by every library model
    }

    /// <summary>
    /// The display options of an item.
    /// </summary>
    [Flags]
    public enum ItemDisplayOptions
    {
        None        = 0x00,
        HideOffline = 0x01,
        Caption     = 0x02,
        Filename    = 0x04,
        Favourites  = 0x08,
        ContextNavigation = 0x10,
        /// <summary>
        /// Plain is the high bit 0x80 and stays apart from the text options.
        /// </summary>
        Plain       = 0x80
    }

    /// <summary>
    /// The display styles of an item.
    /// </summary>
    public enum ItemDisplayStyle
    {
        /// <summary>
        /// Unset means no style chosen yet.
        /// </summary>
        Unset,
        Thumbnail,
        Text,
        SquareThumbnail,
        EffectThumbnail,
        Video,
        TV,
        Classic,
        HighDensity,
        HorizontalNavigate,
        Waveform
    }

    /// <summary>
    /// How a keyword is matched.
    /// </summary>
    public enum KeywordMatchMode
    {
        /// <summary>
        /// Partial matches anywhere, Exact the whole keyword, StartsWith a prefix.
        /// </summary>
        Partial,
        Exact,
        StartsWith
    }

    /// <summary>
    /// The blocks of the library options.
    /// </summary>
    [Flags]
    public enum LibraryOptionsBlock
    {
        None            = 0x00,
        CurrentPreset   = 0x01,
        PresetLabels    = 0x02,
        AllPresets      = 0x04,
        ItemToolStates  = 0x08,
        Columns         = 0x10,
        ThumbnailsView  = 0x20,
        /// <summary>
        /// All is 0xFF and also covers bits that no block uses yet.
        /// </summary>
        All             = 0xFF
    }

    /// <summary>
    /// How a rating is compared.
    /// </summary>
    public enum RatingMode
    {
        /// <summary>
        /// Comparison applied against the chosen rating value.
        /// </summary>
        LessOrEqual,
        Equal,
        GreaterOrEqual
    }

    /// <summary>
    /// The qualifiers of a search.
    /// </summary>
    [Flags]
    public enum SearchQualifierFlags
    {
        /// <summary>
        /// Field qualifiers and match modifiers share one flags value.
        /// </summary>
        None            = 0x0000,
        FileName        = 0x0001,
        FolderName      = 0x0002,
        Tag             = 0x0004,
        Collection      = 0x0008,
        Rating          = 0x0010,
        EffectGroup     = 0x0020,
        FileExtension   = 0x0040,
        Exact           = 0x0080,
        StartsWith      = 0x0100,
        SysCollection   = 0x0200,
        /// <summary>
        /// Hidden sits in the top bit 0x8000, well above the others.
        /// </summary>
        Hidden          = 0x8000
    }

    /// <summary>
    /// The elements shown on a thumbnail.
    /// </summary>
    [Flags]
    public enum ThumbnailOptions
    {
        /// <summary>
        /// No None member; zero means no elements shown.
        /// </summary>
        Rating          = 0x01,
        Tags            = 0x02,
        Collections     = 0x04,
        Infoicon        = 0x08,
        Corrections     = 0x10,
        Stereoscopic    = 0x20,
        Shortcut        = 0x40,
        Checkmark       = 0x80,
        /// <summary>
        /// All is 0xFF, all eight element bits.
        /// </summary>
        All             = 0xFF
    }
}
