using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using ICommand = System.Windows.Input.ICommand;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Desktop;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetWatcherService;
using Desktop.Control_Panel;

namespace DesktopNS
{
	/// <summary>
	/// The program's shell, published as IDesktop: the main window shows its menu (DesktopMenu.xaml)
	/// above the current full-sized editor (the editors of a modal open get an EditorWindow of
	/// their own above it) with a canvas over it. It restores the editors of the last session at the start, registers the
	/// desktop's settings pages, shows background jobs, errors and imports in the background job
	/// panel, and closes only through the closing gate of DesktopEditors.
	/// </summary>
	public class Desktop : DesktopEditors, IDesktop
	{
		private readonly Window _window;
		private readonly ContentControl _editorHost = new ContentControl();
		private readonly Canvas _canvas = new Canvas();
		private readonly Dictionary<IEditorModel, IView> _views = new Dictionary<IEditorModel, IView>();
		private readonly Dictionary<IEditorModel, EditorWindow> _editorWindows = new Dictionary<IEditorModel, EditorWindow>();
		private readonly Dictionary<IEditorModel, EditorLine> _nestedEditorLines = new Dictionary<IEditorModel, EditorLine>();
		private readonly Statistics _statistics = new Statistics();
		private readonly ModelCommand _closeAppCommand;
		private readonly ModelCommand _openCommand;
		private readonly MenuItem _developerMenu;
		private readonly bool _isFirstLaunch;

		private BackgroundJobControl _bgJobControl;
		private BackgroundJobWindow _bgJobWindow;
		private WatcherActivityDisplay _watcherActivityDisplay;
		private ErrorLogDisplay _errorLogDisplay;
		private AuxInitStatusDisplay _auxInitStatusDisplay;
		private ImporterInvisibleControlPanelModel _importSettings;
		private readonly FolderSettingsInspectorControlPanelModel _folderSettings;
		private IMediaManager _mediaManager;
		private bool _closed;
		private int _disableCount;

		public Desktop()
		{
			_closeAppCommand = new ModelCommand(CloseAppExecute);
			_openCommand = new ModelCommand(OpenExecute, OpenCanExecute);

			// The menu above the editor, whose items run the commands the extenders register by name.
			Menu menu = (Menu)Application.LoadComponent(new Uri("/Desktop;component/DesktopNS/DesktopMenu.xaml", UriKind.Relative));
			((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "OpenMenuItem")).Command = _openCommand;
			((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "ExitMenuItem")).Command = _closeAppCommand;
			_developerMenu = (MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "DeveloperMenu");
			DockPanel.SetDock(menu, Dock.Top);

			Grid editorArea = new Grid();
			editorArea.Children.Add(_editorHost);
			editorArea.Children.Add(_canvas);
			DockPanel root = new DockPanel();
			root.Children.Add(menu);
			root.Children.Add(editorArea);
			_window = new Window { Title = "NGStudio", Content = root, Width = 1280, Height = 800, WindowStartupLocation = WindowStartupLocation.CenterScreen };
			_window.Closing += OnWindowClosing;
			// The window is the command lists' default context: their gestures (the lists' own and
			// those of the keyboard page) become key bindings under it once it shows.
			CommandRegistry.SetContext(_window, CommandRegistry.DefaultContext);
			_window.InputBindings.Add(new KeyBinding(_openCommand, Key.O, ModifierKeys.Control));
			// Save (Ctrl+S) saves the current editor by name; Undo and Redo (Ctrl+Z, Ctrl+Y) wind its command sequence.
			_window.InputBindings.Add(new KeyBinding(((MenuItem)LogicalTreeHelper.FindLogicalNode(menu, "SaveMenuItem")).Command, Key.S, ModifierKeys.Control));
			_window.CommandBindings.Add(new CommandBinding(ApplicationCommands.Undo, (s, e) => WindCurrentEditor(-1), (s, e) => e.CanExecute = CanWindCurrentEditor(-1)));
			_window.CommandBindings.Add(new CommandBinding(ApplicationCommands.Redo, (s, e) => WindCurrentEditor(1), (s, e) => e.CanExecute = CanWindCurrentEditor(1)));
			if (Application.Current != null)
			{
				Application.Current.MainWindow = _window;
			}

			// Every window of the program reports its input to the statistics.
			EventManager.RegisterClassHandler(typeof(Window), UIElement.PreviewMouseMoveEvent, new MouseEventHandler(OnPreviewMouseMove), true);
			EventManager.RegisterClassHandler(typeof(Window), UIElement.PreviewKeyDownEvent, new KeyEventHandler(OnPreviewKeyDown), true);

			ISettings settings = PublicInterface.Get<ISettings>();
			_isFirstLaunch = settings == null || settings.ReadSettingInt("Desktop", "Launches", 0) == 0;

			// Published at once: the archive/restore model and the editors' factories, made in the
			// extenders' Init, read their folders from it.
			_folderSettings = new FolderSettingsInspectorControlPanelModel();
			PublicInterface.Publish<IFolderSettingsInspectorControlPanelModel>(_folderSettings);
		}

