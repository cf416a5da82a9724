/*
 * Shared editor types: flags for bottom bar elements with named presets per editor kind, a ranking
 * of how well an editor model matches, a jump delegate, and contracts for a context navigation
 * model and view.
 */
using System;
using System.ComponentModel;
using System.Windows;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    [Flags]
    public enum EditorBottomBarElements
    {
        Info = 0x0001,
        Caption = 0x0002,
        RotateLeft = 0x0004,
        RotateRight = 0x0008,
        Ok = 0x0010,
        Cancel = 0x0020,
        NavigatorPanel = 0x0040,
        GrabHandle = 0x0080,
        SoloButton = 0x0100,				// the media editor's solo button and its reveal/search buttons
        RevealAndSearchButtons = 0x0200,
        LibraryButton = 0x0400,
        FullScreen = 0x0800,
        BeforeAfter = 0x1000,
        ZoomPanel = 0x2000,
        Navigator = 0x4000,
        // The clip and marker panels of the bottom bar (EditorBottomBarVisibilityConverter).
        ClipInfo = 0x10000,
        ClipInPoint = 0x20000,
        ClipOutPoint = 0x40000,
        ClipLength = 0x80000,
        ClipTypeIndication = 0x100000,
        PlayDirection = 0x200000,
        MarkerActionsOut = 0x400000,
        MarkerActionsScreenComment = 0x800000,
        OutputIndication = 0x1000000,
        QuickRenderOutputData = 0x2000000,

        RotateBoth = RotateLeft | RotateRight,
        OkCancel = Ok | Cancel,

        /// <summary>
        /// FullScreen 0x0800 | ZoomPanel 0x2000 | Navigator 0x4000 | NavigatorPanel 0x0040 | Ok
        /// 0x0010 | Cancel 0x0020 gives 0x6870.
        /// </summary>
        MontageEditor = FullScreen | ZoomPanel | Navigator | NavigatorPanel | OkCancel,
        TitleEditor = FullScreen | OkCancel,
        /// <summary>
        /// 0x6870 | BeforeAfter 0x1000 | Info 0x1 | Caption 0x2 | RotateBoth 0xC gives 0x787F.
        /// </summary>
        MediaEditor = MontageEditor | BeforeAfter | Info | Caption | RotateBoth,

        /// <summary>
        /// 0xffff sets only the low sixteen bits, so All leaves out every flag from ClipInfo
        /// 0x10000 upward.
        /// </summary>
        All = 0xffff
    }

    /// <summary>
    /// Values rise with match quality, from MisMatch 0 to PerfectMatch 3, so rankings compare
    /// numerically.
    /// </summary>
    public enum EditorModelRanking
    {
        MisMatch = 0,
        PartialMatch = 1,
        GoodMatch = 2,
        PerfectMatch = 3
    }

    public delegate bool ExecuteJumpDelegate(int Jump);

    public interface IContextNavigationModel : IModel, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Handlers receive the model, an object and a string.
        /// </summary>
        event Action<IContextNavigationModel, object, string> EditingObjectChanged;
        object CurrentActiveObject { get; }
    }

    public interface IContextNavigationView : IView, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Nullable, so the height can be left with no value.
        /// </summary>
        double? NavigatorHeight { get; set; }
    }

}
