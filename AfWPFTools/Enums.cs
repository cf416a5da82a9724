/*
 * Defines the named values and bit masks used across the framework's controls, drag and drop,
 * dialogs, layout and media code. Flag-style enums give their members single-bit values, so
 * members combine with | and are tested with &, and some also declare named composites of those
 * bits. Enums without explicit values number their members from 0 in declaration order, so
 * inserting or reordering members changes their numbers.
 */
using System;

namespace Braveren.AppFramework.WPF
{
    public enum ActiveChangedAction
    {
        Loaded,
        Unloaded
    }

    public enum AnimatedWindowAnimationType
    {
        None,
        Fade,
        Flip
    }

    public enum BraverenFontAttributeControlInactiveStateAction
    {
        Hide,
        Disable
    }

    public enum BraverenOverlayPanelOverlayMode
    {
        Automatic,
        Clipping,
        Transparency
    }

    public enum CDialogResult
    {
        None,
        OK,
        Cancel,
        Abort,
        Retry,
        Ignore,
        Yes,
        No,
        CustomResult
    }

    public enum ColorModelEnum
    {
        rgb,
        hsb,
        cmyk,
        lab,
        hex
    }

    public enum CommandState
    {
        Registered,
        Active
    }

    public enum ContainedCollectionChangedAction
    {
        Added,
        AboutToRemove,
        Cleared,
        Reset
    }

    /// <summary>
    /// Members are distinct bits, so they combine with |; for example ShiftKey | ControlKey is 0x3.
    /// PresetFeedbackChild has the same 0x40 value as DragFlags.PresetFeedbackChild.
    /// </summary>
    public enum ControlDropFlags
    {
        None = 0,
        PresetFeedbackChild = 0x40,
        UseElementAdoner = 0x80,
        ShiftKey = 0x1,                 // Shift held while dropping changes the drop
        ControlKey = 0x2                // Control held while dropping changes the drop
    }

    [Flags]
    public enum CornerRadiusValueConverterParam
    {
        TopLeft = 1,
        TopRight = 2,
        BottomLeft = 4,
        BottomRight = 8,
        /// <summary>
        /// Top is 1 | 2 = 3, Bottom is 4 | 8 = 12, Left is 1 | 4 = 5 and Right is 2 | 8 = 10, so a
        /// value of Left covers both left-hand corners.
        /// </summary>
        Top = TopLeft | TopRight,
        Bottom = BottomLeft | BottomRight,
        Left = TopLeft | BottomLeft,
        Right = TopRight | BottomRight
    }

    public enum CustomWindowStyle
    {
        System,
        Theme
    }

    public enum DelayImageLoadOptions
    {
        LoadNew,
        Reload
    }

    [Flags]
    public enum DragFlags
    {
        None = 0,
        Enable = 0x1,
        PresetData = 0x10,
        PresetFeedbackRoot = 0x20,
        PresetFeedbackChild = 0x40,
        RepositionSelf = 0x100,
        CopySelf = 0x200,
        /// <summary>
        /// DefaultPreset is 0x1 | 0x10 | 0x20 = 0x31. Adding RepositionSelf gives 0x131, and adding
        /// CopySelf to that gives 0x331, so each preset contains the one before it.
        /// </summary>
        DefaultPreset = Enable | PresetData | PresetFeedbackRoot,
        DefaultPresetReposSelf = DefaultPreset | RepositionSelf,
        DefaultPresetReposCopySelf = DefaultPresetReposSelf | CopySelf,
        StringListData = 0x1000,        // the drag carries a list of strings (tag names)
        DbObjectListData = 0x2000       // the drag carries a list of asset DB objects
    }

    public enum DropFlags
    {
        None = 0,
        OntoRoot = 0x1,
        OntoChild = 0x100,
        LeftHandChild = 0x1000,
        RightHandChild = 0x2000,
        AboveChild = 0x4000,
        BelowChild = 0x8000,
        /// <summary>
        /// BesideChild is 0x1000 | 0x2000 | 0x4000 | 0x8000 = 0xF000, and Child adds OntoChild for
        /// 0xF100. A test of (flags &amp; Child) != 0 therefore matches a drop onto or beside a
        /// child, but not OntoRoot alone.
        /// </summary>
        BesideChild = LeftHandChild | RightHandChild | AboveChild | BelowChild,
        Child = OntoChild | BesideChild,
        StringListData = 0x10000,       // a drop of a list of strings (tag names)
        ControlKey = 0x20000            // the drop is made with the Control key held
    }

    public enum EditTextControlFlags
    {
        StartEditOnClick = 0x1,
        StartEditOnDoubleClick = 0x2,
        StartEditOnF2 = 0x4,
        StartEditOnEnter = 0x8,
        StartEditOnGotFocus = 0x10,
        SelectAllOnEditStart = 0x100,
        SetCursorToClickPosition = 0x200,
        /// <summary>
        /// Default combines StartEditOnDoubleClick, StartEditOnF2 and SelectAllOnEditStart as 0x2 |
        /// 0x4 | 0x100 = 0x106. The click, Enter, focus and cursor-position bits stay off.
        /// </summary>
        Default = StartEditOnDoubleClick | StartEditOnF2 | SelectAllOnEditStart
    }

    public enum ExtendedTextTrimming
    {
        None,
        CharacterEllipsis,
        WordEllipsis,
        PathEllipsis
    }

    public enum HorizontalHideMode
    {
        None,
        CenterToEdges,
        LeftToRight,
        RightToLeft
    }

