/*
 * A DVD editor component bound to a document: it hooks and unhooks document change notifications,
 * handles changes on the UI thread and exposes an editor model.
 */
using Braveren.TaltaNia;
namespace Braveren.NGStudio.Api
{
    public interface IBaseDVDEditorComponentsModel : IBaseDVDEditorModel
    {
        IDocument Document { get; set; }
        void OnDocumentChangedUIThread(IDocument Document, DocumentChangedEventArgs changedArgs);
        IDVDEditorModel EditorModel { get;}
        void UnHookDocumentChanges();
        void HookDocumentChanges(); 

    }
}
