using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia.AssetDb;
using WPFListBox = System.Windows.Controls.ListBox;
using System.Windows.Threading;
using System.Windows.Controls;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.Smart.Controls
{
    /// <summary>
    /// Interaction logic for AudioBox.xaml
    /// </summary>
    public partial class AudioBox : System.Windows.Controls.UserControl, IToolObserver
    {
        /// <summary>
        /// Raises the CanDrop, Dropped, DragOver and DragLeave events handled below; built in the
        /// constructor and shared through the DropManager property.
        /// </summary>
        private readonly DropManager           _dropManager; // Drag 'n Drop manager
        private          SelectionModel<uint>  _selectionModel;
        /// <summary>
        /// Tracks where a drop would land in the audio list; -1 means no position, and it is
        /// cleared on drop and on drag leave.
        /// </summary>
        private readonly ListBoxInsertionCursor listBoxInsertionCursor;

        #region Smart Model

        /// <summary>
        /// Null when the DataContext is not a SmartModel, and the handlers below dereference it
        /// without checking.
        /// </summary>
        private SmartModel SmartModel 
        {
            get
            { 
                if (DataContext != null) 
                    return DataContext as SmartModel;
                return null;
            }
        }

        #endregion

        #region Properties

        #region ToolTipCaptionProperty

        public string ToolTipCaption { 
            get { return (string) GetValue(ToolTipCaptionProperty); }  
            set { SetValue(ToolTipCaptionProperty, value); }  
        }

        public static readonly DependencyProperty ToolTipCaptionProperty = 
                                    DependencyProperty.Register("ToolTipCaption", 
                                    typeof(String), typeof(AudioBox), new FrameworkPropertyMetadata(String.Empty));

        #endregion

        #region ToolTipContentProperty

        public string ToolTipContent { 
            get { return (string) GetValue(ToolTipContentProperty); }  
            set { SetValue(ToolTipContentProperty, value); }  
        }

        public static readonly DependencyProperty ToolTipContentProperty = 
                                    DependencyProperty.Register("ToolTipContent", 
                                    typeof(String), typeof(AudioBox), new FrameworkPropertyMetadata(String.Empty));

        #endregion

        #region ScrollingFieldsProperty

        /// <summary>
        /// Fraction of the control height that starts auto-scrolling while dragging; 0.05 on a 400
        /// px tall box scrolls within 20 px of the top or bottom edge.
        /// </summary>
        public double ScrollingFields 
        {
            get { return (double) GetValue(ScrollingFieldsProperty); }  
            set { SetValue(ScrollingFieldsProperty, value); }  
        }

        public static readonly DependencyProperty ScrollingFieldsProperty =
            DependencyProperty.Register("ScrollingFields", typeof(Double),
                typeof(AudioBox), new FrameworkPropertyMetadata(0.05));

        #endregion

        #region DropFeedBackStyleProperty

        public Style DropFeedBackStyle
        {
            get { return (Style)GetValue(DropFeedBackStyleProperty); }
            set { SetValue(DropFeedBackStyleProperty, value); }
        }

        public static readonly DependencyProperty DropFeedBackStyleProperty =
            DependencyProperty.Register( "DropFeedBackStyle", typeof (Style), typeof (AudioBox), 
            new FrameworkPropertyMetadata(null) { PropertyChangedCallback = OnDropFeedBackStyleChanged });

        /// <summary>
        /// Passes the style through to the drop manager, which exists before any value can be set
        /// because the constructor creates it.
        /// </summary>
        private static void OnDropFeedBackStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            AudioBox audioBox = (AudioBox)d;
            audioBox._dropManager.DropFeedBackStyle = (e.NewValue as Style);
        }

        #endregion

        #endregion

        #region Constructor

        public AudioBox()
        {
            InitializeComponent();

            // Drag'n'Drop
            _dropManager         = new DropManager(this); 
            _dropManager.CanDrop += OnDropManager_CanDrop;
            _dropManager.Dropped += OnDropManager_Dropped;

            _dropManager.DragOver  += OnDropManager_DragOver;
            _dropManager.DragLeave += OnDropManager_DragLeave;

            // Must come after InitializeComponent, since audioBox comes from the XAML.
            listBoxInsertionCursor = new ListBoxInsertionCursor(audioBox);

            this.AddHandler(MyListBoxItem.MouseLeftButtonClickEvent, new RoutedEventHandler(OnItemMouseLeftButtonDown));
            this.AddHandler(MyListBoxItem.MouseLeftButtonDClickEvent, new RoutedEventHandler(OnItemMouseLeftButtonDoubleDown));

            // Used to restore focus to the single selected item once containers are regenerated.
            audioBox.ItemContainerGenerator.StatusChanged += new EventHandler(OnItemContainerGeneratorStatusChanged);
        }

        #endregion
                
        #region DropManager

        public DropManager DropManager
        {
            get { return _dropManager; }
        }

        /// <summary>
        /// Test if a drag and drop operation is self drop
        /// </summary>
        /// <param name="e">The drop event args used.</param>
        /// <returns>True for self drop, false otherwise.</returns>

        private bool IsDroppingFromMediaBox(DropEventArgs e)
        {
            return e.DragEventArgs.Data.GetDataPresent(TransferingMetadata.VideoItemsListDataName);
        }

        private void OnDropManager_CanDrop(object sender, DropEventArgs e)
        {
            if (IsDroppingFromMediaBox(e))
            {
                e.IsSelfDrop = true;
                e.DragEventArgs.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            // Reordering within the audio list is a move, accepted without asking the model.
            if (e.DragEventArgs.Data.GetDataPresent(TransferingMetadata.AudioItemsListDataName))
            {
                e.DragEventArgs.Effects = DragDropEffects.Move;
                e.Handled = true;
                return;
            }
            // Everything else, such as database objects from other controls or the desktop, is
            // judged by the model.
            SmartModel.ProcessDropEventArgs(e);
        }

        private void OnDropManager_Dropped(object sender, DropEventArgs e)
        {
            // Read before clearing, because Clear resets the cursor position.
            int insertionIndex = listBoxInsertionCursor.InsertionIndex;
            listBoxInsertionCursor.Clear();

            if(e.DragEventArgs.Data.GetDataPresent(TransferingMetadata.AudioItemsListDataName))
            {
                IList<uint> indices = 
                    DataObjectHelper.GetData(e.DragEventArgs.Data, 
                        TransferingMetadata.AudioItemsListDataName) as IList<uint>;
                Dbg.Write(DbgLevel.General, "AudioBox.OnDropManager_Dropped at:", insertionIndex.ToString());
                // A reorder with no known insertion point is ignored but still marked handled.
                if (insertionIndex >= 0)
                {
                    if (indices != null && indices.Count > 0)
                    {
                        // Copied so the move works on a list that cannot change through the drag
                        // data while clips are moving.
                        List<uint> copiedIndices = new List<uint>(indices);
                        
                        // Cleared first because the moved clips' indices change and the old
                        // selection would point at the wrong items.
                        SmartModel.SelectedAudioItems.Clear();
                        SmartModel.MoveAudioClips(copiedIndices, (uint)insertionIndex);
                    }
                }
                e.Handled = true;
                return;
            }

            // Null when the data holds no database objects; it is still passed to
            // SeparateMediaObjects, and only the null check after that guards the rest.
            IList<IDbObject> dbObjects = DataObjectHelper.GetData(e.DragEventArgs.Data, DragDropFormats.DbObjectList) as IList<IDbObject>;

            IList<IDbObject> mediaObjects;
            IList<IDbObject> audioObjects;
            SmartModel.SeparateMediaObjects(dbObjects, out mediaObjects, out audioObjects);

            if (dbObjects != null)
			{
				Dbg.Write(DbgLevel.General, "AudioBox.OnDropManager_Dropped dbObjects:", dbObjects.Count.ToString());
                //Drag from another control or desktop
                if (insertionIndex == -1)
                {
                    if (mediaObjects.Count > 0)
                        SmartModel.AddDbVideo(mediaObjects);
                    if (audioObjects.Count > 0)
                        SmartModel.AddDbAudio(audioObjects);
                }
                else
                {
                    if (mediaObjects.Count > 0)
                        SmartModel.AddDbVideo(mediaObjects);
                    
                    if (audioObjects.Count > 0)
                        SmartModel.InsertDbAudio(audioObjects, insertionIndex);
                }

				// Deferred on the UI dispatcher so the message appears after the add calls have
				// been processed.
				SmartModel.UiDispatcher.BeginInvoke(DispatcherPriority.Normal, (ThreadStart)delegate
			    {
			    	// Objects that are neither media nor audio were dropped silently; 5 dropped
			    	// with 2 media and 2 audio gives a count of 5 > 4 and shows the partial
			    	// message.
			    	if (dbObjects.Count > mediaObjects.Count + audioObjects.Count)
			    	{
						SmartModel.InfoMessage = LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Smart.PartiallyWrongSourcesMessage");
					}
				});
            }

            e.Handled = true;
        }

        private void OnDropManager_DragLeave(object sender, DropEventArgs e)
        {
            listBoxInsertionCursor.Clear();
        }

        private void OnDropManager_DragOver(object sender, DropEventArgs e)
        {
            // Bail out of a self drag.
            if (IsDroppingFromMediaBox(e)
                  || (e.DragEventArgs.Effects == 0 && !e.IsSelfDrop && e.DragEventArgs.KeyStates != 0))
            {
                e.Handled = true;
                return;
            }
            
            ScrollIfNeeded(e.DragEventArgs.GetPosition(this));

            listBoxInsertionCursor.DragOverHandler(e.DragEventArgs);

            e.Handled = true;
        }

        /// <summary>
        /// Scrolls listbox content depending of drag position relative to audio box control
        /// </summary>
        /// <param name="pointRelativeThis">position relative to audio box control</param>

        private void ScrollIfNeeded(System.Windows.Point pointRelativeThis)
        {
            // The scroller lives in the list box template, so it must be looked up on the
            // templated list box and not on this control.
            ScrollViewer scroller = audioBox.Template.FindName("audioScroller",audioBox) as ScrollViewer;
            if (scroller != null)
            {
                // Scrolls one line on every DragOver event, so holding the pointer near an edge
                // keeps scrolling.
                if (pointRelativeThis.Y < this.ActualHeight * ScrollingFields)
                {
                    scroller.LineUp();
                }
                else if (pointRelativeThis.Y > this.ActualHeight * (1 - ScrollingFields))
                {
                    scroller.LineDown();
                }
            }
        }
        #endregion

        /// <summary>
        /// Keeps SmartModel.SelectedAudioItems in step with the list selection by clip index.
        /// </summary>
        private void OnAudioBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Maintain RemovedItems and AddItems list in the model.
            foreach (var removedItem in e.RemovedItems)
            {
                MediaItem mi = removedItem as MediaItem;
                if (mi != null)
                {
                    SmartModel.SelectedAudioItems.Remove(mi.Index);
                }
            }
            foreach (var addedItem in e.AddedItems)
            {
                MediaItem mi = addedItem as MediaItem;
                if (mi != null)
                {
                    SmartModel.SelectedAudioItems.Add(mi.Index);
                    if (!audioBox.IsFocused)
                    {
                        audioBox.Focus();
                    }
                }
            }
        }

        private void SmartModel_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch(e.PropertyName)
            {
                case "SelectedAudioItems":
                    // Copied because UnselectAll below raises SelectionChanged, which removes
                    // entries from the same collection.
                    List<uint> selectedAudioItemsCopied = new List<uint>();
                    foreach (uint index in SmartModel.SelectedAudioItems)
                    {
                        selectedAudioItemsCopied.Add(index);
                    }

                    // After the clear the audio list, audioBox.SelectedItems will be empty in the event handler.
                    // Have to claer SelectedAudioItems list in smart model before this clear operation, because 
                    // in the event handler, audio selection need to be synced to SelectedAudioItems list.
                    // At this point, calling clear operation of SelectedAudioItems will lose all audio selections.
                    // so have to make the copy and restore the selections.

                    audioBox.UnselectAll();
                    SmartModel.SelectedAudioItems.Clear();

                    // If the list is empty, the model selection stays cleared and the copied
                    // indices are dropped.
                    if (audioBox.Items == null || audioBox.Items.Count == 0)
                    {
                        return;
                    }
                    // Update audio selection state.
                    foreach (uint index in selectedAudioItemsCopied)
                    {
                        // Each index must be a valid position in Items; an index at or past Count
                        // throws.
                        audioBox.SelectedItems.Add(audioBox.Items[(int)index]);
                    }
                    break;

                default:
                    break;
            }
        }

		// When app language is not english, such as french, undock audio box,
        // use mouse click on up-arraw and down arrow in the scroll bar,
        // audio selectoon is lost. This is because after audio box got focus,
        // the selection items will be cleared.
        //
		// This is a problem of XML and listbox scroller, when use UI language
		// other than english, bounding rect is re-caclulated for audio items,
		// causing the selected item to loose focus, resulting in the FOCUS & and IsSelected
		// property of the selected container item lost. Because WPF only resolves ONE selected
		// item at any given time, the IsSelected property is cleared on all items.

		// In order to make item scrolling into view, developer had better not use negative
		// margins with padding creatively, because the XML does not work well with negative margins.
		// So need to get the focused container and set focus to make it isselected, just to
		// make sure the selected item shows correctly.
		// Removing negative margin and set to zero will also fix the problem, but not recommended.
		//
        private void OnItemContainerGeneratorStatusChanged(object sender, EventArgs e)
        {
            // Only a single selection is restored; WPF keeps focus on just one container.
            if (audioBox.ItemContainerGenerator.Status == System.Windows.Controls.Primitives.GeneratorStatus.ContainersGenerated)
            {
                // Put code of setting focus on the Dispatcher with a low priority.
                // This postpones execution of the code just enough to let the UI finish 
                // asynchronous tasks. It works if the containers already are generated.
                if (audioBox.SelectedItems != null && audioBox.SelectedItems.Count == 1)
                {
                    // Input priority runs after the pending layout work, so the container exists
                    // by then.
                    this.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, (Action)(() =>
                          {
                              if (audioBox.SelectedItem == null)
                              {
                                  return;
                              }
                              // Get the selected listboxitem UI container and set focus on it.
                              UIElement focusedContainer = audioBox.ItemContainerGenerator.ContainerFromItem(audioBox.SelectedItem) as UIElement;
                              if(focusedContainer != null)
                              {
                                  focusedContainer.Focus();
                              }
                          }));
                }
            }
        }

		/// <summary>
		/// Specify the number of lines to scroll
		/// </summary>
		private void Scroller_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			// Handled even when the sender is not a ScrollViewer, so the wheel never scrolls by
			// the default amount here.
			if (sender is ScrollViewer)
			{
				ScrollViewer scrollViewer = sender as ScrollViewer;

				// One line per wheel notch, whatever the delta size.
				if (e.Delta > 0)
					scrollViewer.LineUp();
				else
					scrollViewer.LineDown();
			}
			e.Handled = true;
		}

		#region IToolObserver Members

		/// <summary>
		/// Must run after DataContext is set, because SmartModel is dereferenced without a check.
		/// </summary>
		public void Opening()
        {
            _selectionModel = SmartModel.SelectionAudioModel;
            SmartModel.PropertyChanged += SmartModel_PropertyChanged;
        }

        /// <summary>
        /// Unsubscribes the handler that Opening added; without it the model keeps this control
        /// alive.
        /// </summary>
        public void Closing()
        {
            SmartModel.PropertyChanged -= SmartModel_PropertyChanged;
        }

        #endregion

        private void OnItemMouseLeftButtonDown(object sender, RoutedEventArgs e)
        {
            // If the audio list box only has one selected item, and it's the autio item being
            // clicked, then unselect it and reject the mouse click in the context of the list box
            // item. By doing this, better usability could be achieved.
            // Known issue: secondary selection could not be made from the already selected item by
            // holding shift and clicking it once again.
            if (audioBox.SelectedItems.Count == 1)
            {
                MyListBoxItem item = (MyListBoxItem)e.OriginalSource;
                MediaItem audioItem = (MediaItem)item.Content;
                if (audioItem.Index == audioBox.SelectedIndex)
                {
                    audioBox.SelectedItems.Clear();
                    // Keeps the mouse-up from selecting the item again right after clearing it.
                    item.RejectMouseUpBehaviour = true;
                }
            }

            // unselect videobox when audiobox got focus
            bool ctrlKeyDown = Keyboard.IsKeyDown(System.Windows.Input.Key.LeftCtrl)
                                ||
                                Keyboard.IsKeyDown(System.Windows.Input.Key.RightCtrl);
            if (!ctrlKeyDown)
            {
                SmartModel.SelectedVideoItems.Clear();
            }
        }

        private void OnItemMouseLeftButtonDoubleDown(object sender, RoutedEventArgs e)
        {
            MyListBoxItem item = (MyListBoxItem)e.OriginalSource;
            MediaItem audioItem = (MediaItem)item.Content;
            audioBox.SelectedItem = audioItem;
        }

        /// <summary>
        /// A click on the empty scroller area clears the audio selection.
        /// </summary>
        private void OnMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            if (e.OriginalSource is ScrollViewer)
            {
                audioBox.SelectedItems.Clear();
            }
        }

    }
}