		#region Published with the desktop

		public Statistics Statistics
		{
			get { return _statistics; }
		}

		/// <summary>
		/// The background job panel: a window of its own at the bottom right of the desktop.
		/// </summary>
		public BackgroundJobControl BackgroundJobControl
		{
			get { return _bgJobControl; }
			set
			{
				_bgJobControl = value;
				_bgJobWindow = new BackgroundJobWindow { Content = value, SizeToContent = SizeToContent.WidthAndHeight, WindowStyle = WindowStyle.ToolWindow, ShowInTaskbar = false };
				value.OwnerWindow = _bgJobWindow;
			}
		}

		/// <summary>
		/// Closes the desktop through the closing gate (Alt+F4 in an editor window).
		/// </summary>
		public ICommand CloseAppCommand
		{
			get { return _closeAppCommand; }
		}

		#endregion

		#region IDesktop

		public string Description
		{
			get { return "Desktop"; }
		}

		public Canvas GetDesktopCanvas()
		{
			return _canvas;
		}

		public Window[] GetNestedWindows()
		{
			return _editorWindows.Values.ToArray<Window>();
		}

		/// <summary>
		/// In init mode (-init) the extenders have done their setup and the desktop closes, ending
		/// the program. Otherwise the editors of the last session come back (recovery mode after
		/// an abnormal exit), or the default editor opens, and the main window shows.
		/// </summary>
		public void Start(bool _initMode)
		{
			if (_initMode)
			{
				_window.Close();
				return;
			}

			ISettings settings = PublicInterface.Get<ISettings>();
			bool recoveryMode = false;
			if (settings != null)
			{
				recoveryMode = settings.ReadSettingBool("Desktop", "SessionOpen", false);
				settings.WriteSettingBool("Desktop", "SessionOpen", true);
			}

			IDeveloperTools developerTools = PublicInterface.Get<IDeveloperTools>();
			_developerMenu.Visibility = developerTools != null && developerTools.Developermode ? Visibility.Visible : Visibility.Collapsed;
			_window.Show();
			if (_bgJobWindow != null)
			{
				_bgJobWindow.Owner = _window;
			}

			EditorHelper.OpenStartupEditor();
			IEditorModelManager manager = PublicInterface.Get<IEditorModelManager>();
			if (manager == null || !manager.RestoreEditors(recoveryMode))
			{
				EditorHelper.OpenDefaultEditor();
			}
		}

		/// <summary>
		/// Runs after every extender's Init: the desktop's settings pages, the background job
		/// displays of the watchers, errors and media initialisation, and the feature activations
		/// of the media engine.
		/// </summary>
		public void PostInit()
		{
			_importSettings = new ImporterInvisibleControlPanelModel();
			IControlPanel controlPanel = PublicInterface.Get<IControlPanel>();
			if (controlPanel != null)
			{
				RegisterPage(controlPanel, 10, "Desktop.ControlPanel.ProjectSettings", new ProjectSettingsInspectorControlPanelModel());
				RegisterPage(controlPanel, 20, "Desktop.ControlPanel.Import", new ImporterControlPanelModel());
				RegisterPage(controlPanel, 30, "Desktop.ControlPanel.AudioVideo", new AudioVideoInspectorControlPanelModel());
				RuntimeInspectorControlPanelModel runtime = new RuntimeInspectorControlPanelModel();
				PublicInterface.Publish<IPreviewSettings>(runtime);
				RegisterPage(controlPanel, 40, "Desktop.ControlPanel.Runtime", runtime);
				RegisterPage(controlPanel, 50, "Desktop.ControlPanel.Skin", new SkinInspectorControlPanelModel());
				KeyboardControlPanelModel keyboard = new KeyboardControlPanelModel();
				keyboard.UpdateFromSettings();
				RegisterPage(controlPanel, 60, "Desktop.ControlPanel.Keyboard", keyboard);
				RegisterPage(controlPanel, 70, "Desktop.ControlPanel.Folders", _folderSettings);
				RegisterPage(controlPanel, 300, "Desktop.ControlPanel.MTBF", new MTBFInspectorControlPanelModel());
			}

			if (_bgJobControl != null)
			{
				IAssetWatcherService watcherService = PublicInterface.Get<IAssetWatcherService>();
				if (watcherService != null)
				{
					_watcherActivityDisplay = new WatcherActivityDisplay(_bgJobControl, watcherService);
				}
				if (PublicInterface.Get<IErrorHandler>() != null)
				{
					_errorLogDisplay = new ErrorLogDisplay(_bgJobControl, Dispatcher.CurrentDispatcher);
				}
				_auxInitStatusDisplay = new AuxInitStatusDisplay(_bgJobControl);
			}

			_mediaManager = PublicInterface.Get<IMediaManager>();
			if (_mediaManager != null)
			{
				_mediaManager.FeatureActivation += OnMediaFeatureActivation;
			}

			// Every extender has read IsFirstLaunch by now.
			ISettings settings = PublicInterface.Get<ISettings>();
			if (settings != null)
			{
				settings.WriteSettingInt("Desktop", "Launches", settings.ReadSettingInt("Desktop", "Launches", 0) + 1);
			}
		}

