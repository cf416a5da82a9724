using Braveren.AppFramework;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Makes the main media library (the RichLibraryModel the registration publishes) an editor
    /// that the editor model manager can open: it answers for the library model itself.
    /// </summary>
    public class RichLibraryModelFactory : IEditorModelFactory
    {
        public IEditorModel Create(object objData, string Hint, ICommandSequence ParentCommandSequence)
        {
            return objData as IRichLibraryModel ?? PublicInterface.Get<IRichLibraryModel>();
        }

        public EditorModelRanking GetRanking(object objData, string Hint)
        {
            return objData is IRichLibraryModel ? EditorModelRanking.PerfectMatch : EditorModelRanking.MisMatch;
        }

        public bool CanOpenWhenAdded(object objData, string Hint)
        {
            return false;
        }

        public bool CanOpenFromContextMenu(object objData, string Hint)
        {
            return false;
        }

        public string EditorName
        {
            get { return "RichLibraryModel"; }
        }

        public string DataName
        {
            get { return "MediaLibrary"; }
        }
    }
}
