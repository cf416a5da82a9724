/*
 * Drives the title editor's lower-right library, a media-library model filtered to one asset type
 * (buttons, looks or motions) and narrowed by category. The three category-list properties feed an
 * FxCategoriesCollection. Its entries run SelectCategoryCommand, which sets a search pattern on
 * the library view and opens the library only when that pattern yields records. After a short
 * delay, hovering an item applies it as a simulated command, and tapping applies it for real and
 * resets the library. Simulated motions replay in the player model through a debounced timer fed
 * by title-change notifications. Leaving the library cancels simulation and schedules a reset.
 */
using System;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;

using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;

using MediaEditor;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using ICommand = System.Windows.Input.ICommand;


namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
	/// <summary>
	/// Title Lower-Right Library Model
	/// </summary>
	public class TitleLowerLibModel : BaseTitleEditorModel, ITitleLowerLibModel
	{
		/// <summary>
		/// Category last chosen through SelectCategoryCommand; ResetCategoryDescription matches it
		/// against the first entry of each category row.
		/// </summary>
		private string _CurrentCategory = "";
		/// <summary>
		/// Player used for motion previews, set only through the write-only IMGPlayerModel
		/// property; several paths below call into it directly, so it needs to be assigned before
		/// items are hovered or motions are replayed.
		/// </summary>
		private IIMGPlayerModel _imgPlayerModel;

		#region LowerLib

		/// <summary>
		/// Types of Media to be found in the lower library
		/// </summary>
		public enum LibMediaTypes
		{
			/// <summary>
			/// The names are parsed case-insensitively from the command parameter in
			/// OpenLowerLibraryCommandExecute, so a parameter such as "motions" selects Motions.
			/// </summary>
			Buttons = 0,
			Looks = 1,
			Motions = 2,
		}

		/// <summary>
		/// Execute the command to open a lower-library tab belonging to a specific category
		/// </summary>
		private ModelCommand _openLowerLibraryCommand;

		/// <summary>
		/// Write-only; the owner injects the player model after construction.
		/// </summary>
		public IIMGPlayerModel IMGPlayerModel
		{
			set { _imgPlayerModel = value; }
		}

		public ICommand OpenLowerLibraryCommand
		{
			get
			{
				return _openLowerLibraryCommand;
			}
		}

		/// <summary>
		/// Parameters that are not strings are ignored. Enum.Parse throws ArgumentException for an
		/// unknown name, and because it throws before SelectedMediaType is assigned, the catch
		/// leaves every setting as it was.
		/// </summary>
		private void OpenLowerLibraryCommandExecute(object parameter)
		{
			if (parameter is string)
			{
				try
				{
					SelectedMediaType = (LibMediaTypes)Enum.Parse(typeof(LibMediaTypes), parameter as string, true);

					// Reset before filtering, so the category collection is rebuilt for the new
					// media type and any previous search pattern is cleared.
					ResetLowerLibrary();

					// Filter to only show the asset type identified by the library-media type, e.g. in the lower-right motion library
					// we should only see motions.

					uint? assetType = GetAssetType(SelectedMediaType);
					// GetAssetType returns null only for a value outside the three enum members,
					// e.g. a numeric string such as "7", which Enum.Parse accepts.
					if (assetType != null)
					{
						// Restricts the view to that single asset type; e.g. "Looks" yields the
						// title-look type id resolved in the constructor.
						_lowerLibraryModel.CurrentViewFilter.MediaTypeMask = new AssetTypeSet(assetType.Value);
					}
				}
				catch (ArgumentException)
				{
					// unhandled media type: we won't change the lower-library settings
				}
			}
		}

		/// <summary>
		/// Created in the constructor and handed to every category entry built in
		/// RebuildLowerLibCategories.
		/// </summary>
		private StateModelCommand _SelectCategoryCommand;

		public ICommand SelectCategoryCommand
		{
			get
			{
				return _SelectCategoryCommand;
			}
		}

		/// <summary>
		/// Order matters: any pending mouse-leave reset is stopped before the filter is applied,
		/// and the filter decides IsLowerLibraryOpen, which the check at the end reads. When the
		/// filter opened nothing, a message box names the category. Example: the library is open on
		/// "Lighting" and "Lighting" is clicked again, so the pattern is cleared and the library
		/// closes. The category is unchanged and the library was open, so no message appears.
		/// </summary>
		public virtual void SelectCategoryCommandExecute(object Parameter)
		{
			// Switch the lower-right library media type to the one that's passed inside the parameter (e.g. buttons, looks, motions)
			// Change the category of the lower-right search results to the one that's passed inside the parameter (e.g. "Lighting")

			bool bLowerLibraryOpen = IsLowerLibraryOpen;

			if (Categories != null)
			{
				// Lets the displayed category collection toggle the entry named by the parameter.
				Categories.ToggleSubCategory(Parameter as string);
			}

			_mouseLeaveLowerLibraryTimer.Stop();
			SetFXLibraryFilter(Parameter as string);

			// The previous category is kept to tell a second click on the same category from a
			// switch to another one.
			string strCurrCategory = _CurrentCategory;
			this._CurrentCategory = (Parameter as string);
			// Reads _CurrentCategory, so it must follow the assignment above.
			ResetCategoryDescription();

			if (!IsLowerLibraryOpen)
			{
				if (!bLowerLibraryOpen || (bLowerLibraryOpen && strCurrCategory != this._CurrentCategory))
				{
					// Caption and message come from application resources; the message is a format
					// string filled with the category name.
					string strEmptyCategoryCaption = Application.Current.Resources["TitleEditor.LowerLib.EmptyCategoryCaption"] as string;
					string strEmptyCategoryMessage = Application.Current.Resources["TitleEditor.LowerLib.EmptyCategoryMessage"] as string;
					string strMessage = String.Format(strEmptyCategoryMessage, Parameter as string);
					BraverenMessageBox.Show(Application.Current.MainWindow, strMessage, strEmptyCategoryCaption, MessageBoxButton.OK);
				}
			}
		}

		/// <summary>
		/// Builds an exact effect-group search; e.g. "Lighting" becomes
		/// "\"effectgroup:exact:Lighting\"", quotes included. Setting the same pattern again clears
		/// it, so a category button acts as a toggle. A null or empty name clears the pattern
		/// without forcing a view update. Afterwards the library is open only if a pattern is set
		/// and the view holds at least one record.
		/// </summary>
		private void SetFXLibraryFilter(string strFilter)
		{
			if (string.IsNullOrEmpty(strFilter))
			{
				_lowerLibraryModel.CurrentViewFilter.SearchPattern = "";
			}
			else
			{
				string FilterStr = "\"effectgroup:exact:" + strFilter + "\"";
				if (FilterStr == _lowerLibraryModel.CurrentViewFilter.SearchPattern)
				{
					// click2deactivate same category
					_lowerLibraryModel.CurrentViewFilter.SearchPattern = "";
				}
				else
				{
					_lowerLibraryModel.CurrentViewFilter.SearchPattern = FilterStr;
				}
				// The view is refreshed at once, before the record count below is read.
				_lowerLibraryModel.IsUpdateViewEnabled = true;
				_lowerLibraryModel.UpdateDbViewImmediate();
			}

			if (!string.IsNullOrEmpty(_lowerLibraryModel.CurrentViewFilter.SearchPattern) && _lowerLibraryModel.AssetRecordView.Count > 0)
			{
				IsLowerLibraryOpen = true;
			}
			else
			{
				IsLowerLibraryOpen = false;
			}
		}

		public IMediaLibraryModel LowerLibraryModel
		{
			get { return _lowerLibraryModel; }
		}

		/// <summary>
		/// Defaults to Looks; the constructor sets it again before building its first filter.
		/// </summary>
		private LibMediaTypes _selectedMediaType = LibMediaTypes.Looks;

		private IMediaLibraryModel _lowerLibraryModel;

		private bool _isLowerLibraryOpen;

		private string _currentCategoryName;
		private string _currentCategoryDescription;

		/// <summary>
		/// Only SetFXLibraryFilter and ResetLowerLibrary change it; the mouse-leave timer and the
		/// empty-category message both depend on it.
		/// </summary>
		public bool IsLowerLibraryOpen
		{
			get
			{
				return _isLowerLibraryOpen;
			}

			private set
			{
				_isLowerLibraryOpen = value;
				OnPropertyChanged("IsLowerLibraryOpen");
			}
		}

		/// <summary>
		/// Rebuilds categories for the current media type, clears the search pattern and closes the
		/// library. It runs on initialize and reset, on category-list changes, on media-type
		/// switches, after a tap and after the mouse-leave delay.
		/// </summary>
		private void ResetLowerLibrary()
		{
			RebuildLowerLibCategories();

			SetFXLibraryFilter("");
			IsLowerLibraryOpen = false;
		}

		/// <summary>
		/// Changing the type alone rebuilds neither categories nor filters;
		/// OpenLowerLibraryCommandExecute follows it with ResetLowerLibrary and a new
		/// MediaTypeMask.
		/// </summary>
		public LibMediaTypes SelectedMediaType
		{
			get
			{
				return _selectedMediaType;
			}

			set
			{
				_selectedMediaType = value;
				OnPropertyChanged("SelectedMediaType");
			}
		}

		/// <summary>
		/// Resolved meta name from item under cursor to be used when hovering over lower-library items.
		/// </summary>
		public string CurrentCategoryName
		{
			get
			{
				return _currentCategoryName;
			}

			set
			{
				_currentCategoryName = value;
				OnPropertyChanged("CurrentCategoryName");
			}
		}

		/// <summary>
		/// Resolved meta description from item under cursor to be used when hovering over lower-library items.
		/// </summary>
		public string CurrentCategoryDescription
		{
			get
			{
				return _currentCategoryDescription;
			}

			set
			{
				_currentCategoryDescription = value;
				OnPropertyChanged("CurrentCategoryDescription");
			}
		}

		/// <summary>
		/// Clears both texts. When a category is current, it scans the current media type's
		/// category rows (each an ArrayList with the name at index 0 and the description at index
		/// 1) and copies the matching row's values. Because the loop does not break, the last of
		/// several rows with the same name wins.
		/// </summary>
		public void ResetCategoryDescription()
		{
			CurrentCategoryName = "";
			CurrentCategoryDescription = "";

			// Find matching records inside each category, to resolve the metadata defined for the item under the mouse cursor

			ArrayList aCategoryList = GetCategoryList(SelectedMediaType);
			// An empty _CurrentCategory, or no list for the media type, leaves both properties
			// empty.
			if (!string.IsNullOrEmpty(_CurrentCategory) && aCategoryList != null)
			{
				foreach (ArrayList aCategory in aCategoryList)
				{
					if ((aCategory[0] as string) == _CurrentCategory)
					{
						CurrentCategoryName = (aCategory[0] as string);
						CurrentCategoryDescription = (aCategory[1] as string);
					}
				}
			}
		}

		/// <summary>
		/// Replaced whole by RebuildLowerLibCategories; null when no list exists for the current
		/// media type.
		/// </summary>
		public FxCategoriesCollection Categories
		{
			get
			{
				return _Categories;
			}
			set
			{
				_Categories = value;
				OnPropertyChanged("Categories");
			}
		}

		public FxCategoriesCollection _Categories;

		private ArrayList _LooksCategoriesList;

		/// <summary>
		/// Each of the three list setters resets the library, and that reset rebuilds categories
		/// from whichever list matches SelectedMediaType, not necessarily the one just set.
		/// </summary>
		public ArrayList LooksCategoriesList
		{
			get
			{
				return _LooksCategoriesList;
			}

			set
			{
				_LooksCategoriesList = value;
				OnPropertyChanged("LooksCategoriesList");
				ResetLowerLibrary();
			}
		}

		private ArrayList _MotionsCategoriesList;

		public ArrayList MotionsCategoriesList
		{
			get
			{
				return _MotionsCategoriesList;
			}

			set
			{
				_MotionsCategoriesList = value;
				OnPropertyChanged("MotionsCategoriesList");
				ResetLowerLibrary();
			}
		}

		private ArrayList _ButtonsCategoriesList;

		public ArrayList ButtonsCategoriesList
		{
			get
			{
				return _ButtonsCategoriesList;
			}

			set
			{
				_ButtonsCategoriesList = value;
				OnPropertyChanged("ButtonsCategoriesList");
				ResetLowerLibrary();
			}
		}

		/// <summary>
		/// Gates hover handling and the delayed reset.
		/// </summary>
		private bool _isMouseInLowerLibrary;
		/// <summary>
		/// Fires 1.5 s after the mouse leaves an open library; the tick resets the library only if
		/// the mouse has not come back.
		/// </summary>
		private DispatcherTimer _mouseLeaveLowerLibraryTimer;

		/// <summary>
		/// Set by a simulated motion apply; the next Unknown title-change notification consumes it
		/// to start playback.
		/// </summary>
		private bool _startPlayingMotion;
		/// <summary>
		/// Records whether the command now executing is a simulation; set in OnCommandExecuting.
		/// </summary>
		private bool _isCommandExecutingInSimulation;

		/// <summary>
		/// On leave, turns off player simulate mode. If a simulated command is executing, it also
		/// pauses playback and cancels the simulation, and it schedules the delayed reset when the
		/// library is open. Entering only records the flag: a pending reset keeps running, but its
		/// tick re-checks the flag.
		/// </summary>
		public void SetMouseInLowerLibrary(bool Value)
		{
			_isMouseInLowerLibrary = Value;

			if (!_isMouseInLowerLibrary)
			{
				_startPlayingMotion = false;
				if (_imgPlayerModel != null)
					_imgPlayerModel.SetPlayerSimulateMode(false);

				DebugLog.Traceln(RD.User, RD.Info, "Set player simulate mode to false");

				if (_isCommandExecutingInSimulation)
				{
					if (_imgPlayerModel != null && _imgPlayerModel.IsPlaying)
					{
						_imgPlayerModel.Pause();
					}

					// cancel previous apply/simulate operation
					DebugLog.Traceln(RD.User, RD.Info, "Cancel motion simulation");
					CommandSequence.CancelSimulation();
				}

				if (IsLowerLibraryOpen)
				{
					_mouseLeaveLowerLibraryTimer.Start();
				}
			}
		}

		/// <summary>
		/// The tick stops its own timer so it fires once; the flag check covers the mouse returning
		/// within the 1.5 s.
		/// </summary>
		private void OnMouseLeaveLowerLibraryElapsed(object sender, EventArgs e)
		{
			_mouseLeaveLowerLibraryTimer.Stop();

			if (!_isMouseInLowerLibrary)
			{
				ResetLowerLibrary();
			}
		}

		#endregion

		#region dependencies

		/// <summary>
		/// Asset type ids resolved once in the constructor and compared against record AssetType
		/// values.
		/// </summary>
		uint _titleLookAssetType;
		uint _titleMotionAssetType;
		uint _menuButtonAssetType;
		/// <summary>
		/// Created lazily on the first motion replay and restarted by each later one.
		/// </summary>
		DispatcherTimer _delayMotionPlayTimer;
		/// <summary>
		/// Play window computed from the last title change, consumed by DelayMotionPlay.
		/// </summary>
		double _startTimeMotionPlay;
		double _endTimeMotionPlay;
		/// <summary>
		/// Cleared by hover exit, a new apply or the playback itself, so a pending play that has
		/// gone stale never starts.
		/// </summary>
		bool _delayMotionPlay;
		/// <summary>
		/// Created lazily on first hover and restarted on each hover change, so an item is applied
		/// only after the hover has settled for 250 ms.
		/// </summary>
		DispatcherTimer _hoverTimer;

		#endregion

		/// <summary>
		/// If ClassTypeImplementingInterface.CreateInstance yields null, no view settings or event
		/// handlers are set up.
		/// </summary>
		public TitleLowerLibModel()
		{
			_menuButtonAssetType = AssetDbHelper.GetTypeId(DVDEditorAssetTypes.MenuButton);

			_titleLookAssetType = AssetDbHelper.GetTypeId(TitleEditorAssetTypes.TitleLook);
			_titleMotionAssetType = AssetDbHelper.GetTypeId(TitleEditorAssetTypes.TitleMotion);

			_mouseLeaveLowerLibraryTimer = new DispatcherTimer();
			_mouseLeaveLowerLibraryTimer.Interval = TimeSpan.FromMilliseconds(1500.0);
			_mouseLeaveLowerLibraryTimer.Tick += new EventHandler(OnMouseLeaveLowerLibraryElapsed);
			_mouseLeaveLowerLibraryTimer.Stop();

			_openLowerLibraryCommand = new ModelCommand(OpenLowerLibraryCommandExecute, null);
			_SelectCategoryCommand =
				new StateModelCommand(SelectCategoryCommandExecute, null, false);

			// Establish connection to Selected Clips and Lower Library model
			_lowerLibraryModel = ClassTypeImplementingInterface.CreateInstance<IMediaLibraryModel>();
			if (_lowerLibraryModel != null)
			{
				_lowerLibraryModel.UseStoredSettings = false;
				_lowerLibraryModel.GroupKey = BrowserSortKey.None;
				_lowerLibraryModel.SortKey = BrowserSortKey.AssetType;
				_lowerLibraryModel.ItemDisplay = ItemDisplayStyle.EffectThumbnail;
				_lowerLibraryModel.ItemDisplayOptions = ItemDisplayOptions.Plain;
				_lowerLibraryModel.ItemDisplaySize = 64;
				_lowerLibraryModel.IsItemPlayEnabled = false;

				// Looks is the starting media type; the mask built from it limits the first view
				// to title looks.
				SelectedMediaType = LibMediaTypes.Looks;
				uint? assetType = GetAssetType(SelectedMediaType);
				_lowerLibraryModel.CurrentViewFilter.MediaTypeMask = new AssetTypeSet(assetType.Value);

				_lowerLibraryModel.CurrentViewFilter.EffectFlags = DbEffectTypeFlags.Video | DbEffectTypeFlags.UseAsTransition;

				_lowerLibraryModel.PropertyChanged += OnLowerLibraryModel_PropertyChanged;
				_lowerLibraryModel.BrowserItemTapped += OnLowerLibraryModel_BrowserItemTapped;
				// Both a single tap and an execute (double tap) route to ExecuteTapped.
				_lowerLibraryModel.BrowserItemExecute += OnLowerLibraryModel_BrowserItemDoubleTapped;

				AddNestedModel(_lowerLibraryModel);
			}
		}

		public override void ResetModel()
		{
			ResetLowerLibrary();
		}

		public override void InitializeModel()
		{
			ResetLowerLibrary();
		}

		public override void OnDocumentSet()
		{;
		}

		protected override void ForceDocumentUpdate()
		{
		}

		public override string Description
		{
			get
			{
				return "Title Lower Library Model";
			}
		}

		/// <summary>
		/// Detaches the three handlers attached in the constructor, so the library model no longer
		/// calls into this instance.
		/// </summary>
		public override bool Shutdown()
		{
			base.Shutdown();
			if (_lowerLibraryModel != null)
			{
				_lowerLibraryModel.BrowserItemTapped -= OnLowerLibraryModel_BrowserItemTapped;
				_lowerLibraryModel.PropertyChanged -= OnLowerLibraryModel_PropertyChanged;
				_lowerLibraryModel.BrowserItemExecute -= OnLowerLibraryModel_BrowserItemDoubleTapped;
			}

			MemDebug.ShouldCollect(this, "TitleEditorModel", typeof(TitleLowerLibModel).Name + " Model");

			return true;
		}

		/// <summary>
		/// Queues one shared delegate on the dispatcher at Send priority for each change of type
		/// Unknown; the first run clears _startPlayingMotion, so later queued calls do nothing. The
		/// delegate acts only after a simulated motion apply. Enter plays from the object's start
		/// for the enter-motion duration, Emphasis from its start to its end, and Exit for the
		/// exit-motion duration ending at its end. Each window is offset by the player's start
		/// position; e.g. StartPos 10 s, object start 2 s and enter duration 1.5 s give 12 to 13.5
		/// s.
		/// </summary>
		public override void OnTitleChangedUIThread(TitleChangedEventArgs changedArgs)
		{
			base.OnTitleChangedUIThread(changedArgs);
			Action delayMotionPreview = null;

			foreach (TitleChangedInfo change in changedArgs.ChangedObjectIds)
			{
				if ( change.type == TitlerNotificationTypes.Unknown )
				{
					if ( delayMotionPreview == null )
					{
						delayMotionPreview = () =>
							{
								// playback the title motion to the lower-library player 
								if (_startPlayingMotion)
								{
									_startPlayingMotion = false;

									if( Adapter == null ) return;

									// Save the original setting, we want to disable natural motion during motion playback					
									Adapter.Titler.SetRenderNaturalPosition( false, false);

									double startTimeMotionPlay = 0;
									double endTimeMotionPlay = 0;
									bool returnFlag = false;

									switch (change.Parameter)
									{
										case "Enter":
											startTimeMotionPlay = _imgPlayerModel.StartPos.Seconds + Adapter.Titler.GetObjectTimeStart(change.ObjectId1);
											endTimeMotionPlay = startTimeMotionPlay + Adapter.Titler.GetEnterMotionDuration(change.ObjectId1);
											returnFlag = true;
											break;
										case "Emphasis":
											startTimeMotionPlay = _imgPlayerModel.StartPos.Seconds + Adapter.Titler.GetObjectTimeStart(change.ObjectId1);
											endTimeMotionPlay = _imgPlayerModel.StartPos.Seconds + Adapter.Titler.GetObjectTimeEnd(change.ObjectId1);
											returnFlag = true;
											break;
										case "Exit":
											endTimeMotionPlay = _imgPlayerModel.StartPos.Seconds + Adapter.Titler.GetObjectTimeEnd(change.ObjectId1);
											startTimeMotionPlay = endTimeMotionPlay - Adapter.Titler.GetExitMotionDuration(change.ObjectId1);
											returnFlag = true;
											break;
										// Unknown Parameter values are logged and leave the window
										// and the play flag unchanged.
										default:
											string error = "TitleEditorModel::Titler_Changed - unexpected motion type received: " + change.Parameter;
											ResDebug.wPrintf(RD.User, RD.Error, error + "\n");
											returnFlag = false;
											break;
									}

									if (returnFlag)
									{
										_startTimeMotionPlay = startTimeMotionPlay;
										_endTimeMotionPlay = endTimeMotionPlay;
										_delayMotionPlay = true;

										// pause the player and start delay motion
										if ( _imgPlayerModel.IsPlaying )
											_imgPlayerModel.Pause();										

										// Don't play the motion until all changes in the motion have occured

										if ( _delayMotionPlayTimer == null )
										{
											// Send priority on the application dispatcher makes
											// the tick run ahead of normal UI work.
											_delayMotionPlayTimer = new DispatcherTimer(DispatcherPriority.Send, Application.Current.Dispatcher);
											_delayMotionPlayTimer.Interval = TimeSpan.FromMilliseconds(250);
											_delayMotionPlayTimer.Tick += new EventHandler(OnDelayMotionPlayTimerUp);											
										}
									
										// reset timer		
										_delayMotionPlayTimer.Stop();
										// Stopping and then starting restarts the 250 ms interval,
										// so a burst of notifications yields a single playback
										// once changes stop arriving.
										_delayMotionPlayTimer.Start();
									}
								}						
							};
					}

					// BeginInvoke defers the delegate, so the loop finishes before any play window
					// is computed.
					Application.Current.Dispatcher.BeginInvoke(delayMotionPreview, DispatcherPriority.Send);
				}
			}
		}

		/// <summary>
		/// Stops itself so each burst plays at most once.
		/// </summary>
		private void OnDelayMotionPlayTimerUp(object sender, EventArgs e)
		{
			_delayMotionPlayTimer.Stop();
			DelayMotionPlay();
		}

		/// <summary>
		/// Plays only if nothing cleared _delayMotionPlay in the meantime; the flag is cleared
		/// first, so a repeated tick does nothing. Without a transport model and its player, the
		/// request is dropped.
		/// </summary>
		private void DelayMotionPlay()
		{
			if (!_delayMotionPlay)
			{
				return;
			}

			DebugLog.Traceln(RD.User, RD.Info, "start delayed motion playback");

			_delayMotionPlay = false;

			// if player has a title, start playback from in/out
			if (_imgPlayerModel.TransportModel != null && _imgPlayerModel.TransportModel.Player != null)
			{
				_imgPlayerModel.Play(_startTimeMotionPlay, _endTimeMotionPlay, 1.0, true);
			}
		}

		/// <summary>
		/// Builds the category collection for the current media type from its list, wiring each
		/// entry to SelectCategoryCommand; with no list or asset type, Categories becomes null. For
		/// looks, the row carrying the fixed looks id is added as a category when the built
		/// collection lacks it and the feature check passes.
		/// </summary>
		private void RebuildLowerLibCategories()
		{
			//let's create a title for this category and ... link it to the button mouse down command :-
			ArrayList categories = GetCategoryList(SelectedMediaType);

			uint? assetType = GetAssetType(SelectedMediaType);
			FxCategoriesCollection collection = null;

			if (categories != null && assetType != null)
			{
				collection = FxCategoriesCollection.GetCategories((DbEffectTypeFlags)1, assetType.Value, SelectCategoryCommand, categories, null);
			}


			// some clients wants this category as standard, not as add on
			if (SelectedMediaType == LibMediaTypes.Looks && categories != null && collection != null)
			{
				bool catIsAlreadyInCategoriesXml = ContainsMyLooksCategory(categories, collection);

				if (!catIsAlreadyInCategoriesXml &&
					IsFeatureEnabled[((PixieFeatureenum)138).ToString()])
				{
					AddMyLooksCategory(categories, collection);
				}
			}

			Categories = collection;
		}

		/// <summary>
		/// Finds the row whose fourth entry (index 3) equals the fixed id and reads the name,
		/// display name and description from indexes 0 to 2; rows shorter than four entries are
		/// skipped. Without such a row, nothing is added.
		/// </summary>
		private void AddMyLooksCategory(ArrayList catList, FxCategoriesCollection categories)
		{
			if (catList == null || categories == null)
			{
				return;
			}

			string myLooksCategoryName = "";
			string myLooksCatDisplayName = "";
			string myLooksDescription = "";
			string myLooksCategoryId = "CATEGORY_MYLOOKS_LOOK_ID";

			foreach (ArrayList cat in catList)
			{
				if (cat.Count >= 4)
				{
					string id = cat[3] as string;
					if (id != null && id == myLooksCategoryId)
					{
						myLooksCategoryName = cat[0] as string;
						myLooksCatDisplayName = cat[1] as string;
						myLooksDescription = cat[2] as string;
						break;
					}
				}
			}

			if (string.IsNullOrEmpty(myLooksCategoryName))
			{
				return;
			}

			FxCategoriesCollection.AddExpandCategory(myLooksCategoryName, myLooksCategoryName, myLooksDescription, myLooksCatDisplayName, categories as Collection<EffectCategory>);
		}

		/// <summary>
		/// True only if a row carries the fixed id and the built collection already holds a
		/// category with that row's name; this keeps the category from being added twice.
		/// </summary>
		private bool ContainsMyLooksCategory(ArrayList catList, FxCategoriesCollection categories)
		{
			if (catList == null || categories == null)
			{
				return false;
			}

			string myLooksCategoryName = "";
			string myLooksCategoryId = "CATEGORY_MYLOOKS_LOOK_ID";

			foreach (ArrayList cat in catList)
			{
				if (cat.Count >= 4)
				{
					string id = cat[3] as string;
					if (id != null && id == myLooksCategoryId)
					{
						myLooksCategoryName = cat[0] as string;
						break;
					}
				}
			}

			if (string.IsNullOrEmpty(myLooksCategoryName))
			{
				return false;
			}

			foreach (EffectCategory cat in categories)
			{
				if (cat.Name == myLooksCategoryName)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Values outside the three members return null, which callers treat as no categories.
		/// </summary>
		private ArrayList GetCategoryList(LibMediaTypes libMediaType)
		{
			ArrayList aCategories = null;

			switch (libMediaType)
			{
				case LibMediaTypes.Buttons:
					aCategories = this.ButtonsCategoriesList;
					break;

				case LibMediaTypes.Looks:
					aCategories = this.LooksCategoriesList;
					break;

				case LibMediaTypes.Motions:
					aCategories = this.MotionsCategoriesList;
					break;
			}

			return aCategories;
		}

		/// <summary>
		/// Nullable so callers can skip filtering for values outside the three members.
		/// </summary>
		private uint? GetAssetType(LibMediaTypes libMediaType)
		{
			switch (libMediaType)
			{
				case LibMediaTypes.Buttons:
					return (_menuButtonAssetType);

				case LibMediaTypes.Looks:
					return (_titleLookAssetType);

				case LibMediaTypes.Motions:
					return (_titleMotionAssetType);
			}
			return null;
		}

		/// <summary>
		/// Handles only HoverRecord changes, and only while the mouse is inside. uint.MaxValue
		/// means no item is hovered: a running preview is then paused and any pending delayed play
		/// is cancelled. Otherwise the name and description update at once, while applying the item
		/// waits for the restarted hover timer.
		/// </summary>
		private void OnLowerLibraryModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				case "HoverRecord":
					{
						if (!this._isMouseInLowerLibrary)
						{
							// not hovering?  we don't care about this event.
							return;
						}

						uint HoverRecordId = _lowerLibraryModel.HoverRecord;
						if (HoverRecordId != uint.MaxValue)
						{
							// Delay hover reaction, to make cursoring into the browser a smoother experience
							if (_hoverTimer == null)
							{
								_hoverTimer = new DispatcherTimer(DispatcherPriority.Send, Application.Current.Dispatcher);
								_hoverTimer.Interval = TimeSpan.FromMilliseconds(250);
								_hoverTimer.Tick += new EventHandler(OnHoverTimerUp);
							}
							_hoverTimer.Stop();
							_hoverTimer.Start();

							UpdateCategoryNameAndDescription(sender as IMediaLibraryModel);
						}
						else
						{
							// went nowhere, stop player
							if (_imgPlayerModel.IsPlaying)
							{
								_delayMotionPlay = false;
								_imgPlayerModel.Pause();
							}
						}
						break;
					}
			}
		}

		/// <summary>
		/// Re-checks hover and mouse state, since either may have changed during the 250 ms, then
		/// applies the hovered item as a simulation.
		/// </summary>
		private void OnHoverTimerUp(object sender, EventArgs e)
		{
			_hoverTimer.Stop();
			if (_lowerLibraryModel.HoverRecord != uint.MaxValue && _isMouseInLowerLibrary)
			{
				this.ApplyLowerLibItem(_lowerLibraryModel.HoverRecord, true);
			}
		}

		/// <summary>
		/// For a hovered look, motion or button record, takes the effect record directly or through
		/// a sub-record's super record, and asks the effect manager for the operator's name and
		/// description. If any step yields nothing, it falls back to the current category's texts.
		/// Records of other asset types leave the texts unchanged.
		/// </summary>
		private void UpdateCategoryNameAndDescription(IMediaLibraryModel iml)
		{
			if (iml == null)
			{
				return;
			}

			uint HoverRecordId = iml.HoverRecord;
			if (HoverRecordId != uint.MaxValue)
			{
				IDbObject iDbObject = iml.GetDbObject(HoverRecordId);
				if (iDbObject.Record.AssetType == _titleLookAssetType
					|| iDbObject.Record.AssetType == _titleMotionAssetType
					|| iDbObject.Record.AssetType == _menuButtonAssetType)
				{
					DbFxRecord dbFxRecord = iDbObject.Record as DbFxRecord;

					if (dbFxRecord == null)
					{
						DbSubRecord subRecord = iDbObject.Record as DbSubRecord;
						if (subRecord != null)
						{
							dbFxRecord = subRecord.SuperRecord as DbFxRecord;
						}
					}

					bool bCategoryUpdated = false;

					if (dbFxRecord != null)
					{
						OperatorId opId = new OperatorId(dbFxRecord.EngineGuid, dbFxRecord.EffectGuid, dbFxRecord.UIGuid);
						var mgr = PublicInterface.Get<IEffectManager>();
						if (mgr != null)
						{
							IOperatorTypeDescription desc = mgr.GetOperatorTypeDescription(opId);
							if (desc != null)
							{
								CurrentCategoryName = desc.name;
								CurrentCategoryDescription = desc.description;
								bCategoryUpdated = true;
							}
						}
					}

					if (!bCategoryUpdated)
					{
						ResetCategoryDescription();
					}
				}
			}
		}

		private void OnLowerLibraryModel_BrowserItemTapped(object sender, BrowserItemTappedEventArgs e)
		{
			ExecuteTapped();
		}

		private void OnLowerLibraryModel_BrowserItemDoubleTapped(object sender, BrowserItemExecuteEventArgs e)
		{
			ExecuteTapped();
		}

		/// <summary>
		/// Stops the hover timer first, so a simulated apply cannot follow the real one. It then
		/// applies the first selected record for real and resets the library; with nothing
		/// selected, nothing happens.
		/// </summary>
		private void ExecuteTapped()
		{
			if (_hoverTimer != null)
			{
				_hoverTimer.Stop();
			}

			if (_lowerLibraryModel.SelectedDbObjects.Count > 0)
			{
				ApplyLowerLibItem(_lowerLibraryModel.SelectedDbObjects[0].Record.Id, false);
				ResetLowerLibrary();
			}
		}

		/// <summary>
		/// Only real look, motion, save-look and button commands rebuild the categories and clear
		/// the filter; simulated applies from hovering return early.
		/// </summary>
		protected override void OnCommandExecuted(object sender, CommandExecutedEventArgs e)
		{
			base.OnCommandExecuted(sender, e);

			ICommandInfo commandInfo = e.CustomCommandInfo;

			if (commandInfo.Simulate)
			{
				return;
			}

			if (commandInfo.CommandType == typeof(IApplyLookTitleCommand) ||
				commandInfo.CommandType == typeof(IAddMotionTitleCommand) ||
				commandInfo.CommandType == typeof(ISaveLookTitleCommand) ||
				commandInfo.CommandType == typeof(ICreateDVDButtonLayersTitleCommand))
			{
				RebuildLowerLibCategories();
				this.SetFXLibraryFilter("");
			}
		}

		/// <summary>
		/// Captured before the base handler runs, so SetMouseInLowerLibrary can tell whether a
		/// simulation is in progress when the mouse leaves.
		/// </summary>
		protected override void OnCommandExecuting(object sender, CommandExecutingEventArgs e)
		{
			_isCommandExecutingInSimulation = e.CustomCommandInfo.Simulate;
			base.OnCommandExecuting(sender, e);
		}

		/// <summary>
		/// Dispatches by the record's asset type: looks run IApplyLookTitleCommand, motions
		/// IAddMotionTitleCommand, and buttons ICreateDVDButtonLayersTitleCommand at position 0,0.
		/// Simulations run asynchronously and real applies synchronously. Records that are not
		/// effect records, button simulations and commands that cannot be created return without
		/// effect.
		/// </summary>
		private void ApplyLowerLibItem(uint RecordId, bool Simulate)
		{
			IDbObject dbObject = _lowerLibraryModel.GetDbObject(RecordId);

			DbFxRecord fxRecord = dbObject.Record as DbFxRecord;

			if (fxRecord == null)
			{
				return;
			}

			if (fxRecord.AssetType == _titleLookAssetType)
			{
				// create command
				IApplyLookTitleCommand command = CreateTitleCommand<IApplyLookTitleCommand>();
				if (command == null)
				{
					return;
				}

				IEffectManager effectManager = PublicInterface.Get<IEffectManager>();
				OperatorId operatorID = new OperatorId(fxRecord.EngineGuid, fxRecord.EffectGuid, fxRecord.UIGuid);
				command.Operator = operatorID;
				command.Simulate = Simulate;

				if (Simulate)
				{
					// do NOT wait for the simulation to end
					CommandSequence.ExecuteAsync(command);
				}
				else
				{
					CommandSequence.Execute(command);
				}
			}
			else if (fxRecord.AssetType == _titleMotionAssetType)
			{
				// create command
				IAddMotionTitleCommand command = CreateTitleCommand<IAddMotionTitleCommand>();
				if (command == null)
				{
					return;
				}

				// The player's simulate mode is set to match the command.
				if (_imgPlayerModel != null)
					_imgPlayerModel.SetPlayerSimulateMode(Simulate);

				DebugLog.Traceln(RD.User, RD.Info, "Set player simulate mode to {0}", Simulate);

				IEffectManager effectManager = PublicInterface.Get<IEffectManager>();
				OperatorId operatorID = new OperatorId(fxRecord.EngineGuid, fxRecord.EffectGuid, fxRecord.UIGuid);
				command.Operator = operatorID;
				command.MotionName = fxRecord.DisplayName; // used to undo/redo
				command.Simulate = Simulate;

				// trigger the motion playback in the lower-share player
				_startPlayingMotion = Simulate;
				DebugLog.Traceln(RD.User, RD.Info, "apply motion: {0}, simulate: {1}", fxRecord.DisplayName, Simulate);

				// Cancels any pending delayed play and pauses the player before the motion command
				// runs.
				_delayMotionPlay = false;
				_imgPlayerModel.Pause();

				if (Simulate)
				{
					// do NOT wait for the simulation to end
					CommandSequence.ExecuteAsync(command);
				}
				else
				{
					CommandSequence.Execute(command);
				}
			}
			else if (fxRecord.AssetType == _menuButtonAssetType)
			{
				if (Simulate)
				{
					// button styles are not simulated
					return;
				}

				ICreateDVDButtonLayersTitleCommand command = CreateTitleCommand<ICreateDVDButtonLayersTitleCommand>();
				if (command == null)
				{
					return;
				}

				command.Simulate = Simulate;
				// The button is inserted by the record's Guid, not by an operator id.
				command.AddInsertInfo(new RecordInsertInfo(fxRecord.Guid));
				command.PositionX = 0;
				command.PositionY = 0;

				CommandSequence.Execute(command);
			}
		}
	}
}
