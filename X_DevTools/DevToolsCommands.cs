/*
 * Developer diagnostics and test actions, each exposed as a static ModelCommand that pairs an
 * execute handler with an optional can-execute check and looks up its services through
 * PublicInterface.Get when run. The handlers share static state: counters for the tooltip sweep, a
 * lazily created command registry and sequence for database removal, a flag for native-object
 * watching, and three adorner/layer pairs for the focus display. The focus display starts when
 * ShowFocus runs with true. It adorns the current keyboard-focus element, the logical-focus
 * element and the command-context element, then follows focus-loss events and input
 * post-processing until ShowFocus runs with false. The static constructor creates the
 * auto-property commands and then seeds the cloud-server state command from the connector.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Documents.Serialization;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Threading;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.AssetWatcherService;
using Braveren.AppFramework.WPF.Skins;
using Braveren.ULServices;
using SYTALOR;


namespace Braveren.NGStudio.DevTools
{
  /// <summary>
  /// Holds only static members; the commands are reached through the public static properties, for
  /// example from bindings or menus.
  /// </summary>
  public class DevToolsCommands : DependencyObject
  {
    private static VMMapWindow _wnd;
    /// <summary>
    /// Shared by RemoveTooltipsExec and the recursive RemoveTooltipsDo; they are reset before each
    /// root is walked, so each log line reports one tree only.
    /// </summary>
    static int RTRemoveCnt = 0, RTObjCnt = 0;

    // Keyboard focus adorner
    static FrameAdorner _logicalFocusAdorner = null;
    /// <summary>
    /// Each adorner is kept together with the layer it was added to, so it can later be removed
    /// from that same layer; both are null while nothing is shown.
    /// </summary>
    static AdornerLayer _logicalFocusAdornerLayer = null;
    static FrameAdorner _keyboardFocusAdorner = null;
    static AdornerLayer _keyboardFocusAdornerLayer = null;
    static ContextFrameAdorner _contextAdorner = null;
    static AdornerLayer _contextAdornerLayer = null;

    #region model commands

    /// <summary>
    /// Static field initializers run in textual order before the static constructor body; a null
    /// second argument passes no can-execute predicate.
    /// </summary>
    static ModelCommand _deleteThumbnailsCmd = new ModelCommand(DeleteThumbnailsExec, DeleteThumbnailsCanExec);
    static ModelCommand _removeTooltipsCmd = new ModelCommand(RemoveTooltipsExec, RtCommandCanExec);
    static ModelCommand _VMMapCmd = new ModelCommand(VMMapExec, VMMapCommandCanExec);
    static ModelCommand _purgeOfflineDbItemsCmd = new ModelCommand(PurgeOfflineDbItemsExec, DbCommandCanExec);
    static ModelCommand _clearDatabaseCmd = new ModelCommand(ClearDatabaseExec, DbCommandCanExec);
    static ModelCommand _restartWatchersCmd = new ModelCommand(RestartWatchersExec, RestartWatchersCanExec);
    static ModelCommand _triggerGcCmd = new ModelCommand(TriggerGcExec, null);
    static ModelCommand _showUiThreadInfoWindowCmd = new ModelCommand(ShowUiThreadInfoWindowExec, null);
    static ModelCommand _simImportCmd = new ModelCommand(SimImportExec, null);
    static ModelCommand _dumpNativeCmd = new ModelCommand(DumpNativeExec, null);
    static ModelCommand _toggleWatchNativeCmd = new ModelCommand(ToggleWatchNativeExec, null);
    static ModelCommand _showBarToolCmd = new ModelCommand(ShowBarToolExec, null);
    static ModelCommand _showBarToolNoActionsCmd = new ModelCommand(ShowBarToolNoActionsExec, null);
    static ModelCommand _showSkinTestControl = new ModelCommand(ShowSkinTestControlExec, null);
    static ModelCommand _appMinSize = new ModelCommand(AppMinSizeExec, null);
    static ModelCommand _showFocus = new ModelCommand(ShowFocusExec, null);
    static ModelCommand _runGALROZATests = new ModelCommand(RunGALROZATestsExec, RunGALROZATestsCanExec);

    #endregion

    public static ModelCommand DeleteThumbnails { get { return _deleteThumbnailsCmd; } }
    public static ModelCommand RemoveTooltips { get { return _removeTooltipsCmd; } }
    /// <summary>
    /// Assigned in the static constructor rather than by a field initializer.
    /// </summary>
    static public ModelCommand ShowLnk4Tooltips { get; private set; }
    public static ModelCommand ShowVMMap { get { return _VMMapCmd; } }
    public static ModelCommand PurgeOfflineDbItems { get { return _purgeOfflineDbItemsCmd; } }
    public static ModelCommand ClearDatabase { get { return _clearDatabaseCmd; } }
    public static ModelCommand RestartWatchers { get { return _restartWatchersCmd; } }
    public static ModelCommand TriggerGc { get { return _triggerGcCmd; } }
    public static ModelCommand ShowUiThreadInfoWindow { get { return _showUiThreadInfoWindowCmd; } }
    public static ModelCommand SimImport { get { return _simImportCmd; } }
    public static ModelCommand DumpNative { get { return _dumpNativeCmd; } }
    public static ModelCommand ToggleWatchNative { get { return _toggleWatchNativeCmd; } }
    public static ModelCommand ShowBarTool { get { return _showBarToolCmd; } }
    public static ModelCommand ShowBarToolNoActions { get { return _showBarToolNoActionsCmd; } }
    public static ModelCommand ShowSkinTestControl { get { return _showSkinTestControl; } }
    public static ModelCommand AppMinSize { get { return _appMinSize; } }
    public static ModelCommand ShowFocus { get { return _showFocus; } }
    public static ModelCommand RunGALROZATests { get { return _runGALROZATests; } }
    static public ModelCommand DescribeDevHelpers { get; private set; }

    public static ModelCommand MemDebugTriggerCollect { get { return _MemDebugTriggerCollect; } }
    public static ModelCommand MemDebugDumpObjects { get { return _MemDebugDumpObjects; } }
    static public ModelCommand TestErrorHandler { get; private set; }
    static public ModelCommand RunLiveScreenCapturing { get; private set; }
    static public StateModelCommand ChangeCloudServerType { get; private set; }

    /// <summary>
    /// Declared after the properties that return them; the initializers still run before any code
    /// outside the type can call those getters.
    /// </summary>
    static ModelCommand _MemDebugTriggerCollect = new ModelCommand(MemDebugTriggerCollectExec, null);
    static ModelCommand _MemDebugDumpObjects = new ModelCommand(MemDebugDumpObjectsExec, null);

    /// <summary>
    /// Builds the auto-property commands first, because InitCloudServerTypeCommandState writes the
    /// state of ChangeCloudServerType and would fail on a null command if it ran earlier.
    /// </summary>
    static DevToolsCommands()
    {
      DescribeDevHelpers = new ModelCommand(DescribeDevHelpersExec, null);
      ShowLnk4Tooltips = new ModelCommand(ShowLnk4TooltipsExec, null);
      TestErrorHandler = new ModelCommand(ErrorHandlerTestExec, null);
      RunLiveScreenCapturing = new ModelCommand(RunLiveScreenCapturingExec, RunLiveScreenCapturingCanExec);
      // The last argument, -1, is the initial integer state; it matches the value
      // InitCloudServerTypeCommandState uses when no cloud connector is registered.
      ChangeCloudServerType = new StateModelCommand(ChangeCloudServerTypeExec, null, -1);

      InitCloudServerTypeCommandState();
    }

    private static void MemDebugTriggerCollectExec(object param)
    {
      IDesktop desktop = PublicInterface.Get<IDesktop>();
      // The empty string argument is passed through unchanged; the desktop service does the work.
      desktop.CheckFromMemoryLeaks("");
    }

    private static void MemDebugDumpObjectsExec(object param)
    {
      IDesktop desktop = PublicInterface.Get<IDesktop>();
      desktop.PrintMemoryLeaks("");
    }

    /// <summary>
    /// Enables the command only while a thumbnail cache is present, which lets DeleteThumbnailsExec
    /// use the cache without a null check.
    /// </summary>
    static bool DeleteThumbnailsCanExec(object param)
    {
      ICache cache = Caches.ThumbnailCache;
      return (null != cache);
    }

    static void DeleteThumbnailsExec(object param)
    {
      ICache cache = Caches.ThumbnailCache;
      // Cancel or closing the box leaves the cache untouched; only OK reaches Clear.
      MessageBoxResult result = MessageBox.Show("Really delete all thumbnails?", "Delete thumbnails", MessageBoxButton.OKCancel);
      if (result != MessageBoxResult.OK)
        return;
      cache.Clear();
    }

    static bool VMMapCommandCanExec(object param)
    {
      return true;
    }

    static void VMMapExec(object param)
    {
      // Each run opens a fresh window and overwrites the previous reference, so only the most
      // recent window stays referenced here.
      _wnd = new VMMapWindow();
      _wnd.Show();
    }

    static bool RtCommandCanExec(object param)
    {
      return true;
    }

    /// <summary>
    /// Walks up visual parents and stops at the first Window. Example: for button → grid → window,
    /// the loop sets cur to grid, then to window, and breaks with par non-null, so it returns the
    /// window. If no Window is found, GetParent finally returns null and the topmost ancestor is
    /// returned; an element with no parent is returned unchanged.
    /// </summary>
    static DependencyObject GetRootElement(DependencyObject element)
    {
      DependencyObject cur = element;
      DependencyObject par = null;
      // get parent root
      while (null != (par = VisualTreeHelper.GetParent(cur)))
      {
        cur = par;
        if (par is Window)
          break;
      }
      if (null == par)
        return cur;
      return par;
    }

    static void RemoveTooltipsExec(object param)
    {
      IDesktop dt = PublicInterface.Get<IDesktop>();
      // Counters are cleared before the desktop tree so its log line is not mixed with an earlier
      // run.
      RTRemoveCnt = RTObjCnt = 0;

      RemoveTooltipsDo(GetRootElement(dt.GetDesktopCanvas()));
      DebugLog.Traceln(0, 0, "Desktop: found {0} objects, removed {1} tool tips", RTObjCnt, RTRemoveCnt);

      // Nested windows are swept one by one, each starting from its own root with fresh counters.
      Window[] wnds = dt.GetNestedWindows();
      for (int j = 0; j < wnds.GetLength(0); ++j)
      {
        RTRemoveCnt = RTObjCnt = 0;
        RemoveTooltipsDo(GetRootElement(wnds[j]));
        DebugLog.Traceln(0, 0, "Nested: found {0} objects, removed {1} tool tips", RTObjCnt, RTRemoveCnt);
      }
    }

    /// <summary>
    /// Depth-first over the visual tree only: every visited node raises RTObjCnt, and every
    /// non-null ToolTip that is cleared raises RTRemoveCnt. Content reachable only through the
    /// logical tree is not visited.
    /// </summary>
    static void RemoveTooltipsDo(DependencyObject root)
    {
      RTObjCnt++;
      if (root is FrameworkElement)
      {
        FrameworkElement fe = root as FrameworkElement;
        if (null != fe.ToolTip)
        {
          fe.ToolTip = null;
          RTRemoveCnt++;
        }
      }
      // Checked independently of the FrameworkElement case; a DependencyObject falls into at most
      // one of the two.
      if (root is FrameworkContentElement)
      {
        FrameworkContentElement fe = root as FrameworkContentElement;
        if (null != fe.ToolTip)
        {
          fe.ToolTip = null;
          RTRemoveCnt++;
        }
      }
      int cnt = VisualTreeHelper.GetChildrenCount(root);
      for (int i = 0; i < cnt; ++i)
      {
        DependencyObject node = VisualTreeHelper.GetChild(root, i);
        RemoveTooltipsDo(node);
      }
    }

    static void ShowLnk4TooltipsExec(object param)
    {
      // Sets a global debug flag; nothing here sets it back to false.
      LinkedToolTipEx.IsDebug = true;
    }
    private static bool _watching;
    static ICommandSequence _cmdSeq;
    static ICommandRegistry _cmdReg;

    /// <summary>
    /// Looked up on first use and cached; if the lookup returns null, the lookup runs again on the
    /// next access.
    /// </summary>
    private static ICommandRegistry CommandRegistry
    {
      get
      {
        if (null == _cmdReg)
          _cmdReg = PublicInterface.Get<ICommandRegistry>();
        return _cmdReg;
      }
    }

    /// <summary>
    /// Created once under the name "DevToolsCommands", with notifications dispatched on the
    /// application's dispatcher, so Application.Current must exist at first use.
    /// </summary>
    private static ICommandSequence CommandSequence
    {
      get
      {
        if (null == _cmdSeq)
        {
          ICommandSequenceManager csm = PublicInterface.Get<ICommandSequenceManager>();
          _cmdSeq = csm.CreateCommandSequence("DevToolsCommands", new WPFCommandNotificationDispatcher(Application.Current.Dispatcher));
        }
        return _cmdSeq;
      }
    }

    /// <summary>
    /// Shared can-execute check for the purge and clear commands: they are available only while the
    /// asset database query service is registered.
    /// </summary>
    static bool DbCommandCanExec(object param)
    {
      IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
      return null != query;
    }

    static void PurgeOfflineDbItemsExec(object param)
    {
      IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
      // Query XML selecting records whose Status field tests against the Offline flag; the flag's
      // numeric value is appended as the element text.
      string xql = "<SELECT FIELD=\"Status\" CONDITION=\"TST\">" + (uint)DbRecordStatusFlags.Offline + "</SELECT>";
      List<uint> ids = query.Query(xql);
      MessageBoxResult result = MessageBox.Show("Really purge " + ids.Count + " offline items from database?", "Purge offline items", MessageBoxButton.OKCancel);
      if (result != MessageBoxResult.OK)
        return;
      // A single remove command carries every matched id and runs through the shared command
      // sequence.
      IAssetDbRemoveRecordCmd cmd = CommandRegistry.CreateCommand<IAssetDbRemoveRecordCmd>();
      foreach (uint recId in ids)
        cmd.RecordIds.Add(recId);
      CommandSequence.Execute(cmd);
      // The same query runs again after execution; any ids it still returns are counted as records
      // that could not be deleted.
      ids = query.Query(xql);
      if (0 == ids.Count)
      {
        result = MessageBox.Show("All offline database records deleted.", "Purge offline items", MessageBoxButton.OK);
        return;
      }
      result = MessageBox.Show("Could not delete " + ids.Count + " records.\nPlease contact your administrator.", "Purge offline items", MessageBoxButton.OK);
    }

    /// <summary>
    /// Unlike the purge, records are removed one at a time directly through IAssetDb rather than
    /// through the command sequence.
    /// </summary>
    static void ClearDatabaseExec(object param)
    {
      MessageBoxResult result = MessageBox.Show("Really clear database?", "Clear database", MessageBoxButton.OKCancel);
      if (result != MessageBoxResult.OK)
        return;
      IAssetDb assetDb = PublicInterface.Get<IAssetDb>();
      IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
      // The unconditioned select serves as the full record list; success is reported only when
      // running it again returns no ids.
      List<uint> ids = query.Query("<SELECT />");
      foreach (uint recId in ids)
        assetDb.RemoveRecord(recId);
      ids = query.Query("<SELECT />");
      if (0 == ids.Count)
      {
        result = MessageBox.Show("All database records deleted.", "Clear database", MessageBoxButton.OK);
        return;
      }
      result = MessageBox.Show("Could not delete " + ids.Count + " records.\nPlease contact your administrator.", "Clear database", MessageBoxButton.OK);
    }

    /// <summary>
    /// Restarting is offered only while the watcher service is registered, so RestartWatchersExec
    /// calls it without a null check.
    /// </summary>
    static bool RestartWatchersCanExec(object param)
    {
      IAssetWatcherService svc = PublicInterface.Get<IAssetWatcherService>();
      return null != svc;
    }

    static void RestartWatchersExec(object param)
    {
      IAssetWatcherService svc = PublicInterface.Get<IAssetWatcherService>();
      // Stop comes before Start so that the service restarts in Normal mode.
      svc.Stop();
      svc.Start(AssetWatcherStartupMode.Normal);
    }

    static bool RunGALROZATestsCanExec(object param)
    {
      // Enabled only while an ITauLauncher service is registered.
      return PublicInterface.Get<ITauLauncher>() != null;
    }

    static void RunGALROZATestsExec(object param)
    {
      Window wnd = new Window();
      TestViewer viewer = new TestViewer();
      wnd.Content = viewer;
      viewer.DataContext = new TestViewerModel();
      wnd.WindowStartupLocation = WindowStartupLocation.CenterOwner;
      // Owned by the main window and centered on it; ShowDialog blocks the calling thread until
      // the test window closes.
      wnd.Owner = Application.Current.MainWindow;
      wnd.ShowInTaskbar = false;
      wnd.ShowDialog();
    }

    static void TriggerGcExec(object param)
    {
      // Three passes of collect plus waiting for finalizers, so objects released by finalizers in
      // one pass can be reclaimed in the next.
      for (int i = 0; i < 3; i++)
      {
        GC.Collect();
        GC.WaitForPendingFinalizers();
      }
      MessageBox.Show("Done", "Garbage Collection", MessageBoxButton.OK);
    }

    static void ShowUiThreadInfoWindowExec(object param)
    {
      // The observer window gets its own STA thread and dispatcher, so it keeps updating while the
      // calling thread is busy. The background flag keeps the thread from holding the process
      // open.
      Thread t = new Thread(new ParameterizedThreadStart(ThreadStartingPoint));
      t.IsBackground = true;
      t.SetApartmentState(ApartmentState.STA);
      // Passes the calling thread's dispatcher, which is the one the window observes.
      t.Start(System.Windows.Threading.Dispatcher.CurrentDispatcher);
    }

    static void ThreadStartingPoint(object threadParam)
    {
      System.Windows.Threading.Dispatcher dispatcher = threadParam as System.Windows.Threading.Dispatcher;
      // Created on this thread, so the window belongs to this thread's dispatcher; the Run call
      // below blocks until that dispatcher shuts down.
      UiThreadObserverWindow wnd = new UiThreadObserverWindow(dispatcher);
      wnd.Show();
      // enters message pump!!!
      System.Windows.Threading.Dispatcher.Run();
    }

    static void SimImportExec(object param)
    {
      // Runs on its own background thread so the many Sleep calls in the simulated import never
      // block the caller.
      Thread t = new Thread(new ThreadStart(SimImportThreadEntryPoint));
      t.IsBackground = true;
      t.SetApartmentState(ApartmentState.STA);
      t.Start();
    }

    /// <summary>
    /// Scripted import of two fake files: the job declares 2 files and 200 bytes (150 + 50). Each
    /// file is prepared, reports progress, is imported and is followed by a pause, and the job then
    /// ends.
    /// </summary>
    static void SimImportThreadEntryPoint()
    {
      MediaImportJobSummary jobInfo = new MediaImportJobSummary();
      jobInfo.TotalByteCount = 200;
      jobInfo.TotalFileCount = 2;
      IMediaImportAccess importAccess = PublicInterface.Get<IMediaImportAccess>();
      importAccess.BeginJob(jobInfo);
      Thread.Sleep(500);
      MediaImportFileMetaData fileInfo = new MediaImportFileMetaData();
      fileInfo.FileSize = 150;
      importAccess.PrepareFileImport("c:\\temp\\foobar.jpg", fileInfo);
      Thread.Sleep(500);
      // Reports 0, 5, …, 150: 31 reports spaced 200 ms apart, about 6.2 s in total.
      for (int i = 0; i <= 150; i += 5)
      {
        importAccess.ReportProgress(i);
        Thread.Sleep(200);
      }
      try
      {
        // A MediaImportException from the import is swallowed so the script continues to the
        // second file and EndJob.
        importAccess.ImportFile(new MediaImportFilePostMetaData());
      }
      catch (MediaImportException)
      {
        // ignore errors
      }
      Thread.Sleep(500);
      fileInfo = new MediaImportFileMetaData();
      fileInfo.FileSize = 50;
      importAccess.PrepareFileImport("c:\\temp\\greatpicture.jpg", fileInfo);
      Thread.Sleep(500);
      // Step 3 stops at 48, because the next value, 51, exceeds 50: 17 reports spaced 150 ms
      // apart.
      for (int i = 0; i <= 50; i += 3)
      {
        importAccess.ReportProgress(i);
        Thread.Sleep(150);
      }
      try
      {
        importAccess.ImportFile(new MediaImportFilePostMetaData());
      }
      catch (MediaImportException)
      {
        // ignore errors
      }
      Thread.Sleep(500);
      importAccess.EndJob();
    }

    static void ShowBarToolExec(object param)
    {
      // Adds a single sample tool with its flag set to true; ShowBarToolNoActionsExec adds two
      // tools with the flag set to false.
      SampleLibraryBarTool tool = new SampleLibraryBarTool("Sample Tool", true);
      IRichLibraryModel lib = PublicInterface.Get<IRichLibraryModel>();
      lib.AddBarTool(tool);
    }
    
    static void ShowBarToolNoActionsExec(object param)
    {
      SampleLibraryBarTool firstTool = new SampleLibraryBarTool("Sample Tool 1", false);
      SampleLibraryBarTool secondTool = new SampleLibraryBarTool("Sample Tool 2", false);
      IRichLibraryModel lib = PublicInterface.Get<IRichLibraryModel>();
      lib.AddBarTool(firstTool);
      lib.AddBarTool(secondTool);
    }

    static void DumpNativeExec(object param)
    {
      // Does nothing when the native debug service is absent; otherwise it logs every returned
      // entry between a header line and an end line.
      IDebugNGEBase dbg = PublicInterface.Get<IDebugNGEBase>();
      if (dbg != null)
      {
        string[] res = dbg.GetUnfinalizedNativeObjects();
        DebugLog.Traceln(0, 0, "NGEBase: Active Native Objects:");
        for (int i = 0; i < res.Length; ++i)
          DebugLog.Traceln(0, 0, res[i]);
        DebugLog.Traceln(0, 0, "NGEBAse: End ==================");
      }
    }

    static void ToggleWatchNativeExec(object param)
    {
      IDebugNGEBase dbg = PublicInterface.Get<IDebugNGEBase>();
      if (dbg != null)
      {
        // The flag flips only when the service exists, so it always matches whether the handler is
        // currently attached to that service's event.
        _watching = !_watching;
        if (_watching)
          dbg.ObjectCountChanged += OnObjectCountChanged;
        else
          dbg.ObjectCountChanged -= OnObjectCountChanged;
      }
    }

    static void OnObjectCountChanged(object sender, NativeObjectCountChangedEventArgs e)
    {
      DebugLog.Traceln(0, 0, "UPDATE:" + e.ClassName + " -->" + e.Count);
    }

    static void ShowSkinTestControlExec(object param)
    {
      // Toggles the skin's test window on each run; it is a no-op without a skin service.
      ISkin skin = PublicInterface.Get<ISkin>();
      if (null == skin)
        return;
      skin.ShowTestWindow = !skin.ShowTestWindow;
    }

    static void AppMinSizeExec(object param)
    {
      // Make main window small - easier for video capture.

      Application.Current.MainWindow.WindowState = WindowState.Normal;
      Application.Current.MainWindow.Width = 1024.0;
      Application.Current.MainWindow.Height = 600.0;
    }

    static void ShowFocusExec(object param)
    {
      // The command parameter must be a boxed bool; any other value, including null, is ignored.
      if (!(param is bool))
        return;

      bool bShow = (param as bool?).Value;

      if (bShow)
      {
        // Start with current focused element
        SetContextAdorner(Keyboard.FocusedElement as UIElement);
        // All three adorners start from the element that has keyboard focus now; later changes
        // come from the focus events and OnInputPostProcess.
        SetKeyboardFocusAdorner(Keyboard.FocusedElement as UIElement);
        SetLogicalFocusAdorner(Keyboard.FocusedElement as UIElement);

        // Listen to coming input messages
        InputManager.Current.PostProcessInput += OnInputPostProcess;
      }
      else
      {
        // The input hook is removed first, so OnInputPostProcess cannot recreate adorners while
        // they are being cleared.
        InputManager.Current.PostProcessInput -= OnInputPostProcess;

        SetContextAdorner(null);
        SetKeyboardFocusAdorner(null);
        SetLogicalFocusAdorner(null);
      }
    }

    /// <summary>
    /// Removes any previous context adorner, then walks up visual parents until an element with a
    /// non-empty command context is found and frames it in yellow. If the walk reaches null, or a
    /// parent that is not a UIElement, no context adorner is shown.
    /// </summary>
    static void SetContextAdorner(UIElement ui)
    {
      // Cleanup old
      if (_contextAdorner != null && _contextAdornerLayer != null)
      {
        _contextAdornerLayer.Remove(_contextAdorner);
      }

      _contextAdorner = null;
      _contextAdornerLayer = null;

      // Look up nearest context
      string strContext = "";
      while (ui != null && string.IsNullOrEmpty(strContext))
      {
        strContext = Braveren.AppFramework.WPF.CommandRegistry.GetContext(ui);
        if (string.IsNullOrEmpty(strContext))
          ui = VisualTreeHelper.GetParent(ui) as UIElement;
      }

      if (ui != null)
      {
        // GetAdornerLayer returns null when the element has no adorner layer above it; in that
        // case nothing is drawn.
        _contextAdornerLayer = AdornerLayer.GetAdornerLayer(ui);

        if (_contextAdornerLayer != null)
        {
          _contextAdorner = new ContextFrameAdorner(ui, Colors.Yellow, 1.0);
          _contextAdornerLayer.Add(_contextAdorner);
        }
      }
    }

    /// <summary>
    /// Only one element carries the LostKeyboardFocus handler at a time: the old handler is
    /// detached before the old adorner is removed, and a new one is attached only if an adorner was
    /// actually created.
    /// </summary>
    static void SetKeyboardFocusAdorner(UIElement ui)
    {
      // Cleanup old
      if (null != _keyboardFocusAdorner && null != _keyboardFocusAdornerLayer)
      {
        _keyboardFocusAdorner.AdornedElement.LostKeyboardFocus -= OnUILostKeyboardFocus;
        _keyboardFocusAdornerLayer.Remove(_keyboardFocusAdorner);
      }
      _keyboardFocusAdorner = null;
      _keyboardFocusAdornerLayer = null;

      // Set new
      if (ui != null)
      {
        // When no layer exists, _keyboardFocusAdorner stays null, so OnInputPostProcess tries to
        // initialize all three adorners again on the next input.
        _keyboardFocusAdornerLayer = AdornerLayer.GetAdornerLayer(ui);

        if (_keyboardFocusAdornerLayer != null)
        {
          _keyboardFocusAdorner = new FrameAdorner(ui, Colors.Red, 2.0);
          _keyboardFocusAdornerLayer.Add(_keyboardFocusAdorner);
        }
      }

      if (_keyboardFocusAdorner != null && _keyboardFocusAdorner.AdornedElement != null)
      {
        _keyboardFocusAdorner.AdornedElement.LostKeyboardFocus += OnUILostKeyboardFocus;
      }
    }

    /// <summary>
    /// Adorns the element with logical focus. If ui itself is not focused, the method moves to ui's
    /// focus scope, requires keyboard focus within that scope, and uses the scope's focused
    /// element. Any failed step returns with no adorner and no handler attached.
    /// </summary>
    static void SetLogicalFocusAdorner(UIElement ui)
    {
      // Cleanup old
      if (null != _logicalFocusAdorner && null != _logicalFocusAdornerLayer)
      {
        _logicalFocusAdorner.AdornedElement.LostFocus -= OnUILostFocus;
        _logicalFocusAdornerLayer.Remove(_logicalFocusAdorner);
      }
      _logicalFocusAdorner = null;
      _logicalFocusAdornerLayer = null;

      // Set new
      if (ui != null)
      {
        if (!ui.IsFocused)
        {
          ui = FocusManager.GetFocusScope(ui) as UIElement;
          if (ui == null)
            return;

          if (!ui.IsKeyboardFocusWithin)
            return;

          ui = FocusManager.GetFocusedElement(ui) as UIElement;
          if (ui == null)
            return;
        }

        _logicalFocusAdornerLayer = AdornerLayer.GetAdornerLayer(ui);

        if (_logicalFocusAdornerLayer != null)
        {
          // Green with an inset of 4, so it sits inside the red keyboard frame (inset 2) when both
          // adorn the same element.
          _logicalFocusAdorner = new FrameAdorner(ui, Colors.LightGreen, 4.0);
          _logicalFocusAdornerLayer.Add(_logicalFocusAdorner);
        }
      }

      if (_logicalFocusAdorner != null && _logicalFocusAdorner.AdornedElement != null)
      {
        _logicalFocusAdorner.AdornedElement.LostFocus += OnUILostFocus;
      }
    }

    /// <summary>
    /// Keyboard focus moved, so all three adorners follow the new element; each setter first
    /// detaches from the old one.
    /// </summary>
    static void OnUILostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
    {
      // When keyboard focus moved, update logical focus and context adorners.
      SetKeyboardFocusAdorner(e.NewFocus as UIElement);
      SetLogicalFocusAdorner(e.NewFocus as UIElement);
      SetContextAdorner(e.NewFocus as UIElement);
    }

    /// <summary>
    /// Recomputes only the logical adorner, starting from whatever currently holds keyboard focus.
    /// </summary>
    static void OnUILostFocus(object sender, RoutedEventArgs e)
    {
      // When logical focus is switched, also update logical focus and context adorners.
      SetLogicalFocusAdorner(Keyboard.FocusedElement as UIElement);
    }

    /// <summary>
    /// Runs after every input event while the display is on, but acts only when no keyboard adorner
    /// exists and some element has keyboard focus.
    /// </summary>
    static void OnInputPostProcess(object sender, ProcessInputEventArgs e)
    {
      // Keyboard focus is uninitialized, set to current focused element.
      if (null == _keyboardFocusAdorner && Keyboard.FocusedElement != null)
      {
        SetKeyboardFocusAdorner(Keyboard.FocusedElement as UIElement);
        SetLogicalFocusAdorner(Keyboard.FocusedElement as UIElement);
        SetContextAdorner(Keyboard.FocusedElement as UIElement);
      }
    }

    /// <summary>
    /// Draws a colored frame inset by distance around the adorned element, labeled with the
    /// element's short type name. It ignores hit testing, so clicks reach the element below it.
    /// Construction reads three font resources with FindResource, which throws when a key cannot be
    /// found.
    /// </summary>
    class FrameAdorner : Adorner
    {
      public FrameAdorner(UIElement AdornedElement, Color color, double distance)
        : base(AdornedElement)
      {
        _color = color;
        _distance = distance;
        IsHitTestVisible = false;

        // Load the look and feel once on construction.
        FontFamily fontFamily = (FontFamily)Application.Current.FindResource("Skin02_Default_FontFamily");
        FontWeight fontWeight = (FontWeight)Application.Current.FindResource("Skin02_Default_FontWeight");
        FontStyle fontStyle = (FontStyle)Application.Current.FindResource("Skin02_Default_FontStyle");

        _typeFace = new Typeface(fontFamily, fontStyle, fontWeight, FontStretches.Medium);
      }

      protected Color _color;
      protected double _distance;
      protected Typeface _typeFace;
      private double _fontSize;

      /// <summary>
      /// Starts from the element's DesiredSize and insets each side by distance only when both
      /// dimensions exceed twice that value. Example: 100×30 with distance 4 gives (4, 4, 92, 22);
      /// a height of 8 with distance 4 fails the check, and the full rect is kept.
      /// </summary>
      protected Rect GetAdornedElementrect()
      {
        Rect adornedElementRect = new Rect(AdornedElement.DesiredSize);

        if (adornedElementRect.Width > 2.0 * _distance && adornedElementRect.Height > 2.0 * _distance)
        {
          adornedElementRect = new Rect(
            adornedElementRect.Left + _distance,
            adornedElementRect.Top + _distance,
            adornedElementRect.Width - 2.0 * _distance,
            adornedElementRect.Height - 2.0 * _distance
            );
        }
 
        return adornedElementRect;
     }

      protected override void OnRender(DrawingContext drawingContext)
      {
        Rect adornedElementRect = GetAdornedElementrect();

        // The pen is always 2 units wide; distance controls only the inset and the text offset.
        Pen myPen = new Pen(new SolidColorBrush(_color), 2);
        drawingContext.DrawRectangle(null, myPen, adornedElementRect);

        // Full type name; the Substring after the last '.' leaves the short name, and a name with
        // no '.' gives LastIndexOf −1 and is kept whole.
        string controlName = AdornedElement.GetType().ToString();

        FormattedText text = new FormattedText(
          controlName.Substring(controlName.LastIndexOf('.') + 1),
          System.Globalization.CultureInfo.CurrentCulture,
          FlowDirection.LeftToRight,
          _typeFace, 8, myPen.Brush);
        Point p = adornedElementRect.TopLeft;
        // Text starts 3 + 2×distance from the inset corner: with distance 2 that is 7 units right
        // and down.
        p.Offset(3.0 + 2.0 * _distance, 3.0 + 2.0 * _distance);
        drawingContext.DrawText(text, p);
      }
    }

    /// <summary>
    /// Adds one text line per input binding of the adorned element, stacked 13 units apart below
    /// the base label in size-10 text.
    /// </summary>
    class ContextFrameAdorner : FrameAdorner
    {
      public ContextFrameAdorner(UIElement AdornedElement, Color color, double distance)
        : base(AdornedElement, color, distance)
      {
      }

      protected override void OnRender(DrawingContext drawingContext)
      {
        base.OnRender(drawingContext);

        Pen myPen = new Pen(new SolidColorBrush(_color), 2);

        Rect adornedElementRect = GetAdornedElementrect();
        // Render inputbindings
        Point p = adornedElementRect.TopLeft;
        p.Offset(3.0 + 2.0 * _distance, 3.0 + 2.0 * _distance);

        foreach (InputBinding ib in AdornedElement.InputBindings)
        {
          string theLine = "";
          if (ib.Gesture != null)
          {
            // SingleKeyGesture is tested first, so it is rendered with its own ToString and not by
            // the KeyGesture formatting.
            if (ib.Gesture is SingleKeyGesture) 
            {
              theLine = ib.Gesture.ToString();
            }
            else if (ib.Gesture is KeyGesture)
            {
              KeyGesture kg = ib.Gesture as KeyGesture;
              // Example: Ctrl+S gives "Control + S"; a gesture without modifiers gives just the
              // key name.
              theLine = kg.Modifiers != 0 ? string.Format("{0} + {1}", kg.Modifiers, kg.Key) : string.Format("{0}", kg.Key);
            }
          }
          if (ib.Command is ModelCommand)
          {
            theLine += " -> " + (ib.Command as ModelCommand).ExecuteName;
          }
          else if (ib.Command is RoutedCommand)
          {
            theLine += " -> " + (ib.Command as RoutedCommand).Name;
          }
          // A binding with no recognized gesture and no recognized command produces an empty line,
          // which is neither drawn nor advances the position.
          if (theLine != "")
          {
            p.Offset(0.0, 13.0);
            FormattedText text = new FormattedText(
              theLine,
              System.Globalization.CultureInfo.CurrentCulture,
              FlowDirection.LeftToRight,
              _typeFace, 10, myPen.Brush);
            drawingContext.DrawText(text, p);
          }
        }
      }
    }
    static void ErrorHandlerTestExec(object param)
    {
      // Raises one sample of each report kind in turn: two modal errors (plain, and yes/no
      // confirmation), then a warning and an info message.
      IErrorHandler h = PublicInterface.Get<IErrorHandler>();
      // SEVERITY_MODAL_ERROR tests
      h.ReportModalError(null, "DevTools", "Sample Modal Error Message", "ErrorHandler test");
      h.ReportModalError(null, "DevTools", "Sample modal error with options. Do you want to continue?", "ErrorHandler test", ErrorModalOptions.YesNoOptions | ErrorModalOptions.ConfirmationDialog);
      // SEVERITY_WARNING test
      h.ReportWarning("DevTools", "Sample warning message", "sample warning");
      // SEVERITY_INFO test
      h.ReportInfo("DevTools", "Sample info message", "sample info");
    }

    static bool RunLiveScreenCapturingCanExec(object param)
    {
      // Enabled only while the capture executable exists at this fixed location.
      return System.IO.File.Exists(@"C:\Temp\LSC\VSSCap.exe");
    }

    /// <summary>
    /// The parameter must be a string. "1" starts the capture process and returns at once. Any
    /// other string starts it, hides the main window, blocks the UI thread until the process exits,
    /// shows the window again and then imports the produced file.
    /// </summary>
    static void RunLiveScreenCapturingExec(object param)
    {
      if (!(param is string))
        return;
      // Program path
      string programPath = @"C:\Temp\LSC\";
      string slnPath = @"C:\Temp\LSC\";

      // Default file name
      string defFileName = @"ScreenCapture";
      // Default file format
      string defFileFormat = @"wmv";

      Process billProcess;

      bool bOneMin = true;
      string paramText = (param as string);
      bOneMin = paramText == "1";
      if (bOneMin)
      {
        var filePath = System.IO.Path.Combine(programPath, "VSSCap.exe");

        // Start the Source Capture process (VSSCap)
        billProcess = Process.Start(filePath, @"path=" + slnPath + " filename=" + defFileName);
        return;
      }
      else
      {
        // Create the export file, start VSSCap
        var filePath = System.IO.Path.Combine(programPath, "VSSCap.exe");
        var paramString = string.Format(@"path=" + slnPath + " filename=" + defFileName);

        // Start the Source Capture process (VSSCap)
        billProcess = Process.Start(filePath, paramString);

        // Hide Cloud Manager
        Application.Current.MainWindow.Hide();
        
        // Wait for VSSCap finish exporting...
        billProcess.WaitForExit();

        // Show Cloud Manager
        Application.Current.MainWindow.Show();
      }
      // Reached only from the waiting branch; builds the folder plus "ScreenCapture" plus ".wmv".
      string filepath = string.Format(@"{0}.{1}", System.IO.Path.Combine(slnPath, defFileName), defFileFormat);
      AddObjectIntoDatabase(filepath);
    }

    /// <summary>
    /// Imports a single file only when the path is non-empty, the import service exists and the
    /// file is on disk. The job is flagged to keep and join the latest import collection, and
    /// EndJob runs even when ImportFile throws a MediaImportException.
    /// </summary>
    static void AddObjectIntoDatabase(string filepath)
    {
      IMediaImportAccess mia = Braveren.AppFramework.PublicInterface.Get<IMediaImportAccess>();
      if (!String.IsNullOrEmpty(filepath) && mia != null && System.IO.File.Exists(filepath))
      {
        MediaImportJobSummary jobInfo = new MediaImportJobSummary();
        jobInfo.TotalFileCount = 1;
        jobInfo.KeepLatestImportCollection = true;
        jobInfo.AddToLatestImportCollection = true;
        mia.BeginJob(jobInfo);
        mia.PrepareFileImport(filepath, null);
        try
        {
          mia.ImportFile(null);
        }
        catch (MediaImportException)
        {
          // ignore errors
        }
        mia.EndJob();
      }
    }
    /// <summary>
    /// Copies the connector's current server into the state command as an integer, or -1 when no
    /// connector is registered; it is public so callers can resynchronize the state.
    /// </summary>
    public static void InitCloudServerTypeCommandState()
    {
      int bsState = -1;
      IULSCloudConnector cc = PublicInterface.Get<IULSCloudConnector>();
      if (cc != null)
      {
        bsState = (int)cc.ConnectionServer;
      }

      ChangeCloudServerType.IntState = bsState;
    }

    /// <summary>
    /// The parameter is an integer in string form. Example: "2" sets the connector's server to enum
    /// value 2, writes 2 to the "CloudManager"/"Server" setting and sets IntState to 2. A missing
    /// settings service returns after the connector has changed but before the setting and the
    /// state are updated.
    /// </summary>
    static void ChangeCloudServerTypeExec(object Param)
    {
      if (!(Param is string))
        return;
      IULSCloudConnector cc = PublicInterface.Get<IULSCloudConnector>();
      if (cc == null)
        return;

      int paramValue = 0;
      if (!int.TryParse(Param as string, out paramValue))
        return;
      cc.ConnectionServer = (BraverenWebServiceServer) paramValue;

      ISettings settings = PublicInterface.Get<ISettings>();
      if (settings == null)
        return;

      settings.WriteSettingInt("CloudManager", "Server", (int)cc.ConnectionServer);
      ChangeCloudServerType.IntState = paramValue;
    }

    /// <summary>
    /// Shows fixed help text only; it changes nothing.
    /// </summary>
    private static void DescribeDevHelpersExec(object param)
    {
      MessageBox.Show(
        "Ctrl + Alt when opening library context menus: Enable item position tooltip. (Debug only)",
        "Various development helpers", MessageBoxButton.OK);
    }
  }
}
