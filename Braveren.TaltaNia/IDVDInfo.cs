/*
 * Describes the buttons of a DVD menu, where each button has a reference ID, a button ID, a
 * geometry rectangle and a type such as thumbnail, previous, next or root. IDVDInfo builds this
 * description from a DVD project, one of its menus and a video format. It returns an IDVDMenuInfo
 * whose Buttons list the caller reads.
 */
using System.Collections;
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace Braveren.TaltaNia
{
    #region Enumerations

    public enum DVDButtonHighlightType
    {
        Alpha = 0,
        Box = 1,
        Underline = 2
    }

    public enum DVDButtonType
    {
        None = 0,
        Normal = 1,
        Thumbnail = 2,
        Previous = 3,
        Next = 4,
        Root = 5
    }

    #endregion // Enumerations

    #region Structures

    public interface IDVDButton
    {
        int RefId { get; }
        int ButtonId { get; }
        IObjectGeometry Geometry { get; }
        DVDButtonType ButtonType { get; }
    }

    public interface IDVDMenuInfo
    {
        IList<IDVDButton> Buttons { get; }
    }

    #endregion // Structures

    public interface IDVDInfo : IPublicInterface
    {
		IDVDMenuInfo	GetMenuInfo(IDVDProject dvdProject, IDVDMenu menu, VideoFormat videoFormat);
    }
}
