/*
 * Registers file-related item actions on a media library model and implements their callbacks:
 * rename a project file, show in Explorer, relink missing media, and delete the selection.
 * RegisterActions must run first, since it stores the library model that the delete and relink
 * paths read. UnregisterActions removes the actions by callback and the separator by its position,
 * 390. Rename keeps the original path and base name in fields, so the dialog's validator builds
 * the same destination name that the final move uses. Delete and relink are dynamic actions: their
 * creator methods return null to withhold the action, or else a one-entry list whose callback does
 * the work.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.AssetWatcherService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Interop;
using System.Collections;
using System.IO;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	class FileOperationItemActions
	{
		/// <summary>
		/// These two fields carry the file being renamed into OnFileRenameValidate, which receives
		/// only the typed text. They are set just before the rename dialog opens.
		/// </summary>
		private string _currentRenameRecordFullPath;
		private string _currentRenameRecordFileBaseName;
		private IMediaLibraryModel _libraryModel;
		/// <summary>
		/// Holds the delete model between DeleteSelectedItems and the delayed timer tick that shows
		/// its error; the tick clears it.
		/// </summary>
		private DeleteItemsModel _deleteItemsModel;

		public void RegisterActions(IMediaLibraryModel libraryModel)
		{
			_libraryModel = libraryModel;

			// Rename applies to project asset types, Explorer and relink to file asset types, and
			// the separator and delete to all asset types.
			libraryModel.RegisterItemAction(libraryModel.ProjectAssetTypes, "rename", StringTranslator.GetString("renameProjectFileString"), 
				OnItemRenameProjectFile, 18);

			libraryModel.RegisterItemAction(libraryModel.FileAssetTypes, "explorer", StringTranslator.GetString("showInExplorerString"), 
				OnItemShowInExplorer, 12);

            ItemAction itemAction = libraryModel.RegisterDynamicItemAction(libraryModel.FileAssetTypes, "relink media", StringTranslator.GetString("relinkMediaString"),
                OnItemCreateRelinkMediaAction, 13, ItemActionOptions.None, ItemActionFlags.RelinkMedia);

            // Relink is marked available in the scenes view, while DeleteSelectedItems does
            // nothing while that view is active.
            itemAction.IsAvailableInScenesView = true;

			libraryModel.RegisterSeparatorAction(libraryModel.AllAssetTypes, 390);

			libraryModel.RegisterDynamicItemAction(libraryModel.AllAssetTypes, "delete", "delete",
				OnItemCreateDeleteSelected, 400, ItemActionOptions.None, ItemActionFlags.DeleteSelected);
		}

		public void UnregisterActions()
		{
			// Actions are removed by the same callbacks they were registered with, and the
			// separator by 390, so these must stay in step with RegisterActions.
			_libraryModel.UnregisterSeparatorAction(390);
			_libraryModel.UnregisterItemAction(OnItemRenameProjectFile);
			_libraryModel.UnregisterItemAction(OnItemShowInExplorer);
			_libraryModel.UnregisterItemAction(OnItemCreateDeleteSelected);
			_libraryModel.UnregisterItemAction(OnItemCreateRelinkMediaAction);
		}

		void OnItemRenameProjectFile(IDbObject dbObject, object tag, IMediaLibraryModel libraryModel)
		{
			IAssetDbImport assetDbImport = PublicInterface.Get<IAssetDbImport>();
			IDocumentManager documentManager = PublicInterface.Get<IDocumentManager>();
			// Without either service, the rename does nothing.
			if (assetDbImport == null ||
				documentManager == null)
			{
				return;
			}

			// Relies on project asset records being DbFileRecords, since FullPath is read on the
			// result.
			DbFileRecord file = dbObject.Record as DbFileRecord;

			// check if document is open
			if (documentManager.IsDocumentOpen(file.FullPath))
			{
				// An open document is not renamed; the message tells the user which path is open.
				string caption = StringTranslator.GetString("renameErrorCaptionString");
				String message = String.Format(StringTranslator.GetString("renameOpenDocumentErrorString"),file.FullPath);

				BraverenMessageBox.Show(Application.Current.MainWindow, message, caption);

				return;
			}

			_currentRenameRecordFullPath = file.FullPath;
			// GetFileNameWithoutExtension is applied twice, so only the part before the last two
			// extensions is editable; for example "/p/song.en.txt" gives "song.en", then "song".
			string fileName = Path.GetFileNameWithoutExtension(_currentRenameRecordFullPath);
			_currentRenameRecordFileBaseName = Path.GetFileNameWithoutExtension(fileName);

			TextEntryWindow renameWindow = new TextEntryWindow();
            renameWindow.Title = StringTranslator.GetString("renameProjectFileCaptionString");
            renameWindow.Owner = Application.Current.MainWindow;
            renameWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
			renameWindow.Text = _currentRenameRecordFileBaseName;
			// The validator gets only the typed text and rebuilds the destination from the fields
			// set above.
			renameWindow.ValidateDelegate = OnFileRenameValidate;
		
			// If the dialog result is false or null, the method leaves the file untouched.
			if (renameWindow.ShowDialog() != true)
			{
				return;
			}

			// The original suffix after the base name is kept. For example, "song.en.txt" with
			// base "song" keeps ".en.txt", so typing "tune" gives "tune.en.txt" in the same
			// directory.
			string renameFilePath = renameWindow.Text + Path.GetFileName(_currentRenameRecordFullPath).Substring(_currentRenameRecordFileBaseName.Length);
			string destFileName = Path.Combine(Path.GetDirectoryName(_currentRenameRecordFullPath), renameFilePath);

			try
			{
				// Any exception from the move is shown with its message, and the method returns
				// before the database import.
				File.Move(file.FullPath, destFileName);
			}
			catch (Exception ex)
			{
				string caption = StringTranslator.GetString("renameErrorCaptionString");
				string message = StringTranslator.GetString("renameErrorRenameFailedString");

				BraverenMessageBox.Show(Application.Current.MainWindow, 
                    String.Format(message, ex.Message), caption);

				return;
			}

			// Re-imports the file at its new path, handing the existing record over by reference.
			assetDbImport.ImportFile(destFileName, true, ref file);
		}

		/// <summary>
		/// Returns false for empty text, for text containing characters not allowed in file names,
		/// or when the resulting file already exists; the last two cases show a message. Reaching
		/// the end means valid is true.
		/// </summary>
		private bool OnFileRenameValidate(string newString)
		{
			if (string.IsNullOrEmpty(newString))
			{
				return false;
			}

			char[] invalidChars = Path.GetInvalidFileNameChars();
			bool valid = newString.IndexOfAny(invalidChars) == -1;

			if (!valid)
			{
				string caption = StringTranslator.GetString("renameErrorCaptionString");
				string message = StringTranslator.GetString("renameInvalidFileNameString");

				BraverenMessageBox.Show(Application.Current.MainWindow, 
                    String.Format(message, newString), caption);

				return false;
			}

			// Uses the same destination computation as OnItemRenameProjectFile, so the existence
			// check tests the exact path that File.Move will receive.
			string renameFilePath = newString + Path.GetFileName(_currentRenameRecordFullPath).Substring(_currentRenameRecordFileBaseName.Length);
			string destFileName = Path.Combine(Path.GetDirectoryName(_currentRenameRecordFullPath), renameFilePath);

			if (File.Exists(destFileName))
			{
				string caption = StringTranslator.GetString("renameErrorCaptionString");
				string message = StringTranslator.GetString("renameErrorFileExistsString");

				BraverenMessageBox.Show(Application.Current.MainWindow, 
                    String.Format(message, renameFilePath), caption);

				return false;
			}

			return valid;
		}

		/// <summary>
		/// A sub-record resolves to its parent file record, so Explorer highlights the containing
		/// file.
		/// </summary>
		void OnItemShowInExplorer(IDbObject dbObject, object tag, IMediaLibraryModel libraryModel)
		{
			DbFileRecord file = dbObject.Record as DbFileRecord;
			if (file == null)
			{
				DbSubRecord subRecord = dbObject.Record as DbSubRecord;
				if (subRecord != null)
				{
					file = subRecord.SuperRecord as DbFileRecord;
				}
			}

			string explorerCommand = "explorer.exe";
			// The "/select,<path>" argument opens Explorer with that file highlighted. Forward
			// slashes become backslashes, the Windows separator.
			string explorerCommandOptions = "/select," + file.FullPath.Replace ('/', '\\');

			System.Diagnostics.Process.Start(explorerCommand, explorerCommandOptions);
		}

		/// <summary>
		/// Creator for the dynamic delete action. It returns null unless the selection is
		/// user-owned; otherwise it returns one entry that copies the registered flags and ends in
		/// DeleteSelectedItems.
		/// </summary>
		List<ItemAction> OnItemCreateDeleteSelected(IDbObject dbObject, ItemAction action)
		{
			// Can't delete media pool items unless the media pool allows user ownership
			if (!_libraryModel.AreSelectedItemsUserOwned)
			{
				return null;
			}

			List<ItemAction> list = new List<ItemAction>();

			ItemAction item = new ItemAction();
			item.Label = StringTranslator.GetString("deleteSelectedString");
			item.ActionCallback = OnItemDeleteSelectedItems;
			item.Flags = action.Flags;
			
			list.Add(item);

			return list;
		}

		void OnItemDeleteSelectedItems(IDbObject dbObject, object tag, IMediaLibraryModel libraryModel)
		{
			DeleteSelectedItems();
		}

		/// <summary>
		/// Shared entry point for the delete action. Nothing happens with an empty selection or
		/// while the scenes view is active.
		/// </summary>
		public void DeleteSelectedItems()
		{
			if (_libraryModel.SelectedDbObjects.Count == 0 ||
				_libraryModel.IsScenesViewActive)
			{
				return;
			}

			IList<IDbObject> list = _libraryModel.SelectedDbObjects;

			DeleteItemsModel delModel = new DeleteItemsModel(list);
			delModel.CommandSequence = _libraryModel.CommandSequence;

			// When the items can't be deleted, the selection is cleared first. The error is then
			// shown from a timer half a second later at idle priority, so the cleared selection is
			// processed before the modal message box appears.
			if (delModel.CanDeleteItems == false)
			{
				// force mv update
				_libraryModel.SelectionModel.ClearSelectedItems();
				_libraryModel.SelectionModel.TriggerSelectionChangeEnded();

				_deleteItemsModel = delModel;
				// This DispatcherTimer constructor starts the timer at once. No field keeps the
				// timer; the tick handler receives it as sender.
				new System.Windows.Threading.DispatcherTimer(TimeSpan.FromSeconds(.5), System.Windows.Threading.DispatcherPriority.ApplicationIdle, DeleteSelectedItemsTick, System.Windows.Threading.Dispatcher.CurrentDispatcher);
			}
			else
			{
				DoDeleteSelectedItems(delModel);
			}
		}

		void DeleteSelectedItemsTick(object sender, EventArgs e)
		{
			System.Windows.Threading.DispatcherTimer tmr = sender as System.Windows.Threading.DispatcherTimer;
			// Stopping the timer on its first tick makes it fire only once. The stored model is
			// then used and cleared.
			tmr.Stop();

			DoDeleteSelectedItems(_deleteItemsModel);
			_deleteItemsModel = null;
		}

		void DoDeleteSelectedItems(DeleteItemsModel delModel)
		{
			// CanDeleteItems is tested again because this method serves both the direct path and
			// the delayed error path.
			if (delModel.CanDeleteItems == true)
			{
				// The confirmation dialog shows whatever view the view manager builds for the
				// delete model, with OK and Cancel buttons and Cancel as the default.
				IView view = ModelViewManager.GetView(delModel, new MvViewHint());

				ViewDlgWindow window = new ViewDlgWindow(view, StringTranslator.GetString("deleteItemsTitleString"),
						   ViewDlgWindowButtons.OK | ViewDlgWindowButtons.Cancel,
						   ViewDlgWindowDefaultButton.Cancel);
                window.WindowStartupLocation = System.Windows.WindowStartupLocation.CenterOwner;
				window.ShowDialog();
			}
			else
			{
				string caption = StringTranslator.GetString("deleteErrorCaptionString");
				string message = delModel.ErrorMessage;
				BraverenMessageBox.Show(Application.Current.MainWindow, message, caption, MessageBoxButton.OK);
            }
		}

		List<ItemAction> OnItemCreateRelinkMediaAction(IDbObject dbobject, ItemAction action)
		{
			// Relink action is only available if media is missing
			if ((dbobject.Record.StatusFlags & DbRecordStatusFlags.Offline) == 0)
			{
				return null;
			}


            // The returned entry carries a tooltip with missing-media text and a help link; its
            // label, tag and flags are copied from the registered action.
            ILinkedToolTip infoContent = ClassTypeImplementingInterface.CreateInstance<ILinkedToolTip>();
            infoContent.LinkedTooltipContent = StringTranslator.GetString("BrowserItemThumbnailControl.MissingMediaToolTipText");
            infoContent.LinkedTooltipMediaLink = StringTranslator.GetString("HelpTool.LinkedInfotips.Lesson_06_2.Link");
            infoContent.LinkedTooltipMediaCaption = StringTranslator.GetString("HelpTool.LinkedInfotips.Link1_Caption");

			List<ItemAction> list = new List<ItemAction>()
				{
					new ItemAction()
						{
							Label = action.Label,
							Tag = action.Tag,
							Flags = action.Flags,
							ActionCallback = OnItemRelinkSelectedItems,
                            LinkedTooltipInfoHolder = infoContent
						}
				};

			return list;
		}

		void OnItemRelinkSelectedItems(IDbObject dbobject, object tag, IMediaLibraryModel librarymodel)
		{
			// Works on the whole current selection rather than the clicked object, passing on only
			// the offline items.
			if (_libraryModel.SelectedDbObjects.Count == 0)
			{
				return;
			}

			// Where is lazy, so this filter runs only when CheckSuperDbObjects enumerates it.
			IEnumerable<IDbObject> offlineItems = _libraryModel.SelectedDbObjects.Where(dbObject => (dbObject.Record.StatusFlags & DbRecordStatusFlags.Offline) != 0);

			IMissingMediaModel missingMediaModel = PublicInterface.Get<IMissingMediaModel>();
			if (missingMediaModel != null)
			{
                IEnumerable<IDbObject> relinkedItems = CheckSuperDbObjects(offlineItems);
                // Subscribed before the relink starts; OnRelinkMissingMedia removes this
                // subscription when the event fires.
                missingMediaModel.RelinkMissingMedia += OnRelinkMissingMedia;
                missingMediaModel.RelinkMedia(relinkedItems);
			}
		}

        // Audio files that were contained inside a preunderlay show as offline,
        // and the modal file relink dialog starts relinking the super effect file
        IEnumerable<IDbObject> CheckSuperDbObjects(IEnumerable<IDbObject> offlineObjects)
        {
            // Worked case: the selection holds offline a.superpre and b.wav, an offline sub-record
            // of a. The ids are {a}, and results gets a's object from the query. a itself is then
            // skipped as already present and b is skipped as a sub-record, so only a remains.
            var results = new List<IDbObject>();

            // Distinct keeps one id per parent, however many of its sub-records are selected.
            var subRecordCreatorIds = new List<Guid>(
                offlineObjects.Where(sub => sub.Record is DbSubRecord)
                .Select(sub => ((DbSubRecord)sub.Record).SuperRecordId)
                .Distinct());

            if (subRecordCreatorIds.Count > 0)
            {
                IAssetDbQuery query = PublicInterface.Get<IAssetDbQuery>();
                // Parents that the query does not return are dropped.
                results.AddRange(subRecordCreatorIds.Select(superRecId => query.GetDbObject(superRecId)).
                    Where(superDbObject => superDbObject != null));

                // When both .superpre and embedded .wav audio files in the superpre were selected,
                // Relinking would pop up the Modal dialog twice: one important note 
                // to make this work is that "results" must only contain the parent superDbObject,
                // and NOT the embedded .wav files 
                var unparentedItems = offlineObjects.Where(p => !(p.Record is DbSubRecord) &&
                    !results.Any(r => r.Record.Id == p.Record.Id)).ToList();
                results.AddRange(unparentedItems);
            }
            else
            {
                // With no sub-records among the items, the offline items pass through unchanged.
                results.AddRange(offlineObjects);
            }

            return results;
        }

		/// <summary>
		/// Unsubscribes itself so each relink subscription is handled once, then refreshes the
		/// library view immediately so relinked items update.
		/// </summary>
		void OnRelinkMissingMedia(IList<uint> changedIds)
		{
			IMissingMediaModel missingMediaModel = PublicInterface.Get<IMissingMediaModel>();
			if (missingMediaModel != null)
			{
				missingMediaModel.RelinkMissingMedia -= OnRelinkMissingMedia;
			}

			_libraryModel.UpdateDbViewImmediate();
		}
	}
}
