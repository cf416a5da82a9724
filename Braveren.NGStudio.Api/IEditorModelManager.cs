/*
 * Declares the registry of editor factories. Factories are registered and unregistered, matched
 * against a data object and hint, and used to produce an editor model. The registry also finds a
 * model's root editor and a factory by its type. It stores, restores and resets open editors, and
 * restoring can run in a recovery mode that IsRecoveryMode reports.
 */
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.Api
{
	public interface IEditorModelManager : IPublicInterface
	{
		IEditorModel GetEditorModel(object objData, string Hint, ICommandSequence ParentCommandSequence);
        IList<IEditorModelFactory> GetMatchingEditors(object objData, string hint);
		bool RegisterEditorModel(IEditorModelFactory editor);
		bool UnregisterEditorModel(IEditorModelFactory editor);

		IEditorModel FindRootEditor(IModel model);
        IEditorModelFactory FindEditorFactory(System.Type factoryType);
        bool RestoreEditors(bool bRecoveryMode);
        bool IsRecoveryMode { get; }
        void ResetStoredEditors();
        void SaveActiveEditor(IEditorModel em);
	}
}