		public bool IsFirstLaunch
		{
			get { return _isFirstLaunch; }
		}

		public bool bUIAutomation
		{
			get { return CommandLine.UIAutomation; }
		}

		public void CleanupMemoryNow()
		{
			TAUManager.GarbageCollect();
		}

		/// <summary>
		/// Collects garbage and traces how many of the objects that should be gone (of the group,
		/// e.g. an editor's type name; all for an empty group) are still alive.
		/// </summary>
		public void CheckFromMemoryLeaks(string GroupName)
		{
			MemDebug.Check();
			DebugLog.Traceln(0, 0, "Desktop: {0} objects of '{1}' not collected", MemDebug.GetCollectionCandidates(GroupName).Count, GroupName);
		}

		public void PrintMemoryLeaks(string Group)
		{
			DebugLog.Traceln(0, 0, "Desktop: objects of '{0}' not collected:\r\n{1}", Group, TAUManager.GetLeakingObjects(Group));
		}

		public void ShowEffectSystemWaitMessage(bool bBlockCallingThread, bool bOnlySystemEffects)
		{
			WaitForSystemEffectsMessage.Show(bBlockCallingThread, bOnlySystemEffects);
		}

		public event Action<uint> FeatureActivated;

		/// <summary>
		/// Enables the desktop and its editor windows again once every DisableStudio is undone.
		/// </summary>
		public void EnableStudio()
		{
			if (_disableCount > 0 && --_disableCount == 0)
			{
				SetStudioEnabled(true);
			}
		}

		public void DisableStudio()
		{
			if (_disableCount++ == 0)
			{
				SetStudioEnabled(false);
			}
		}

		#endregion

		#region Editor views

		/// <summary>
		/// The view comes from the view factories; a modal editor with an editor view gets an
		/// EditorWindow above the desktop, showing the line of editors it is nested in.
		/// </summary>
		protected override void ShowEditorView(IEditorModel editor, bool bModal)
		{
			IView view = ModelViewManager.GetView(editor);
			if (view == null)
			{
				DebugLog.Traceln(0, 0, "Desktop: no view for the editor {0}", editor.GetType().FullName);
				return;
			}
			view.Initialize(editor.MVCInfo ?? new MVCInfo());
			FollowNestedEditors(editor, bModal);

			IEditorView editorView = view as IEditorView;
			if (bModal && editorView != null && _window.IsVisible)
			{
				EditorWindow window = new EditorWindow(editor, editorView, new Size(_window.ActualWidth * 0.9, _window.ActualHeight * 0.9));
				window.Owner = _window;
				window.Apply += OnEditorWindowApply;
				window.Cancel += OnEditorWindowCancel;
				EditorLine line = new EditorLine();
				line.SetRootEditor(editor.FindRootModel() as IEditorModel ?? editor);
				line.OnActivate += l => ActivateEditor(l.LastModalEditor);
				window.SetEditingLine(line);
				_editorWindows[editor] = window;
				_views[editor] = view;
				window.Show();
				return;
			}
			_views[editor] = view;
		}

		protected override void ShowActiveEditor(IEditorModel editor)
		{
			EditorWindow window;
			IView view;
			if (_editorWindows.TryGetValue(editor, out window))
			{
				window.Activate();
			}
			else if (_views.TryGetValue(editor, out view))
			{
				_editorHost.Content = view.UIElement;
			}
		}

