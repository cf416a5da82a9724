using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.Api
{
	/// <summary>
	/// Base contract for every document editor; it owns a command sequence and may hold nested
	/// editors.
	/// </summary>
	public interface IEditorModel : Braveren.AppFramework.WPF.IModel, ICommandSequenceHolder
	{
		void AddNestedEditorModel(IEditorModel editor);

        /// <summary>
        /// The new sequence is created under the parent sequence that is passed in.
        /// </summary>
        void CreateCommandSequence(string strCommandSeqName, ICommandSequence ParentCommandSequence);

		object objData { get; set; } // the subject, eg TimelineState
		object CurrentObject { get; set; } // the object currently being edited, possible clip inside a timeline

		/// <summary>
		/// When the flag is set, the context model is shut down when this editor closes.
		/// </summary>
		void SetContextNavigationModel(IModel ContextModel, bool bShutdownOnEditorClose);
		IModel ContextNavigationModel { get; }

		string Name { get; set; }
		string FilePath { get; set; }

		/// <summary>
		/// True when there are unsaved changes; Save(bool) can ask the user before saving.
		/// </summary>
		bool Dirty { get; }
		bool Save();
		bool Save(bool bAskToSave);

		bool IsFullsized { get; set; }
		bool IsActive { get; set; }
		void Deactivate();		// deactivates the editor but doesn't close it

		bool SaveAndClose(bool bAskToSave);		// the function on Desktop decides when to close the full-sized view
		void CancelAndClose();

		bool IsShuttingDown { get; }

		void SaveDefaultOpenFolder(string newFolder);

        /// <summary>
        /// Lets the editor turn down an update caused by a document change.
        /// </summary>
        bool IsUpdateAllowed(Braveren.TaltaNia.DocumentChangedEventArgs changes);
	}
}
