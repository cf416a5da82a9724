namespace Braveren.NGStudio.Api
{
    public partial interface IDVDEditorModel
    {
        /// <summary>
        /// The editor's library browser (the menu list shows a menu's library item in it).
        /// </summary>
        IRichLibraryModel BrowserModel { get; }
    }
}