		protected override void RemoveEditorView(IEditorModel editor)
		{
			IView view;
			if (_views.TryGetValue(editor, out view))
			{
				_views.Remove(editor);
				if (_editorHost.Content == view.UIElement)
				{
					_editorHost.Content = null;
				}
				view.Shutdown();
			}
			// The editor window closes itself when its model shuts down.
			_editorWindows.Remove(editor);
			EditorLine line;
			if (_nestedEditorLines.TryGetValue(editor, out line))
			{
				_nestedEditorLines.Remove(editor);
				line.SetRootEditor(null);
			}
			MemDebug.ShouldCollect(editor, editor.GetType().Name, "Model");
		}

		/// <summary>
		/// A full-sized editor nested into a shown editor, which its views do not show, is shown
		/// the same way (modal or not) and becomes current when the line adds it; its leaving
		/// makes nothing current here.
		/// </summary>
		private void FollowNestedEditors(IEditorModel editor, bool bModal)
		{
			EditorLine line = new EditorLine();
			line.SetRootEditor(editor);
			line.SubDocuments.CollectionChanged += (s, e) => { if (e.NewItems != null) ShowFullsizedEditorView(line.LastModalEditor, bModal); };
			_nestedEditorLines[editor] = line;
		}

		/// <summary>
		/// OK saves the edit; the window's close button asks whether to save.
		/// </summary>
		private void OnEditorWindowApply(EditorWindow window, bool close)
		{
			window.Model.SaveAndClose(close);
		}

		private void OnEditorWindowCancel(EditorWindow window)
		{
			window.Model.CancelAndClose();
		}

		#endregion

		#region Closing, opening, input

		private void CloseAppExecute(object parameter)
		{
			_window.Close();
		}

		/// <summary>
		/// Every close of the main window goes through the closing gate; when it passes, the
		/// session ends cleanly and the program shuts down.
		/// </summary>
		private void OnWindowClosing(object sender, CancelEventArgs e)
		{
			if (_closed)
			{
				return;
			}
			if (!RequestClose())
			{
				e.Cancel = true;
				return;
			}
			_closed = true;

			foreach (EditorWindow window in _editorWindows.Values.ToArray())
			{
				window.Close();
			}
			if (_importSettings != null)
			{
				_importSettings.ApplyChanges();
			}
			if (_watcherActivityDisplay != null)
			{
				_watcherActivityDisplay.Shutdown();
			}
			if (_errorLogDisplay != null)
			{
				_errorLogDisplay.Shutdown();
			}
			if (_auxInitStatusDisplay != null)
			{
				_auxInitStatusDisplay.Shutdown();
			}
			if (_mediaManager != null)
			{
				_mediaManager.FeatureActivation -= OnMediaFeatureActivation;
			}

			ISettings settings = PublicInterface.Get<ISettings>();
			if (settings != null)
			{
				settings.WriteSettingBool("Desktop", "SessionOpen", false);
			}
			if (Application.Current != null)
			{
				_window.Dispatcher.BeginInvoke(new Action(() => Application.Current.Shutdown()));
			}
		}

		private bool OpenCanExecute(object parameter)
		{
			return OpenFileFilters.Count > 0;
		}

		/// <summary>
		/// The dialog starts in the folder of the first editor's filter; the chosen file opens in
		/// the editor that ranks it best.
		/// </summary>
		private void OpenExecute(object parameter)
		{
			Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
			dialog.Filter = OpenFileDialogFilter;
			dialog.InitialDirectory = OpenFileFilters[0].DefaultFolder;
			if (dialog.ShowDialog(_window) == true)
			{
				OpenNewEditor(dialog.FileName, "File", false, null, false, null);
			}
		}

		private void OnPreviewMouseMove(object sender, MouseEventArgs e)
		{
			Window window = sender as Window;
			if (window != null && PresentationSource.FromVisual(window) != null)
			{
				Point position = window.PointToScreen(e.GetPosition(window));
				_statistics.ReportMouseMove(position.X, position.Y);
			}
		}

		private void OnPreviewKeyDown(object sender, KeyEventArgs e)
		{
			_statistics.ReportUptimeActivity(ActivityType.UserActivity);
		}

		private void OnMediaFeatureActivation(object sender, MediaFeatureActivationEventArgs e)
		{
			if (FeatureActivated != null)
			{
				FeatureActivated(e.FeatureId);
			}
		}

		#endregion

		private void SetStudioEnabled(bool enabled)
		{
			_window.IsEnabled = enabled;
			foreach (EditorWindow window in _editorWindows.Values)
			{
				window.IsEnabled = enabled;
			}
		}

		private static void RegisterPage(IControlPanel controlPanel, int priority, string category, IModel page)
		{
			controlPanel.Register(priority, StringTranslator.GetString(category), "", 0, page, "");
		}
	}
}