    public enum KeyPressType
    {
        Normal,
        Keep,
        Double
    }

    public enum LayoutType
    {
        Default,
        HorizontalStack,
        VerticalStack,
        Wrap,
        Pile,
        RandomPile
    }

    public enum LinkType
    {
        MediaLink,
        MoreInfoLink
    }

    public enum MouseStates
    {
        Pressed,
        Released
    }

    public enum MvExpertLevel
    {
        None,
        Rookie,
        Normal,
        Expert,
        Scripting
    }

    /// <summary>
    /// Values run from MisMatch = 0 to ScriptingMatch = 4 in the order shown, so PerfectMatch (3)
    /// compares greater than PartialMatch (1). IViewFactory.GetRanking returns this type.
    /// </summary>
    public enum MvRanking
    {
        MisMatch,
        PartialMatch,
        GoodMatch,
        PerfectMatch,
        ScriptingMatch
    }

    public enum ParentControlQueryAction
    {
        Create,
        Close
    }

    internal enum PiconGrabberState
    {
        NoMedia,
        Processing,
        ImageReady,
        ImageFailed
    }

    [Flags]
    public enum RootFolderType
    {
        None = 0,
        DesktopFolder = 0x1,
        MyDocuments = 0x2,
        MyComputer = 0x4,
        Network = 0x8,
        SpecialFolder = 0x10
    }

    public enum RotateDirection
    {
        Up,
        Down,
        Left,
        Right
    }

    public enum ScrollState
    {
        None,
        ScrollingStart,
        Scrolling,
        ScrollingEnd,
        ZoomingStart,
        Zooming,
        ZoomingEnd
    }

    public enum ScrubberView
    {
        Base,
        Simple,
        OneSideThumb,
        TwoSideThumb,
        OneSpecialSideThumb
    }

    public enum SelectionAdornerNavigationPoint
    {
        Previous,
        Next,
        Up,
        Down,
        PageUp,
        PageDown,
        First,
        Last,
        TowardVisual,
        MoveItemTo
    }

    public enum SelectionAdornerSelectionMode
    {
        Auto,
        Single,
        Toggle,
        Range,
        AddRange
    }

    [Flags]
    public enum ShellBrowseConfig
    {
        None = 0,
        ShowItem = 0x1,
        ShowFolder = 0x2,
        ShowFileSystemOnly = 0x4,
        ShowStorageFolder = 0x8,
        /// <summary>
        /// AsyncChildFetch sits at bit 30, far above the low bits, so it combines with any of them
        /// without overlap; for example ShowFolder | AsyncChildFetch is 0x40000002.
        /// </summary>
        AsyncChildFetch = 0x40000000
    }

    [Flags]
    public enum StandardDialogButtons
    {
        /// <summary>
        /// OkCancel is 1 | 2 = 3, so each button can still be tested separately with &amp;.
        /// </summary>
        Ok = 1,
        Cancel = 2,
        OkCancel = Ok | Cancel
    }

    public enum TransitionViewEffect
    {
        Default,
        Switch,
        Fade,
        CrossFade,
        Wipe
    }

    public enum TransitionViewState
    {
        A,
        B
    }

    public enum VerticalHideMode
    {
        None,
        CenterToEdges,
        TopToBottom,
        BottomToTop
    }

    public enum WaveFormats
    {
        /// <summary>
        /// The explicit values keep Pcm at 1 and Float at 3 whatever the member order, and no
        /// member is given the value 2.
        /// </summary>
        Pcm = 1,
        Float = 3
    }

    [Flags]
    public enum WindowRestoreMode
    {
        None = 0,
        Location = 0x1,
        Size = 0x2,
        State = 0x4,
        /// <summary>
        /// Bounds is 1 | 2 = 3, and All is 1 | 2 | 4 = 7, which adds the State bit to Bounds.
        /// </summary>
        Bounds = Location | Size,
        All = Location | Size | State
    }

    /// <summary>
    /// The parts of BraverenFontAttributeControl that are shown and editable.
    /// </summary>
    [Flags]
    public enum BraverenFontAttributeEditMask
    {
        None = 0,
        Bold = 0x1,
        Italics = 0x2,
        Underline = 0x4,
        Alignment = 0x8,
        TextFlow = 0x10,
        Family = 0x20,
        Size = 0x40,
        Color = 0x80,
        Alpha = 0x100,
        /// <summary>
        /// AllButtons ORs the nine single-bit members from 0x1 to 0x100 into 0x1FF, while None is 0
        /// and has no bit set.
        /// </summary>
        AllButtons = Bold | Italics | Underline | Alignment | TextFlow | Family | Size | Color | Alpha
    }

    public enum BraverenFontAttributeTextAlignment
    {
        UnSpecified,
        Left,
        Center,
        Right,
        Justify
    }

    /// <summary>
    /// Line direction first, then the direction in which the lines follow each other.
    /// </summary>
    public enum BraverenFontAttributeTextFlowModes
    {
        LeftRightTopBottom,
        RightLeftTopBottom,
        LeftRightBottomTop,
        RightLeftBottomTop,
        TopBottomLeftRight,
        BottomTopLeftRight,
        TopBottomRightLeft,
        BottomTopRightLeft
    }

    /// <summary>
    /// The side of its element on which a linked tooltip opens.
    /// </summary>
    public enum LinkedToolTipPlacement
    {
        Left,
        Top,
        Right,
        Bottom
    }
}
