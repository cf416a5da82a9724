/*
 * Adds scene-related context-menu actions for video assets to a media library model and opens
 * scene detection dialogs. Init registers a separator and several dynamic item actions, and must
 * run before the other members, which use the stored model and view. Each factory returns zero or
 * more ItemActions, depending on whether the scenes view is active and what record was clicked.
 * The chosen actions switch the scenes view on or off, open the info player, create a clip, or
 * build a SceneDetectionModel and show it in a modal SceneDetectionWindow. Shutdown undoes the
 * registrations. Through static fields, the first instance to call Init also listens to import
 * notifications and shows the detection dialog when a finished import is marked for automatic
 * scene detection.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.AssetWatcherService;
using Braveren.NGStudio.EditorComponents.Util;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Automated scene detection
    /// </summary>
    class SceneDetection
    {
        #region Data members

        /// <summary>
        /// media library model
        /// </summary>
        IMediaLibraryModel _libraryModel;

        /// <summary>
        /// window
        /// </summary>
        IView _libraryView;

       
        /// <summary>
        /// video type
        /// </summary>
        uint _videoType;

        /// <summary>
        /// live import notifications
        /// </summary>        
        static IAssetDbImport _dbImport;

        /// <summary>
        /// First instance attached - subsequent instances shall not attach twice
        /// </summary>
        static int _instanceAttachedToImport;
        #endregion

        #region Public methods

        /// <summary>
        /// Register the biplane components
        /// </summary>
        public void Init(IMediaLibraryModel libraryModel, IView libraryView)
        {
            // Kept for the callbacks below, which run later from the context menu.
            _libraryModel = libraryModel;
            _libraryView = libraryView;

            // get types
            _videoType = AssetDbHelper.GetTypeId("Video");

            // Actions registered with this set are limited to the video type. Several actions are
            // also registered a second time with a null set, and the same factory then decides by
            // its dbObject argument whether to offer anything.
            AssetTypeSet set = new AssetTypeSet(new uint[] { _videoType });

            // === Add biplane separator ===
            _libraryModel.RegisterSeparatorAction(set, 149);

            // === Add biplane actions ===

            // show scenes
            _libraryModel.RegisterDynamicItemAction(set, "scenes", "Show scenes", OnItemCreateShowScenesActions, 150);

            ItemAction itemAction;

            // edit scenes
            itemAction = _libraryModel.RegisterDynamicItemAction(set, "edit", "Edit scenes", OnItemCreateEditScenes, 151);
            // Keeps Edit scenes in the menu while the scenes view is shown.
            itemAction.IsAvailableInScenesView = true;

            itemAction = _libraryModel.RegisterDynamicItemAction(null, "edit", "Edit scenes", OnItemCreateEditScenes, 151);
            itemAction.IsAvailableInScenesView = true;


            // leave scenes
            itemAction = _libraryModel.RegisterDynamicItemAction(null, "leave scenes", "Leave scenes view", OnItemCreateLeaveScenesViewActions, 155);
            itemAction.IsAvailableInScenesView = true;


            // detect scenes
            itemAction = _libraryModel.RegisterDynamicItemAction(set, "detect", "detect", OnItemCreateDetectScenes, 152);
            itemAction.IsAvailableInScenesView = true;

            // Same factory as the registration above, but with a null set and a different number.
            itemAction = _libraryModel.RegisterDynamicItemAction(null, "detect", "detect", OnItemCreateDetectScenes, 153);
            itemAction.IsAvailableInScenesView = true;


            // Create clip is registered only for the video set, and its factory offers it only
            // inside the scenes view.
            itemAction = _libraryModel.RegisterDynamicItemAction(set, "CreateClip", "CreateClip", OnItemCreateCreateClip, 112);
            itemAction.IsAvailableInScenesView = true;

            // live scene detection on imported media

            if (_dbImport == null)
            {
                // The subscription lives in static fields, so later instances skip it. The hash
                // code marks which instance subscribed, so that only that instance detaches in
                // Shutdown.
                _dbImport = PublicInterface.Get<IAssetDbImport>();
                _dbImport.ImportStatusChanged += OnImportStatusChanged;
                _instanceAttachedToImport = GetHashCode();
            }
        }



        /// <summary>
        /// create action to create a clip
        /// </summary>
        List<ItemAction> OnItemCreateCreateClip(IDbObject dbObject, ItemAction action)
        {
            List<ItemAction> actions = new List<ItemAction>();

            // Returns an empty list unless the scenes view is active and the CreateClip feature is
            // enabled. The model must also implement IFeatureService for this lookup.
            if ((_libraryModel.IsScenesViewActive == false) ||
                (_libraryModel as IFeatureService).IsFeatureEnabled[PixieFeatureenum.PixieFeature_CreateClip.ToString()] == false)
            {
                return actions;
            }
            ItemAction scenesAction = new ItemAction();
            scenesAction.Label = StringTranslator.GetString("ScenesView.CreateClip");

            scenesAction.ActionCallback = OnCreateClip;
            actions.Add(scenesAction);

            return actions;
        }

        /// <summary>
        /// Create a new clip from the scenes
        /// </summary>
        void OnCreateClip(IDbObject dbObject, Object dummy, IMediaLibraryModel libraryModel)
        {
            // The second argument is not used; the clip is built from the clicked object only.
            MediaBrowserBackEnd.CreateLibraryClip(dbObject);
        }

        /// <summary>
        /// Create action to leave scenes view actions
        /// </summary>
        /// <param name="dbObject"></param>
        /// <returns></returns>
        List<ItemAction> OnItemCreateLeaveScenesViewActions(IDbObject dbObject, ItemAction action)
        {
            List<ItemAction> actions = new List<ItemAction>();

            // Leaving is offered only while the scenes view is active.
            if (_libraryModel.IsScenesViewActive == false)
            {
                return actions;
            }

            ItemAction scenesAction = new ItemAction();
            scenesAction.Label = StringTranslator.GetString("SceneDetection.contextMenuLeaveScenesViewString");

            scenesAction.ActionCallback = OnLeaveScenesView;
            actions.Add(scenesAction);

            return actions;
        }

        /// <summary>
        /// Create action to show scenes
        /// </summary>
        List<ItemAction> OnItemCreateShowScenesActions(IDbObject dbObject, ItemAction action)
        {
            List<ItemAction> actions = new List<ItemAction>();
            // The model decides from the current selection whether scenes can be shown; otherwise
            // no entry is produced.
            if (_libraryModel.CanShowScenesFromSelection)
            {
                ItemAction showScenesAction = new ItemAction();
                showScenesAction.Label = StringTranslator.GetString("SceneDetection.contextMenuShowScenesString");
                showScenesAction.ActionCallback = OnShowScenes;
                actions.Add(showScenesAction);
            }

            return actions;
        }

        /// <summary>
        /// create a scenes list from the selected master  - show scenes view
        /// </summary>
        void OnShowScenes(IDbObject dbObject, Object dummy, IMediaLibraryModel libraryModel)
        {
            // An offline record does not open the scenes view. The user may be offered a relink of
            // that single object instead.
            if (dbObject is IDbObject && dbObject.Record != null && ((dbObject.Record.StatusFlags & DbRecordStatusFlags.Offline) != 0))
            {
                List<IDbObject> allDbObjsWithMissingMedia = new List<IDbObject>() { dbObject };
                IMissingMediaModel missingDataModel = PublicInterface.Get<IMissingMediaModel>();
                if (missingDataModel != null && missingDataModel.ShowRelinkNotification())
                {
                    missingDataModel.RelinkMedia(allDbObjsWithMissingMedia);
                }
            }
            else
            {
                libraryModel.IsScenesViewActive = true;
            }
        }

        /// <summary>
        /// Leave Scenes View
        /// </summary>
        void OnLeaveScenesView(IDbObject dbObject, Object dummy, IMediaLibraryModel libraryModel)
        {
            libraryModel.IsScenesViewActive = false;
        }

        /// <summary>
        /// Create actions for showing Detect Scenes
        /// </summary>
        List<ItemAction> OnItemCreateDetectScenes(IDbObject dbObject, ItemAction action)
        {
            List<ItemAction> actions = new List<ItemAction>();

            // A null dbObject gets detect entries only inside the scenes view, and always with
            // Remove. A non-null object must be a video master record, not a DbSubRecord, and gets
            // Remove only if its HasSceneInformation flag is set.
            if (dbObject == null)
            {
                if (_libraryModel.IsScenesViewActive)
                {
                    // scene detection on scenes view
                    AddDetectActions(action, actions, true);
                }
            }
            else
            {
                if ((dbObject.Record.AssetType == _videoType) && 
                  (!(dbObject.Record is DbSubRecord)))
                {
                    AddDetectActions(action, actions, (dbObject.Record.StatusFlags & DbRecordStatusFlags.HasSceneInformation) != 0);
                }
            }

            return actions;
        }

        /// <summary>
        /// Create actions for edit scenes
        /// </summary>
        List<ItemAction> OnItemCreateEditScenes(IDbObject dbObject, ItemAction action)
        {
            List<ItemAction> actions = new List<ItemAction>();

            // A null object is allowed only in the scenes view, and sub-records never get the
            // entry.
            if (dbObject == null && !_libraryModel.IsScenesViewActive)
            {
                return actions;
            }

            if (dbObject is IDbObject && dbObject.Record is DbSubRecord)
            {
                return actions;
            }

            ItemAction editScenesAction = new ItemAction();

            editScenesAction.Label = StringTranslator.GetString("SceneDetection.contextMenuEditScenesString");
            editScenesAction.ActionCallback = OnEditScenes;
            actions.Add(editScenesAction);
            
            return actions;
        }

        /// <summary>
        /// enable edit mode for scenes and show the window
        /// </summary>
        void OnEditScenes(IDbObject dbObject, Object sceneTypeIdObj, IMediaLibraryModel libraryModel)
        {
            // Switches the scenes view on if needed. If the view is already active and nothing is
            // selected, the first record in the view is selected before the info player is shown
            // in Scenes mode.
            if (!libraryModel.IsScenesViewActive)
            {
                libraryModel.IsScenesViewActive = true;
            }
            else if (libraryModel.SelectedRecords.Count == 0 && libraryModel.AssetRecordView.Count > 0)
            {
                libraryModel.SingleSelect(libraryModel.AssetRecordView[0]);
            }

            InfoPlayerWindow.EnsureVisible(libraryModel, InfoPlayerMode.Scenes);
        }

        /// <summary>
        /// adds sub entries for scene detection
        /// </summary>
        void AddDetectActions(ItemAction mainAction, List<ItemAction> actions, bool hasScenes)
        {
            ItemAction action;

            action = new ItemAction();
            action.Label = StringTranslator.GetString("SceneDetection.contextMenuDetectContentString");
            action.ActionCallback = OnDetectScenes;
            action.Tag = "C";
            actions.Add(action);

            action = new ItemAction();
            action.Label = StringTranslator.GetString("SceneDetection.contextMenuDetectDateTimeString");
            action.ActionCallback = OnDetectScenes;
            action.Tag = "D";
            actions.Add(action);

            action = new ItemAction();
            action.Label = StringTranslator.GetString("SceneDetection.contextMenuDetectTimeIntervalString");
            action.ActionCallback = OnDetectScenes;
            action.Tag = "I";
            actions.Add(action);

            // Removal is listed last and only when scenes already exist.
            if (hasScenes)
            {
                action = new ItemAction();
                action.Label = StringTranslator.GetString("SceneDetection.contextMenuDetectRemoveString");
                action.ActionCallback = OnDetectScenes;
                action.Tag = "R";
                actions.Add(action);
            }
        }

        /// <summary>
        /// Unregister the biplane components
        /// </summary>
        public void Shutdown()
        {
            // The separator and all item actions registered in Init are unregistered here.
            _libraryModel.UnregisterSeparatorAction(149);

            _libraryModel.UnregisterItemAction(OnItemCreateEditScenes);

            _libraryModel.UnregisterItemAction(OnItemCreateLeaveScenesViewActions);

            _libraryModel.UnregisterItemAction(OnItemCreateDetectScenes);

            _libraryModel.UnregisterItemAction(OnItemCreateShowScenesActions);

            _libraryModel.UnregisterItemAction(OnItemCreateCreateClip);

            // Only the instance that subscribed detaches; clearing the static field lets a later
            // Init subscribe again.
            if (_dbImport != null && GetHashCode() == _instanceAttachedToImport)
            {
                _dbImport.ImportStatusChanged -= OnImportStatusChanged;
                _dbImport = null;
            }
        }

        /// <summary>
        /// user wants to detect scenes
        /// </summary>
        void OnDetectScenes(IDbObject dbObject, Object sceneTypeIdObj, IMediaLibraryModel libraryModel)
        {
            IList<IDbObject> dbObjects;

            // With no clicked object, the target is the master record of the current scenes view.
            // Otherwise every selected object of the video type is processed, not only the clicked
            // one.
            if (dbObject == null)
            {
                dbObject = _libraryModel.GetDbObject(_libraryModel.CurrentViewFilter.ScenesViewMasterRecordId);
                dbObjects = new List<IDbObject>();
                dbObjects.Add(dbObject);
            }
            else
            {
                dbObjects = new List<IDbObject>(_libraryModel.SelectedDbObjects.Where(dbo => dbo.Record.AssetType == _videoType));
            }

            // The tag of the chosen entry. A null or unknown tag leaves the model's default
            // detection type and keeps removeScenes false.
            string sceneTypeId = sceneTypeIdObj as string;

            bool removeScenes = false;

            // Converted with as to MediaLibraryModel, so any other model implementation arrives
            // here as null.
            SceneDetectionModel model = new SceneDetectionModel(_libraryModel as MediaLibraryModel, dbObjects);

            Window ownerWindow = Window.GetWindow(_libraryView.UIElement);

            if (sceneTypeId != null)
            {
                switch (sceneTypeId)
                {
                    case "C": // by content
                        model.DetectionType = SceneDetectionType.Content;
                        break;

                    case "D": // by captureDateTime
                        model.DetectionType = SceneDetectionType.DateAndTime;
                        break;

                    case "I": // time interval
                        {
                            double timeIntervalSeconds;
                            double timeIntervalFrameRate;

                            // A cancelled query or mismatched frame lengths return before any
                            // detection window opens.
                            if (!QueryTimeIntervalWithFrames(ownerWindow, dbObjects, out timeIntervalSeconds, out timeIntervalFrameRate))
                            {
                                // canceled
                                return;
                            }

                            model.DetectionType = SceneDetectionType.Interval;
                            model.TimeIntervalSeconds = timeIntervalSeconds;
                            model.TimeIntervalFrameRate = timeIntervalFrameRate;

                            break;
                        }

                    case "R":
                        // Removal only sets a flag on the window; the detection type stays at its
                        // default.
                        removeScenes = true;
                        break;
                }
            }


            SceneDetectionWindow window = new SceneDetectionWindow();

            window.Owner = ownerWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.Title = StringTranslator.GetString("SceneDetection.DialogWindowTitleString");
            window.DataContext = model;
            window.RemoveScenes = removeScenes;
            // ShowDialog blocks until the window closes, and only then is the model shut down.
            window.ShowDialog();

            model.Shutdown();
        }

        /// <summary>
        /// shows popup instructing operator to enter frame rate and timespan
        /// </summary>
        bool QueryTimeIntervalWithFrames(Window ownerWindow, IList<IDbObject> dbObjects, out double timeIntervalSeconds, out double timeIntervalFrameRate)
        {
            // The outputs are zeroed first, because every early return below must still assign
            // them.
            timeIntervalSeconds = 0;
            timeIntervalFrameRate = 0;

            MTime frameRate = MTime.Unassigned;

            bool first = true;

            // All objects must share the first object's frame length; the first mismatch shows a
            // warning and aborts. An empty list leaves frameRate unassigned and ends in the error
            // below.
            foreach (IDbObject dbObject in dbObjects)
            {
                if (first)
                {
                    frameRate = dbObject.Record.FrameLength;
                    first = false;
                }
                else
                {
                    if (dbObject.Record.FrameLength != frameRate)
                    {
                        BraverenMessageBox.Show(ownerWindow, StringTranslator.GetString("SceneDetection.FramerateWarningString"),
                            StringTranslator.GetString("SceneDetection.DialogWindowTitleString"),
                            MessageBoxButton.OK, MessageBoxImage.Exclamation);

                        return false;
                    }
                }
            }

            // A missing or infinite frame length cannot give a rate, so the user is told to
            // re-import.
            if (!frameRate.IsAssigned || frameRate.IsInfinity)
            {
                BraverenMessageBox.Show(ownerWindow, "The database entry for the selected clip has no frame rate. Please re-import this file.", 
                            "Scene detection",
                            MessageBoxButton.OK, MessageBoxImage.Hand);
                return false;
            }

            // Takes the reciprocal of the frame length; for example, a length of 0.04 gives 25.
            double frameRateDouble = 1 / (double)frameRate;

            double intervalSec;

            if (!QueryTimeInterval(ownerWindow, frameRateDouble, out intervalSec))
            {
                return false;
            }

            timeIntervalSeconds = intervalSec;
            timeIntervalFrameRate = frameRateDouble;
            return true;
        }



        /// <summary>
        /// shows popup instructing operator to enter timespan
        /// </summary>
        bool QueryTimeInterval(Window ownerWindow, double frameRate, out double intervalSec)
        {
            // The mouse position relative to the main window is converted so the interval window
            // opens at the pointer.
            Point p = Screen.PointToNormalizedScreen(Application.Current.MainWindow, Mouse.GetPosition(Application.Current.MainWindow));

            IntervalToolWindow iWindow = new IntervalToolWindow(frameRate);

            iWindow.Owner = ownerWindow;
            iWindow.Title = StringTranslator.GetString("SceneDetection.IntervalWindowTitle");
            iWindow.Left = p.X;
            iWindow.Top = p.Y;

            iWindow.ShowDialog();
            // DialogResult is nullable, so only an explicit true counts. A zero or negative time
            // is then still reported as failure.
            if (iWindow.DialogResult != null && (bool)iWindow.DialogResult)
            {
                intervalSec = iWindow.Time;
                return intervalSec > 0;

            }
            else
            {
                intervalSec = 0;
                return false;
            }
        }

        #endregion

        #region private methods
        /// <summary>
        /// handle file creations
        /// </summary>
        void OnImportStatusChanged(object sender, ImportFileStatusEventArgs e)
        {
            // Only the Finished stage of an import is handled.
            if (e.Stage != ImportFileStage.Finished)
            {
                return;
            }

            DbFileRecord record = e.Record;

            // Imports not marked for automatic detection are ignored.
            if (!SceneDetectionModel.IsMarkedForAutoSceneDetect(record))
            {
                return;
            }

            // The dialog is queued on the view's dispatcher thread with BeginInvoke. The object
            // lookup runs now, before the call is queued.
            _libraryView.UIElement.Dispatcher.BeginInvoke(DispatcherPriority.Normal,
                new Action<IDbObject>(ShowSceneDetectionWindow), _libraryModel.GetDbObject(record.Id));
        }

        void ShowSceneDetectionWindow(IDbObject dbObject)
        {
            List<IDbObject> dbObjects = new List<IDbObject>() { dbObject };

            // The detection type is None, so no method is preselected for this single imported
            // object.
            SceneDetectionModel model = new SceneDetectionModel(_libraryModel as MediaLibraryModel, dbObjects, true)
            { DetectionType = SceneDetectionType.None };

            // The dialog is owned by the active application window, or by the library view's
            // window when none is active.
            Window ownerWindow = Application.Current.Windows.Cast<Window>().FirstOrDefault(w => w.IsActive)
                ?? Window.GetWindow(_libraryView.UIElement);

            SceneDetectionWindow window = new SceneDetectionWindow();

            window.Owner = ownerWindow;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.Title = StringTranslator.GetString("SceneDetection.DialogWindowTitleString");
            window.DataContext = model;
            window.RemoveScenes = false;
            // Blocks until the user closes the window, then releases the model.
            window.ShowDialog();

            model.Shutdown();
        }


        #endregion
    }
}
