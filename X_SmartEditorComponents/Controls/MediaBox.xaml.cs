/*
 * MediaBox is a tile strip of media clips that takes drag and drop. A DropManager raises CanDrop,
 * DragOver, DragLeave and Dropped. The handlers here pick the drop effect, draw a thin insertion
 * cursor in the main window's adorner layer, and on drop either reorder the control's own selected
 * clips or pass library objects to SmartModel. DragOver and Dropped find the insertion point the
 * same way: the tile nearest the pointer, and which half of it the pointer is in. Drags that carry
 * the audio items format are refused, and Opening and Closing switch the base class's selection
 * wiring on and off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Smart;
using Braveren.TaltaNia.AssetDb;


namespace Braveren.NGStudio.EditorComponents.Smart.Controls
{
    public partial class MediaBox : BaseSelectionControl, IToolObserver
    {
        /// <summary>
        /// Text for the control's tooltip; both tooltip properties default to an empty string.
        /// </summary>
        public static readonly DependencyProperty ToolTipCaptionProperty = 
            DependencyProperty.Register( "ToolTipCaption", typeof( string ), typeof(MediaBox),
                                        new FrameworkPropertyMetadata( String.Empty ) );

        public static readonly DependencyProperty ToolTipContentProperty = 
            DependencyProperty.Register( "ToolTipContent", typeof( string ), typeof(MediaBox), 
                                        new FrameworkPropertyMetadata( String.Empty ) );

        /// <summary>
        /// Style for drop feedback; OnDropFeedBackStyleChanged forwards each change to the
        /// DropManager instead of the control using it directly.
        /// </summary>
        public static readonly DependencyProperty DropFeedBackStyleProperty = 
                    DependencyProperty.Register( "DropFeedBackStyle", typeof( Style ), typeof( MediaBox ),
                                                 new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.None,
                                                                                OnDropFeedBackStyleChanged ) );

        /// <summary>
        /// Created once in the constructor and attached to this control; it is the source of all
        /// four drag events handled below.
        /// </summary>
        readonly DropManager _dropManager;
        /// <summary>
        /// The current insertion cursor adorner and the element it shows; both are null whenever no
        /// cursor is displayed, which RemoveInsertCursorAdorner relies on.
        /// </summary>
        DropPreviewAdorner _insertCursorAdorner;
        FrameworkElement _insertCursor;

        /// <summary>
        /// Tile size in device-independent units, used for the panel's child size and as the full
        /// height of the insertion cursor.
        /// </summary>
        readonly double CLIP_HEIGHT = 48;
        readonly double CLIP_WIDTH = 48;

        public MediaBox()
        {
            // Must run first, because Panel returns a template part that InitializeComponent
            // creates.
            InitializeComponent();
            Panel.ChildSize = new Size( CLIP_WIDTH, CLIP_HEIGHT );

            _dropManager = new DropManager( this );
            _dropManager.CanDrop += OnDropManager_CanDrop;
            _dropManager.Dropped += OnDropManager_Dropped;
            _dropManager.DragOver += OnDropManager_DragOver;
            _dropManager.DragLeave += OnDropManager_DragLeave;

            Init();
        }

        public DropManager DropManager
        {
            get { return _dropManager; }
        }

        public string ToolTipCaption
        {
            get { return (string)GetValue( ToolTipCaptionProperty ); }
            set { SetValue( ToolTipCaptionProperty, value ); }
        }

        public string ToolTipContent
        {
            get { return (string)GetValue( ToolTipContentProperty ); }
            set { SetValue( ToolTipContentProperty, value ); }
        }

        public Style DropFeedBackStyle
        {
            get { return (Style)GetValue( DropFeedBackStyleProperty ); }
            set { SetValue( DropFeedBackStyleProperty, value ); }
        }

        static void OnDropFeedBackStyleChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            MediaBox mediaBox = (MediaBox)d;
            // Keeps the DropManager's feedback style in step with this property.
            mediaBox._dropManager.DropFeedBackStyle = e.NewValue as Style;
        }

        protected override VirtualizingTilePanel Panel
        {
            get { return PART_virtualizingTilePanel; }
        }
        protected override SoftScrollViewer ScrollViwer
        {
            get { return PART_browserScrollViewer; }
        }

        /// <summary>
        /// Sends the moved item ids and the target index to SmartModel's audio move or video move,
        /// depending on which kind of container this control is.
        /// </summary>
        void MoveItems( List<uint> items, uint newIndex )
        {
            if ( IsAudioContainer
            )
            {
                SmartModel.MoveAudioClips( items, (uint)newIndex );
            }
            else
            {
                SmartModel.MoveVideoClips( items, (uint)newIndex );
            }
        }

        /// <summary>
        /// Picks the drop effect: drags from the audio box are marked as a self drop with no
        /// effect, drags of this control's own item list become moves, and SmartModel judges
        /// everything else.
        /// </summary>
        void OnDropManager_CanDrop( object sender, DropEventArgs e )
        {
            if ( IsDroppingFromAudioBox( e ) )
            {
                e.IsSelfDrop = true;
                e.DragEventArgs.Effects = DragDropEffects.None;
                e.Handled = true;
                return;
            }

            if ( e.DragEventArgs.Data.GetDataPresent( ItemsListDataName ) )
            {
                e.DragEventArgs.Effects = DragDropEffects.Move;
                e.Handled = true;
            } 
            else
            {
                SmartModel.ProcessDropEventArgs(e);
            }
        }

        /// <summary>
        /// True only when the drag data carries the audio items list format.
        /// </summary>
        bool IsDroppingFromAudioBox( DropEventArgs e )
        {
            if ( e.DragEventArgs.Data.GetDataPresent( TransferingMetadata.AudioItemsListDataName ) )
            {
                return true;
            }

            return false;
        }

        void OnDropManager_Dropped( object sender, DropEventArgs e )
        {
            // Clears the cursor before any model change.
            RemoveInsertCursorAdorner();

            Point currPos = e.DragEventArgs.GetPosition( PART_virtualPanelBorder );
            bool isFront;
            // Turns the pointer position into a drop index; over the right half of a tile the
            // index moves one past it, so dropping on the right half of tile 3 gives 4.
            int dropIndex = GetInsertedClipIndex( currPos, out isFront );
            if ( !isFront )
            {
                ++dropIndex;
            }

            // If this control's own item list is present, the drop reorders clips within the
            // control; any other data is treated as database objects from the library.
            if ( e.DragEventArgs.Data.GetDataPresent( ItemsListDataName ) )
            {
                ProcessInternalDrop( e, (int)dropIndex );
            }
            else //External drop
            {
                ProcessLibraryDrop( e, (int)dropIndex );
            }

            e.Handled = true;
        }

        /// <summary>
        /// Reorders this control's clips: reads the dragged id list, does nothing for a negative
        /// index or a missing or empty list, and clears the selection after the move.
        /// </summary>
        void ProcessInternalDrop( DropEventArgs e, int index )
        {
            IList<uint> selectedList = DataObjectHelper.GetData( e.DragEventArgs.Data, ItemsListDataName ) as IList<uint>;
            Dbg.Write( DbgLevel.General, "MediaBox.OnDropManager_Dropped at:", index.ToString() );
            if ( index < 0 || selectedList == null || selectedList.Count <= 0 ) return;
            // MoveItems takes a List<uint>, but the data is typed only as IList<uint>, so it is
            // copied into one.
            var selectedListCopy = new List<uint>( selectedList );

            MoveItems( selectedListCopy, (uint)index );
            SelectedItemsList.Clear();
        }

        /// <summary>
        /// Adds library objects dropped from outside: SmartModel splits them into video and audio
        /// lists, video is appended or inserted at the index, and audio is appended.
        /// </summary>
        void ProcessLibraryDrop( DropEventArgs e, int index )
        {
            var dbObjects = DataObjectHelper.GetData( e.DragEventArgs.Data, DragDropFormats.DbObjectList ) as IList<IDbObject>;
            IList<IDbObject> mediaObjects;
            IList<IDbObject> audioObjects;
            SmartModel.SeparateMediaObjects( dbObjects, out mediaObjects, out audioObjects );
            if ( dbObjects == null )
            {
                return;
            }

            Dbg.Write( DbgLevel.General, "MediaBox.OnDropManager_Dropped dbObjects:", dbObjects.Count.ToString() );

            // An index of -1 means append; any other index inserts video at that position, while
            // audio goes through AddDbAudio in both branches.
            if ( index == -1 ) //case of appending at the end of list
            {
                if ( mediaObjects.Count > 0 )
                {
                    SmartModel.AddDbVideo( mediaObjects );
                }

                if ( audioObjects.Count > 0 )
                {
                    SmartModel.AddDbAudio( audioObjects );
                }
            } 
            else //case of inserting
            {
                if ( mediaObjects.Count > 0 )
                {
                    SmartModel.InsertDbVideo( mediaObjects, index );
                }

                if ( audioObjects.Count > 0 )
                {
                    SmartModel.AddDbAudio( audioObjects );
                }
            }

            // Queued on the UI dispatcher; if some dropped objects fell into neither list, a
            // localized message is shown. For example, 5 dropped with 3 video and 1 audio gives 5
            // > 4.
            SmartModel.UiDispatcher.BeginInvoke( DispatcherPriority.Normal, new ThreadStart( 
                    delegate ()
                        {
                            if ( dbObjects.Count > mediaObjects.Count + audioObjects.Count )
                            {
                                SmartModel.InfoMessage = LocalizationHelper.GetString( "Braveren.NGStudio.EditorComponents.Smart.PartiallyWrongSourcesMessage" );
                            }
                        } ) );
        }

        void OnDropManager_DragLeave( object sender, DropEventArgs e )
        {
            RemoveInsertCursorAdorner();
        }

        /// <summary>
        /// Updates the insertion cursor during a drag. It first rejects audio-box drags, and drags
        /// already refused with no effect that are not self drops while keys or buttons are held.
        /// Otherwise it auto-scrolls, finds the insertion point and redraws a fresh adorner.
        /// </summary>
        void OnDropManager_DragOver( object sender, DropEventArgs e )
        {
            if ( IsDroppingFromAudioBox( e ) ||
                 e.DragEventArgs.Effects == DragDropEffects.None && !e.IsSelfDrop && e.DragEventArgs.KeyStates != DragDropKeyStates.None )
            {
                e.Handled = true;
                return;
            }

            Point currMousePos = e.DragEventArgs.GetPosition( this );
            ScrollIfNeeded( currMousePos );

            Point absolutePos = e.DragEventArgs.GetPosition( PART_virtualPanelBorder );
            bool isFront;
            int index = GetInsertedClipIndex( absolutePos, out isFront );
            Point cursorPos = GetInsertionCursorPosition( index, isFront );
            // Replaces any previous adorner, so one cursor is shown at a time.
            CreateInsertCursorAdorner();

            // A bar 3 units wide and as tall as one tile.
            _insertCursor.Width = 3;
            _insertCursor.Height = CLIP_HEIGHT;

            _insertCursorAdorner.Left = cursorPos.X;
            _insertCursorAdorner.Top = cursorPos.Y;

            // Trims the part of the cursor above the scrolled viewport: with offset 100 and cursor
            // top 80, the top moves to 100 and the height drops from 48 to 28. There is no trim
            // when the overflow is larger than the cursor's height.
            double offset = PART_browserScrollInfo.VerticalOffset;
            double overFlowHeight = offset - _insertCursorAdorner.Top;
            if ( overFlowHeight > 0 && _insertCursor.Height - overFlowHeight >= 0 )
            {
                _insertCursorAdorner.Top += overFlowHeight;
                _insertCursor.Height -= overFlowHeight;
            }

            // Trims the part below the viewport: with ActualHeight 200, offset 0 and Y 180, the
            // overflow is 28 and the adorner height becomes 20.
            var overFlowSize = cursorPos.Y + _insertCursor.Height - ( ActualHeight + offset );
            if ( overFlowSize > 0 )
            {
                _insertCursorAdorner.Height = _insertCursor.Height - overFlowSize;
            }

            e.Handled = true;
        }

        /// <summary>
        /// Removes the cursor from the main window's adorner layer and resets both fields; it does
        /// nothing when no cursor is shown, so it can be called on every drag event.
        /// </summary>
        void RemoveInsertCursorAdorner()
        {
            if ( _insertCursorAdorner != null )
            {
                AdornerLayer.GetAdornerLayer( GetTopContainer() ).Remove( _insertCursorAdorner );
                _insertCursorAdorner = null;
                _insertCursor = null;
            }
        }

        /// <summary>
        /// The cursor is drawn in the adorner layer above the main window's content, not in this
        /// control's own layer.
        /// </summary>
        static UIElement GetTopContainer()
        {
            var topContainer = Application.Current.MainWindow.Content as UIElement;
            return topContainer;
        }

        void CreateInsertCursorAdorner()
        {
            RemoveInsertCursorAdorner();

            var topContainer = GetTopContainer();
            var layer = AdornerLayer.GetAdornerLayer( topContainer );

            // Clips anything drawn in this layer to the layer's bounds.
            layer.ClipToBounds = true;

            // The cursor visual comes from the "insertionCursor" resource; FindResource throws if
            // that key cannot be found.
            _insertCursor = (FrameworkElement)FindResource( "insertionCursor" );
            _insertCursorAdorner = new DropPreviewAdorner( _insertCursor, PART_virtualPanelBorder, layer );
            layer.Add( _insertCursorAdorner );
        }

        /// <summary>
        /// Returns the index of the tile nearest the point and whether the point is left of that
        /// tile's horizontal middle; with no tiles it returns 0 and true. For a tile at Left 96
        /// with width 48 the middle is 120, so X 110 counts as the first half.
        /// </summary>
        int GetInsertedClipIndex( Point point, out bool isInFirstHalf )
        {
            int index = 0;
            isInFirstHalf = true;

            if ( Panel.Items.Count != 0 )
            {
                var item = (MediaItem)Panel.GetItemClosestToPoint( point );
                Rect itemRect = Panel.GetItemRealm( item );

                index = (int)item.Index;
                isInFirstHalf = point.X < ( itemRect.Left + itemRect.Width / 2 );
            }

            return index;
        }

        /// <summary>
        /// Gives the tile's top-left corner for the first half and its top-right corner for the
        /// second; gives the origin when the panel is empty or the index is negative.
        /// </summary>
        Point GetInsertionCursorPosition( int insertIndex, bool isInFirstHalf )
        {
            Point position = new Point( 0, 0 );

            if ( Panel.Items.Count > 0 && insertIndex >= 0 )
            {
                Rect itemRect = Panel.GetItemRealm( Panel.Items[insertIndex] );
                position = isInFirstHalf ? itemRect.TopLeft : itemRect.TopRight;
            }

            return position;
        }

        /// <summary>
        /// Scrolls one line toward an edge when the pointer is within the ScrollingFields fraction
        /// of the control's width or height from that edge, in each direction the scroll info
        /// allows.
        /// </summary>
        void ScrollIfNeeded( Point pointRelativeThis )
        {
            if ( PART_browserScrollInfo.CanHorizontallyScroll )
            {
                if ( pointRelativeThis.X < ActualWidth * ScrollingFields )
                {
                    PART_browserScrollInfo.LineLeft();
                }
                else if ( pointRelativeThis.X > ActualWidth * ( 1 - ScrollingFields ) )
                {
                    PART_browserScrollInfo.LineRight();
                }
            }

            if ( PART_browserScrollInfo.CanVerticallyScroll )
            {
                if ( pointRelativeThis.Y < ActualHeight * ScrollingFields )
                {
                    PART_browserScrollInfo.LineUp();
                }
                else if ( pointRelativeThis.Y > ActualHeight * ( 1 - ScrollingFields ) )
                {
                    PART_browserScrollInfo.LineDown();
                }
            }
        }

        /// <summary>
        /// Selecting in this control without Ctrl held clears the audio selection, so clips stay
        /// selected in both places only while Ctrl is held.
        /// </summary>
        void OnSelectionModelChangeEnded( object sender, EventArgs e )
        {
            if ( SelectionModel.SelectedItems.Count > 0 &&
                 !Keyboard.Modifiers.HasFlag( ModifierKeys.Control ) )
            {
                SmartModel.ClearAudioSelection();
            }
        }

        /// <summary>
        /// Adds the selection-end handler after base setup; DeinitSelectionLogic removes the same
        /// handler, so the two must be called in pairs to avoid duplicate subscriptions.
        /// </summary>
        public override void InitSelectionLogic()
        {
            base.InitSelectionLogic();

            if ( SelectionModel != null )
            {
                SelectionModel.SelectionChangeEnded += OnSelectionModelChangeEnded;
            }
        }

        public override void DeinitSelectionLogic()
        {
            base.DeinitSelectionLogic();

            if ( SelectionModel != null )
            {
                SelectionModel.SelectionChangeEnded -= OnSelectionModelChangeEnded;
            }
        }

        /// <summary>
        /// Opening and Closing tie the selection wiring to the tool's open and close notifications.
        /// </summary>
        public void Opening()
        {
            InitSelectionLogic();
        }

        public void Closing()
        {
            DeinitSelectionLogic();
        }
    }
}
