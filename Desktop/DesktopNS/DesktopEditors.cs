using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace DesktopNS
{
	/// <summary>
	/// The desktop's editor bookkeeping: the full-sized editors it shows (in the order they were
	/// opened), the current editor, the editors' open-file filters, and the gate that closes the
	/// desktop only when every editor agrees. Desktop shows the editors' views on top of it.
	/// </summary>
	public class DesktopEditors : INotifyPropertyChanged
	{
		/// <summary>
		/// An editor's entry in the desktop's open-file dialog: "label|*.ext", the folder the
		/// dialog starts in, and the kind of editor that opens the files.
		/// </summary>
		public class OpenFileFilter
		{
			public string Filter { get; set; }
			public string DefaultFolder { get; set; }
			public Type EditorType { get; set; }
		}

		private readonly List<IEditorModel> _editors = new List<IEditorModel>();
		private readonly Dictionary<IEditorModel, IEditorModel> _parents = new Dictionary<IEditorModel, IEditorModel>();
		private readonly List<OpenFileFilter> _fileFilters = new List<OpenFileFilter>();
		private IEditorModel _currentEditor;
		private bool _isDesktopClosing;

		public event PropertyChangedEventHandler PropertyChanged;

		/// <summary>
		/// Raised before the desktop closes; handlers can set Cancel to keep it open.
		/// </summary>
		public event CancelEventHandler PreviewClosing;

		/// <summary>
		/// Raised before an editor becomes the current one.
		/// </summary>
		public event EventHandler<EditorActivatingEventArgs> EditorActivating;

		public IEditorModel CurrentEditor
		{
			get { return _currentEditor; }
		}

		/// <summary>
		/// True from the moment every editor is asked to close until the close is refused.
		/// </summary>
		public bool IsDesktopClosing
		{
			get { return _isDesktopClosing; }
		}

		public IEnumerable<IEditorModel> GetOpenEditors()
		{
			return _editors.ToArray();
		}

		/// <summary>
		/// The editor's place among the open editors (the first opened is 0), or -1.
		/// </summary>
		public int GetEditorIndex(IEditorModel model)
		{
			return _editors.IndexOf(model);
		}

		/// <summary>
		/// The editor model manager creates the editor for the data (the best-ranked editor);
		/// the new editor gets the context navigation model, is initialised and shown full-sized
		/// as the current editor. Null when there is no manager or no editor for the data.
		/// </summary>
		public IEditorModel OpenNewEditor(object objData, string hint, bool bModal, IModel contextNavigationModel, bool shutdownContextNavigationModel, ICommandSequence ParentCommandSequence)
		{
			IEditorModelManager manager = PublicInterface.Get<IEditorModelManager>();
			if (manager == null)
			{
				return null;
			}

			IEditorModel editor = manager.GetEditorModel(objData, hint, ParentCommandSequence);
			if (editor == null)
			{
				return null;
			}

			if (contextNavigationModel != null)
			{
				editor.SetContextNavigationModel(contextNavigationModel, shutdownContextNavigationModel);
			}
			if (!editor.IsInitialized)
			{
				editor.Initialize(new MVCInfo());
			}
			// A factory may have shown its editor already; showing it again only activates it.
			ShowFullsizedEditorView(editor, bModal);
			return editor;
		}

		/// <summary>
		/// Shows the editor full-sized (bModal: in a window of its own above the desktop) and
		/// makes it the current editor.
		/// </summary>
		public void ShowFullsizedEditorView(IEditorModel editor, bool bModal)
		{
			if (editor == null)
			{
				return;
			}

			Add(editor, bModal);
			ActivateEditor(editor);
		}

		/// <summary>
		/// Adds the editor's full-sized view to the desktop; it becomes the current editor only
		/// when there is none.
		/// </summary>
		public void AddFullSizedEditorUI(IEditorModel editorModel)
		{
			if (editorModel == null)
			{
				return;
			}

			Add(editorModel, false);
			if (_currentEditor == null)
			{
				ActivateEditor(editorModel);
			}
		}

		/// <summary>
		/// Makes the editor the current one (showing it first when it is not open): EditorActivating
		/// is raised, the previous editor is deactivated, the editor activated, and the manager
		/// stores it as the active editor for the next start.
		/// </summary>
		public void ActivateEditor(IEditorModel editor)
		{
			if (editor == null || editor == _currentEditor)
			{
				return;
			}
			if (!_editors.Contains(editor))
			{
				ShowFullsizedEditorView(editor, false);
				return;
			}

			if (EditorActivating != null)
			{
				EditorActivating(this, new EditorActivatingEventArgs(editor));
			}

			IEditorModel previous = _currentEditor;
			_currentEditor = editor;
			if (previous != null && !previous.IsShuttingDown)
			{
				previous.Deactivate();
			}
			editor.IsActive = true;
			ShowActiveEditor(editor);
			OnPropertyChanged("CurrentEditor");

			IEditorModelManager manager = PublicInterface.Get<IEditorModelManager>();
			if (manager != null)
			{
				manager.SaveActiveEditor(editor);
			}
		}

		/// <summary>
		/// Adds the editor's filter ("label|*.ext") to the desktop's open-file dialog; a filter
		/// registered again replaces its folder and editor type.
		/// </summary>
		public void RegisterEditorOpenFileFilter(string Filter, string DefaultFolder, Type EditorType)
		{
			OpenFileFilter entry = _fileFilters.FirstOrDefault(f => f.Filter == Filter);
			if (entry == null)
			{
				entry = new OpenFileFilter { Filter = Filter };
				_fileFilters.Add(entry);
			}
			entry.DefaultFolder = DefaultFolder;
			entry.EditorType = EditorType;
		}

		public IList<OpenFileFilter> OpenFileFilters
		{
			get { return _fileFilters.AsReadOnly(); }
		}

		/// <summary>
		/// The filters of every editor for one open-file dialog ("A|*.a|B|*.b").
		/// </summary>
		public string OpenFileDialogFilter
		{
			get { return string.Join("|", _fileFilters.Select(f => f.Filter).ToArray()); }
		}

		/// <summary>
		/// The closing gate: PreviewClosing may keep the desktop open; then every editor, the
		/// latest first, is asked to save and close. An editor that refuses (the user cancels its
		/// save question) keeps the desktop open with the editors not yet asked.
		/// </summary>
		public bool RequestClose()
		{
			CancelEventArgs args = new CancelEventArgs();
			if (PreviewClosing != null)
			{
				PreviewClosing(this, args);
			}
			if (args.Cancel)
			{
				return false;
			}

			SetDesktopClosing(true);
			foreach (IEditorModel editor in _editors.ToArray().Reverse())
			{
				// Closing an editor can close the editors nested in it as well.
				if (_editors.Contains(editor) && !editor.SaveAndClose(true))
				{
					SetDesktopClosing(false);
					return false;
				}
			}
			return true;
		}

		/// <summary>
		/// Whether the current editor's command sequence has a command to undo (step -1) or to
		/// redo (step 1).
		/// </summary>
		public bool CanWindCurrentEditor(int step)
		{
			ICommandSequence sequence = _currentEditor != null ? _currentEditor.CommandSequence : null;
			return sequence != null && (step < 0 ? sequence.UndoCount : sequence.RedoCount) > 0;
		}

		/// <summary>
		/// Undoes (step -1) or redoes (step 1) a command of the current editor's command sequence,
		/// as an EditorWindow does for its editor: the desktop's Undo and Redo (Ctrl+Z, Ctrl+Y).
		/// </summary>
		public void WindCurrentEditor(int step)
		{
			if (CanWindCurrentEditor(step))
			{
				_currentEditor.CommandSequence.Wind(step);
			}
		}

		/// <summary>
		/// Shows the view of an editor added to the desktop (nothing without a window).
		/// </summary>
		protected virtual void ShowEditorView(IEditorModel editor, bool bModal)
		{
		}

		/// <summary>
		/// Brings the view of the current editor to the front (nothing without a window).
		/// </summary>
		protected virtual void ShowActiveEditor(IEditorModel editor)
		{
		}

		/// <summary>
		/// Removes the view of an editor that closed (nothing without a window).
		/// </summary>
		protected virtual void RemoveEditorView(IEditorModel editor)
		{
		}

		protected void OnPropertyChanged(string propertyName)
		{
			if (PropertyChanged != null)
			{
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
			}
		}

		private void Add(IEditorModel editor, bool bModal)
		{
			if (_editors.Contains(editor))
			{
				return;
			}

			_editors.Add(editor);
			_parents[editor] = editor.FindParentModel(typeof(IEditorModel)) as IEditorModel;
			editor.IsFullsized = true;
			editor.ShuttingDown += OnEditorShuttingDown;
			ShowEditorView(editor, bModal);
		}

		/// <summary>
		/// A closed editor leaves the desktop; when it was the current one, the shown editor it
		/// is nested in (or, when its parent dropped it first, was nested in when it was shown),
		/// else the latest open editor, becomes current (none while the desktop closes).
		/// </summary>
		private void OnEditorShuttingDown(object sender, ModelShuttingDownEventArgs e)
		{
			IEditorModel editor = sender as IEditorModel;
			editor.ShuttingDown -= OnEditorShuttingDown;
			_editors.Remove(editor);
			IEditorModel parent = editor.FindParentModel(typeof(IEditorModel)) as IEditorModel ?? _parents[editor];
			_parents.Remove(editor);
			RemoveEditorView(editor);

			if (_currentEditor == editor)
			{
				_currentEditor = null;
				if (_editors.Count > 0 && !_isDesktopClosing)
				{
					ActivateEditor(_editors.Contains(parent) ? parent : _editors[_editors.Count - 1]);
				}
				else
				{
					OnPropertyChanged("CurrentEditor");
				}
			}
		}

		private void SetDesktopClosing(bool closing)
		{
			_isDesktopClosing = closing;
			OnPropertyChanged("IsDesktopClosing");
		}
	}
}
