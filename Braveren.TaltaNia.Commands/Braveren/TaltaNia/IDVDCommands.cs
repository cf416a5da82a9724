using System.Collections.Generic;

using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    // The commands of the DVD project (disc menus, chapters, returns and program chains). Each
    // works on the DVD project given by DVDProjectId; menus are addressed by index, buttons
    // (links), anchors and program chains by UID, as in IDVDProject.

    //IDVDSelectMenuCommand
    /// <summary>
    /// Selects the menus added with AddMenu.
    /// </summary>
    public interface IDVDSelectMenuCommand : ICommand
    {
        ID DVDProjectId { set; }
        SelectionType MenuSelectionType { set; }
        void AddMenu(uint menuIndex);
    }

    //IDVDMenuAddPageCommand
    /// <summary>
    /// Adds a page to a menu.
    /// </summary>
    public interface IDVDMenuAddPageCommand : ICommand
    {
        ID DVDProjectId { set; }
        uint MenuIndex { set; }
    }

    //IDVDDeleteItemsCommand
    /// <summary>
    /// Deletes menus of the project.
    /// </summary>
    public interface IDVDDeleteItemsCommand : ICommand
    {
        ID DVDProjectId { set; }
        IList<ID> ItemId { set; }
    }

    //IDVDAddItemsCommand
    /// <summary>
    /// Adds the menus given by their asset records before InsertBeforeIndex.
    /// </summary>
    public interface IDVDAddItemsCommand : ICommand
    {
        ID DVDProjectId { set; }
        int TrackIndex { set; }
        MTime DefaultDuration { set; }
        uint InsertBeforeIndex { set; }
        bool AddInsertInfo(RecordInsertInfo info);
    }

    //IDVDPopulateSceneSelectionCommand
    /// <summary>
    /// Fills a scene selection menu with buttons linked to chapters of the movie.
    /// </summary>
    public interface IDVDPopulateSceneSelectionCommand : ICommand
    {
        ID DVDProjectId { set; }
        uint MenuIndex { set; }
        /// <summary>
        /// Seconds between chapters that are set at regular intervals.
        /// </summary>
        int OptimalInterval { set; }
        /// <summary>
        /// Chapters are set at the timeline markers.
        /// </summary>
        bool TimelineMarkers { set; }
        bool SelectedClipsOnly { set; }
        /// <summary>
        /// Returns to the menu at the end of the movie only, not after every chapter.
        /// </summary>
        bool MovieEndReturn { set; }
        /// <summary>
        /// Sets the chapters without linking them to menu buttons.
        /// </summary>
        bool ChaptersOnly { set; }
    }

    //IDVDSetMenuTemplateCommand
    /// <summary>
    /// Gives a menu the layout of a menu template.
    /// </summary>
    public interface IDVDSetMenuTemplateCommand : ICommand
    {
        ID DVDProjectId { set; }
        uint MenuIndex { set; }
        RecordInsertInfo MenuTemplate { set; }
    }

    //IDVDLinkButtonToMenuCommand
    /// <summary>
    /// Links a menu button to a menu.
    /// </summary>
    public interface IDVDLinkButtonToMenuCommand : ICommand
    {
        ID DVDProjectId { set; }
        uint MenuIndex { set; }
        uint LinkUID { set; }
    }

    //IDVDSetProgramChainReturnCommand
    /// <summary>
    /// Sets where the program chains of the given links return to: a menu or a link.
    /// </summary>
    public interface IDVDSetProgramChainReturnCommand : ICommand
    {
        ID DVDProjectId { set; }
        IList<uint> LinkUIDs { set; }
        uint MenuIndex { set; }
        uint TargetLinkUID { set; }
    }

    //IDVDMenuMoveCommand
    /// <summary>
    /// Moves the menus added with AddMenu before InsertBeforeIndex.
    /// </summary>
    public interface IDVDMenuMoveCommand : ICommand
    {
        ID DVDProjectId { set; }
        void AddMenu(uint menuIndex);
        uint InsertBeforeIndex { set; }
    }

    //IDVDMenuSortCommand
    /// <summary>
    /// Puts the buttons of a menu in order.
    /// </summary>
    public interface IDVDMenuSortCommand : ICommand
    {
        ID DVDProjectId { set; }
        uint MenuIndex { set; }
    }

    //IDVDMenusConnectCommand
    /// <summary>
    /// Connects two menus (next/previous) or disconnects them.
    /// </summary>
    public interface IDVDMenusConnectCommand : ICommand
    {
        ID DVDProjectId { set; }
        uint MenuIndexA { set; }
        uint MenuIndexB { set; }
        bool Connected { set; }
    }

    //IDVDBucketAnchorSetCommand
    /// <summary>
    /// Sets an anchor (chapter mark) in a bucket of the movie.
    /// </summary>
    public interface IDVDBucketAnchorSetCommand : ICommand
    {
        ID DVDProjectId { set; }
        ID BucketId { set; }
        MTime Position { set; }
        string AnchorName { set; }
        /// <summary>
        /// The anchor is a chapter (part of title) of the disc.
        /// </summary>
        bool PTT { set; }
        bool Pinned { set; }
    }

    //IDVDBucketChaptersDeleteCommand
    /// <summary>
    /// Deletes anchors of a bucket.
    /// </summary>
    public interface IDVDBucketChaptersDeleteCommand : ICommand
    {
        ID DVDProjectId { set; }
        ID BucketId { set; }
        IList<uint> AnchorUids { set; }
    }

    //IDVDProgramChainDeleteCommand
    /// <summary>
    /// Deletes the selected program chains.
    /// </summary>
    public interface IDVDProgramChainDeleteCommand : ICommand
    {
        ID DVDProjectId { set; }
    }

    //IDVDAdjustProgramCommand
    /// <summary>
    /// Moves the start (chapter) or the end (return) of a program chain.
    /// </summary>
    public interface IDVDAdjustProgramCommand : ICommand
    {
        ID DVDProjectId { set; }
        ID BucketId { set; }
        uint AnchorUID { set; }
        bool AdjustStart { set; }
        MTime NewPosition { set; }
        /// <summary>
        /// Frames within which the position snaps to an edit.
        /// </summary>
        int SnapFrames { set; }
    }

    //IDVDDeleteReturnCommand
    /// <summary>
    /// Deletes the return at an anchor.
    /// </summary>
    public interface IDVDDeleteReturnCommand : ICommand
    {
        ID DVDProjectId { set; }
        uint AnchorUID { set; }
    }

    //IDVDBucketAnchorMoveCommand
    /// <summary>
    /// Moves an anchor of a bucket.
    /// </summary>
    public interface IDVDBucketAnchorMoveCommand : ICommand
    {
        ID DVDProjectId { set; }
        ID BucketId { set; }
        uint AnchorUID { set; }
        MTime Position { set; }
        int SnapFrames { set; }
    }

    //IDVDLinkButtonToPositionCommand
    /// <summary>
    /// Links a menu button to a position of the movie.
    /// </summary>
    public interface IDVDLinkButtonToPositionCommand : ICommand
    {
        ID DVDProjectId { set; }
        ID BucketId { set; }
        uint LinkUID { set; }
        MTime Position { set; }
        int SnapFrames { set; }
    }

    //IDVDProgramChainSelectCommand
    /// <summary>
    /// Selects the anchors and program chains added to it.
    /// </summary>
    public interface IDVDProgramChainSelectCommand : ICommand
    {
        ID DVDProjectId { set; }
        SelectionType AnchorSelectionType { set; }
        void AddAnchor(uint anchorUID);
        /// <summary>
        /// selectStart selects the chain's start (chapter), otherwise its end (return).
        /// </summary>
        void AddProgramChain(uint programChainUID, bool selectStart);
    }

    //IDVDLinkDeleteCommand
    /// <summary>
    /// Deletes the link of a menu button.
    /// </summary>
    public interface IDVDLinkDeleteCommand : ICommand
    {
        ID DVDProjectId { set; }
        uint LinkUID { set; }
    }

    //IDVDMenuInsertLinkCommand
    /// <summary>
    /// Inserts a chapter at a position of the movie and links a menu button to it.
    /// </summary>
    public interface IDVDMenuInsertLinkCommand : ICommand
    {
        ID DVDProjectId { set; }
        ID BucketId { set; }
        uint LinkUID { set; }
        MTime Position { set; }
        int SnapFrames { set; }
    }

    //IDVDMenuSelectButtonCommand
    /// <summary>
    /// Selects a button of a menu, given by its render ID.
    /// </summary>
    public interface IDVDMenuSelectButtonCommand : ICommand
    {
        ID DVDProjectId { set; }
        uint MenuIndex { set; }
        int RefID { set; }
        SelectionType ButtonSelectionType { set; }
    }

    //IDVDMenuSetButtonThumbnailCommand
    /// <summary>
    /// Sets the movie position whose frame a menu button shows.
    /// </summary>
    public interface IDVDMenuSetButtonThumbnailCommand : ICommand
    {
        ID DVDProjectId { set; }
        uint LinkUID { set; }
        MTime ThumbnailPosition { set; }
    }

    //IDVDMenuSetButtonNameCommand
    /// <summary>
    /// Renames a menu button.
    /// </summary>
    public interface IDVDMenuSetButtonNameCommand : ICommand
    {
        ID DVDProjectId { set; }
        uint LinkUID { set; }
        string ButtonName { set; }
    }

    //IDVDLinkAnchorToLayerCommand
    /// <summary>
    /// Links an anchor to a button layer of a menu page.
    /// </summary>
    public interface IDVDLinkAnchorToLayerCommand : ICommand
    {
        ID DVDProjectId { set; }
        uint AnchorUID { set; }
        int LayerID { set; }
        uint MenuIndex { set; }
        uint PageIndex { set; }
    }
}
