/*
 * A title editor model tied to a document and an adapter. It hooks and unhooks document changes,
 * is initialized and reset, handles title changes on the UI thread, creates typed title commands
 * and can cancel the last simulation command.
 */
using Braveren.TaltaNia;
using Braveren.AppFramework.WPF;


namespace Braveren.NGStudio.Api
{
    public interface IBaseTitleEditorModel
    {
        IIMGAdapterModel Adapter { get; set; }
        IDocument Document { get; set; }
        void UnHookDocumentChanges();
        void HookDocumentChanges();
        void InitializeModel();
        void ResetModel();
        void OnTitleChangedUIThread(TitleChangedEventArgs changedArgs);
        /// <summary>
        /// The constraint limits T to reference types implementing ITitleCommand.
        /// </summary>
        T CreateTitleCommand<T>() where T : class, ITitleCommand;
        void CancelLastSimulationCommand();
        bool IsMenuMode { get;  set; }
    }

}
