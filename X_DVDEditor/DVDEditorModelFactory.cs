using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using Braveren.NGStudio.Api;
using MV = Braveren.AppFramework.WPF;
using IDB = Braveren.TaltaNia.AssetDb;
using DWORD = System.UInt32;
using Braveren.AppFramework.WPF;
using System.Collections.ObjectModel;
using Braveren.TaltaNia.AssetDb;
using Braveren.AppFramework;
using MovieEditorNS;
using System.ComponentModel;
using Braveren.NGStudio.ElromexTools;
using System.Windows.Controls;
using System.IO;
using System.Globalization;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Editors.DVDEditorNS
{
	/// <summary>
	/// The dvd editor factory model as used by the application framework.
	/// It is the class responsible for creating dvd editors.
	/// </summary>
	public class DVDEditorModelFactory : IEditorModelFactory
	{
		#region Fields
		IErrorHandler _errorHandler;  
		static StateModelCommand _DvdCommand;
        static ModelCommand      _newCommand;
        static ModelCommand _recent1Command;
        static ModelCommand _recent2Command;
        static ModelCommand _recent3Command;
        static ModelCommand _recent4Command;
		static ModelCommand _recent5Command;
		#endregion

		#region IEditorModelFactory implementation

        /// <summary>
        /// Creates an open dvd editor for the given data.
        /// </summary>
        public IEditorModel Create(object objData, string Hint, ICommandSequence ParentCommandSequence)
		{
			// Only the single-instance player exception is caught; any other failure propagates to
			// the caller.
			try
			{
				// Save the old project if switching.
				// No switching allowed between a DVD -> Movie or different movie projects.
				// That would mess up the current sequence because this is a singleton editor.
				DVDEditorModel dvdEditor = _SingleEditorModel as DVDEditorModel;
				if (dvdEditor == null)
				{
					dvdEditor = new DVDEditorModel();

					// Close the last single editor
					if (_SingleEditorModel != null)
					{
						// A different editor held as the single instance must save and close
						// first; if the user cancels, nothing opens.
						if (_SingleEditorModel.SaveAndClose(true))
						{
							_SingleEditorModel = null;
						}
						else
						{
							return null;
						}
					}

					IDesktop desk = PublicInterface.Get<IDesktop>();
					if (desk != null)
					{
						// Initialize runs the load path that ends in CreateCommandSequence and
						// InitializeCore, so objData must not be set here first.
						dvdEditor.Initialize(new MVCInfo());
						desk.ShowFullsizedEditorView(dvdEditor, false);					
					}
				}
				else
				{
					// Reusing the open editor first saves the current project; a cancelled save
					// leaves it untouched and returns null.
					if (dvdEditor.Save(true))
					{
						// The data will be loaded InitializeCore in call below to CreateCommandSequence
						// call stack: Initialize > Create > CreateCommandSequence > InitializeCore

						// Special case for bundles.
						if (objData is IList<IDbObject>)
						{
							// Bundle lists are handed over without a new command sequence, so the
							// existing one is kept.
							dvdEditor.objData = objData;
							return dvdEditor;
						}
					}
					else
					{
						return null;
					}
				}

				dvdEditor.CreateCommandSequence("DVDEditor Sequence", ParentCommandSequence);
				dvdEditor.objData = objData;
			
				// First time through we need to set the indicator.
				if (_SingleEditorModel == null)
					SetSingleModel(dvdEditor);

				return dvdEditor;
			}
			catch (IMGPlayerInstanceException)
			{
				_errorHandler.ReportModalError(null, "DVDEditor", "Alpha Limitation: can not open dvd editor, only single instance of titler or dvd allowed.", "Disc Editor");
				return null;
			}
		}
		
		/// <summary>
		/// The name of the editor as localized.
		/// </summary>
		public string EditorName
		{
			get { return StringTranslator.GetString("Braveren.NGStudio.Editors.DVDEditorNS.Title"); }
		}

		/// <summary>
		/// This method is called to estimate how well an editor can deal with the data that should be opened in it.
		/// </summary>
		public EditorModelRanking GetRanking(object objData, string Hint)
		{
			// Hide from send to and other context menus.
			if (!string.IsNullOrEmpty(Hint) && Hint == "compact:sendTo")
				return EditorModelRanking.MisMatch;

			bool discKeywordInHint = false;
			if (!string.IsNullOrEmpty(Hint))
            {
                if (Hint.Contains("DVD") || Hint.Contains("Disc"))
                {
                    discKeywordInHint = true;
                }
            }

			// Open all of the specified objects.
            if (objData is IList<IDbObject>)
            {
                IList<IDbObject> data = objData as IList<IDbObject>;
				// An empty list, as used by the new and toolbar commands, is treated as a request
				// for a blank project.
				if (data.Count == 0)   // maybe from file open...
                {
                    if (discKeywordInHint)
                    {
                        return EditorModelRanking.PerfectMatch;
                    }
                    else
                    {
					    return EditorModelRanking.GoodMatch; 
					}
                }
				// Count the number of valid dvd projects to see if one composition can open them all.
				int count = 0;
				foreach (IDbObject project in data)
				{
					DbFileRecord record = project.Record as DbFileRecord;
					if (record != null && record.AssetType == AssetDbHelper.GetTypeId(DVDEditorAssetTypes.DVDProject))
						count++;
				}
						
				// It's all dvd related so this editor matches.
				if (count == data.Count)
                {
                    if (discKeywordInHint)
                    {
                        return EditorModelRanking.PerfectMatch;
                    }
                    else
                    {
					    return EditorModelRanking.GoodMatch; 
					}
                }

				// It partially matches.
				if (count > 0)
					return EditorModelRanking.PartialMatch;
            }

			// A string with a hint containing "DVD" or "Disc" is claimed without inspecting it.
			if (objData is string && !string.IsNullOrEmpty(Hint))
            {
                if(Hint.Contains("DVD") || Hint.Contains("Disc"))
					return EditorModelRanking.PerfectMatch;                    

				if (Hint == "File")
				{
					string filename = objData as string;
					Braveren.TaltaNia.IDocumentManager dm = PublicInterface.Get<Braveren.TaltaNia.IDocumentManager>();
					string fileType;
					// With the "File" hint the document manager is assumed to exist; unlike the
					// asset filter, there is no null check here.
					dm.QueryDocumentClass(filename, out fileType);
					if (fileType == ProjectFileTypes.DVDProjectFileType)
						return EditorModelRanking.PerfectMatch; 
				}
			}

			// It's for another editor.
			if (objData is ICreateDVDFromSequence)
			{
                // A conversion adapter is only taken when the hint names a disc, as DvdCommandExec
                // does with "DVD".
                if (discKeywordInHint)
                {
                    return EditorModelRanking.PerfectMatch;
                }
			}
			return EditorModelRanking.MisMatch;
		}

		/// <summary>
		/// This method is called to decide whether an editor instance should be put into the list of open editors
		/// or whether it is immediately shut down if the user presses the close or cancel button.
		/// </summary>
		public bool CanOpenWhenAdded(object objData, string Hint)
		{
			return false;
		}

		public bool CanOpenFromContextMenu(object objData, string Hint)
		{
			return false;
		}

        /// <summary>
        /// The name of the document type as used in binary and XML data streams.
        /// </summary>
        public string DataName
        {
            get
            {
                return StringTranslator.GetString("Braveren.NGStudio.Editors.DVDEditorNS.Disc");
            }
        }
		#endregion

        #region ctors
        /// <summary>
        /// Each new factory replaces the static commands, so the last factory built owns the
        /// toolbar and menu bindings.
        /// </summary>
        public DVDEditorModelFactory()
        {
             // this is use the Main Commands from the Main Toolbar .........
            _DvdCommand = new StateModelCommand(DvdCommandExec);
            _newCommand = new ModelCommand(ExecuteNew);
            _recent1Command = new ModelCommand(ExecuteRecent1, ShowRecent1);
            _recent2Command = new ModelCommand(ExecuteRecent2, ShowRecent2);
            _recent3Command = new ModelCommand(ExecuteRecent3, ShowRecent3);
            _recent4Command = new ModelCommand(ExecuteRecent4, ShowRecent4);
            _recent5Command = new ModelCommand(ExecuteRecent5, ShowRecent5);
			_errorHandler = PublicInterface.Get<IErrorHandler>();
			if (_errorHandler == null)
			{
				// this should never happen since we are already calling the IErrorHandler in the
				// xaml file when doing some menu configurations.
				throw new InvalidOperationException("IErrorHandler implementation is not found");
			}
			// we need to know when this editor becomes the one activated...
			IDesktop desk = PublicInterface.Get<IDesktop>();
			if (desk != null)
			{
				desk.PropertyChanged += new PropertyChangedEventHandler(desk_PropertyChanged);

				// Don't add this file type again unless dvd is activated in game plan.
				IPixieHandler pixieHandler = PublicInterface.Get<IPixieHandler>();
				// The open-file filter is only added when disc support is enabled, otherwise the
				// file type never appears in open dialogs.
				if (pixieHandler.IsFeatureEnabled(PixieFeatureenum.DvdSupport))
				{
					// Register the file type
					IFolderSettingsInspectorControlPanelModel folder =
						PublicInterface.Get<IFolderSettingsInspectorControlPanelModel>();
					string path = folder.DvdDocumentsFolder;
					// Builds a dialog filter of the form "label|*extension".
					string dvdProject = StringTranslator.GetString("Braveren.NGStudio.Editors.DVDEditorNS.ProjectTypeLabel") + '|' +
					  '*' + ProjectFileTypes.DVDFileTypeExtended;
					desk.RegisterEditorOpenFileFilter(dvdProject, path, typeof(IDVDEditorModel));
				}				
			}
        }

        /// <summary>
        /// The command the main toolbar binds to.
        /// </summary>
        public static StateModelCommand DvdCommand { get { return _DvdCommand; } }

		/// <summary>
		/// Loop over the tracks in a sequence to see if there are clips in it.
		/// </summary>
		public static bool IsSequenceEmpty(ISequence seq)
		{
			// Null or trackless sequences count as empty.
			bool empty = true;
			if (seq != null)
			{
				for (uint track = 0; track < seq.GetTrackCount(); ++track)
				{
					ITrack t = seq.GetTrack(track);

					if (t.GetClipCount() > 0)
					{
						empty = false;
						break;
					}
				}
			}
			return empty;
		}

        /// <summary>
        /// This command converts the composition timeline data and opens it in this editor if its non-empty
        /// and if the user confirms so.
        /// If it's empty, it will just open/activate this editor with the last opened or empty project.
        /// </summary>
        private static void DvdCommandExec(object param)
        {
			IDesktop desk = PublicInterface.Get<IDesktop>();
			if (desk == null)
			{
				return;
			}

			IMovieEditorModel movie = desk.CurrentEditor as IMovieEditorModel;
			if (movie != null)
			{
				bool emptyDVD = true;
				// A single editor that is not a disc editor, or has no sequence, counts as empty,
				// which leads to the conversion prompt.
				IDVDEditorModel dvd = _SingleEditorModel as IDVDEditorModel;
				if (dvd != null && dvd.Sequence != null)
				{
					emptyDVD = IsSequenceEmpty(dvd.Sequence);
				}

				// Switch to active DVD editor without conversion if timeline is not empty.
				// Or this is the first time through, then we don't have to ask to convert.
				if (_SingleEditorModel != null && !emptyDVD)
				{
					desk.ActivateEditor(_SingleEditorModel);
					return;
				}
				else if (_SingleEditorModel != null)
				{
					desk.ActivateEditor(_SingleEditorModel);
				}
				
				ISequence seq = movie.Sequence;
				if (seq != null)
				{
					bool empty = IsSequenceEmpty(seq);
					// Bring up dialog.
					if (!empty)
					{
						string caption = StringTranslator.GetString("Braveren.NGStudio.Editors.DVDEditorNS.ConvertTitle");
						string prompt = StringTranslator.GetString("Braveren.NGStudio.Editors.DVDEditorNS.ConvertPrompt");
						
						// When Yes is clicked, convert the Movie Editor sequence to a DVD project format.
						MessageBoxResult result = BraverenMessageBox.Show(Application.Current.MainWindow,
							prompt, caption, MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No);
						// The default answer is No, so dismissing the dialog skips conversion and
						// falls through to open or activate the editor.
						if (result == MessageBoxResult.Yes)
						{
							// Convert movie sequence for DVD.
							ICreateDVDFromSequence adapter = ClassTypeImplementingInterface.CreateInstance<ICreateDVDFromSequence>();
							adapter.Sequence = seq;
							desk.OpenNewEditor(adapter, "DVD", false, null, false, null);
							return;
						}
					}
				}				
			}

			// Open the editor, it becomes the CurrentEditor as a result.
			if (_SingleEditorModel != null)
			{
				desk.ActivateEditor(_SingleEditorModel);
				return;
			}
			desk.OpenNewEditor(new Collection<IDbObject>(), "DVD", false, null, false, null);
        }
		
        private static void OnSingleEditorModelShuttingDown(object sender, ModelShuttingDownEventArgs e)
        {
            (sender as IEditorModel).ShuttingDown -= OnSingleEditorModelShuttingDown;
            _SingleEditorModel = null;
            RefreshCurrentEditor();
        }

        private static void SetSingleModel(IEditorModel em)
        {
            _SingleEditorModel = em;
            if (_SingleEditorModel != null)
            {
				RefreshCurrentEditor();
				// The indicator is being shut down.
                _SingleEditorModel.ShuttingDown += OnSingleEditorModelShuttingDown;
            }
        }

        private void desk_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
			if (e.PropertyName == "CurrentEditor")
			{
				RefreshCurrentEditor();
            }
        }

        /// <summary>
        /// Keeps the toolbar toggle in step with whether the single editor is the current one.
        /// </summary>
        private static void RefreshCurrentEditor()
        {
			if (_SingleEditorModel != null)
			{
				IDesktop desk = PublicInterface.Get<IDesktop>();
				if (desk != null)
				{
					if (_SingleEditorModel == desk.CurrentEditor)
					{
						// Activated.
						_DvdCommand.State = true;
						return;
					}
					else if (_SingleEditorModel is MovieEditorModel)
                    {
                        // This prevents the movie editor from shutting down when switching from dvd->mov.
                        (_SingleEditorModel as MovieEditorModel).SuspendClosed = true;
                    }
				}
			}
			// Deactivated.
			_DvdCommand.State = false;
        }

        public static ICommand NewCommand { get { return _newCommand; } }

        private void ExecuteNew(object parameter)
        {
            IDesktop desk = PublicInterface.Get<IDesktop>();
            desk.OpenNewEditor(new Collection<IDbObject>(), "Disc", false, null, false, null);
        }

        /// <summary>
        /// The command associated with the Recent1 menu item.
        /// </summary>
        public static ICommand Recent1Command { get { return _recent1Command; } }
        /// <summary>
        /// The command associated with the Recent2 menu item.
        /// </summary>
        public static ICommand Recent2Command { get { return _recent2Command; } }
        /// <summary>
        /// The command associated with the Recent3 menu item.
        /// </summary>
        public static ICommand Recent3Command { get { return _recent3Command; } }
        /// <summary>
        /// The command associated with the Recent4 menu item.
        /// </summary>
        public static ICommand Recent4Command { get { return _recent4Command; } }
        /// <summary>
        /// The command associated with the Recent5 menu item.
        /// </summary>
        public static ICommand Recent5Command { get { return _recent5Command; } }


        private bool ShowRecent1(object param)
        {
            return DisplayRecent(1, param as MenuItem);
        }

        private bool ShowRecent2(object param)
        {
            return DisplayRecent(2, param as MenuItem);
        }

        private bool ShowRecent3(object param)
        {
            return DisplayRecent(3, param as MenuItem);
        }

        private bool ShowRecent4(object param)
        {
            return DisplayRecent(4, param as MenuItem);
        }

        private bool ShowRecent5(object param)
        {
            return DisplayRecent(5, param as MenuItem);
        }

        /// <summary>
        /// Recent is 1 to 5; an item shows only when the stored count reaches it. For example a
        /// count of 3 shows items 1 to 3.
        /// </summary>
        private bool DisplayRecent(uint Recent, MenuItem mi)
        {
            uint RecentNum = 0;
            ISettings settings = PublicInterface.Get<ISettings>();
            if (settings != null)
                RecentNum = (uint)settings.ReadSettingUInt(DVDEditorSettings.Path, "RecentNum", 0);
            // When settings are missing the count stays 0, so this branch, which reads settings
            // again, is never reached.
            if (RecentNum >= Recent)
            {
                string recentSetting = string.Format(CultureInfo.CurrentCulture, "Recent{0}", Recent);
                string recentFile = settings.ReadSettingString(DVDEditorSettings.Path, recentSetting, "");
                
                // dont bother if there are no future recent files
                if (null != mi && !string.IsNullOrEmpty(recentFile))
                {
					string shortFile = Path.GetFileName(recentFile);
					// The leading underscore makes the number the menu access key, for example "_2
					// MyDisc.ext".
					mi.Header = string.Format(CultureInfo.CurrentCulture, "_{0} {1}", Recent, shortFile);
                    mi.Visibility = System.Windows.Visibility.Visible;
                }

                return true;
            }
            else
                return false;
        }

        private void ExecuteRecent1(object parameter)
        {
            this.LoadRecent("Recent1");
        }

        private void ExecuteRecent2(object parameter)
        {
            this.LoadRecent("Recent2");
        }
        private void ExecuteRecent3(object parameter)
        {
            this.LoadRecent("Recent3");
        }
        private void ExecuteRecent4(object parameter)
        {
            this.LoadRecent("Recent4");
        }
        private void ExecuteRecent5(object parameter)
        {
            this.LoadRecent("Recent5");
        }

        /// <summary>
        /// The one editor instance shared across all factories; cleared when it shuts down.
        /// </summary>
        private static IEditorModel _SingleEditorModel = null;

        private void LoadRecent(string key)
        {
            ISettings settings = PublicInterface.Get<ISettings>();
            if (settings == null)
                return;
            string recentFile = settings.ReadSettingString(DVDEditorSettings.Path, key, "");

            // An empty or vanished path shows a not-found message instead of opening the editor.
            if (File.Exists(recentFile))
            {
                EditorHelper.FireDVDEditor(recentFile);
            }
            else
            {
                string caption = StringTranslator.GetString("MNS.ProjectNotFound");
                string message = recentFile;
                BraverenMessageBox.Show(Application.Current.MainWindow, message, caption, MessageBoxButton.OK);
            }
        }
		#endregion
	}
}
