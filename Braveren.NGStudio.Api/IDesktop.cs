/*
 * Declares the studio desktop shell: its canvas and nested windows, startup through Start and
 * PostInit, and the editors it opens, shows full-sized, activates, indexes and lists.
 * PreviewClosing uses a CancelEventHandler, so a subscriber can set Cancel to veto closing.
 * EditorActivating fires around an editor switch, and FeatureActivated carries a uint identifier.
 * Memory-leak helpers for debugging and EnableStudio and DisableStudio complete it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Collections.Generic;
using System.ComponentModel;
using Braveren.AppFramework;

namespace Braveren.NGStudio.Api
{
	public interface IDesktop : IPublicInterface, INotifyPropertyChanged
	{
		Canvas GetDesktopCanvas();
		Window[] GetNestedWindows();

		void Start(bool _initMode);

		void PostInit();

		void RegisterEditorOpenFileFilter(string Filter, string DefaultFolder, System.Type EditorType);

		void AddFullSizedEditorUI(IEditorModel editorModel);
		/// <summary>
		/// The parent command sequence passed here has the same type as the one taken by
		/// IEditorModelManager.GetEditorModel and IEditorModelFactory.Create. This lets the new
		/// editor's command sequence be tied to its caller's.
		/// </summary>
		IEditorModel OpenNewEditor(object objData, string hint, bool bModal, Braveren.AppFramework.WPF.IModel contextNavigationModel, bool shutdownContextNavigationModel, ICommandSequence ParentCommandSequence);
		void ShowFullsizedEditorView(IEditorModel editor, bool bModal);
		void ActivateEditor(IEditorModel editor);
		IEditorModel CurrentEditor { get; }
		IEnumerable<IEditorModel> GetOpenEditors();
		int GetEditorIndex(IEditorModel model);

		bool IsDesktopClosing {get;}
		bool IsFirstLaunch {get;}
		event CancelEventHandler PreviewClosing;
		event EventHandler<EditorActivatingEventArgs> EditorActivating;

		//Debug Memory functions
		bool bUIAutomation { get; }

		void CleanupMemoryNow();
		void CheckFromMemoryLeaks(string GroupName);
		void PrintMemoryLeaks(string Group);

		void ShowEffectSystemWaitMessage(bool bBlockCallingThread, bool bOnlySystemEffects);

		event Action<uint> FeatureActivated;

		void EnableStudio();

		void DisableStudio();
	}
}
