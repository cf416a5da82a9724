/*
 * Shows the layer list of a title as a tree (treeView) beside a timeline tree (TimelineTreeView),
 * and turns drag-and-drop on them into calls on a LayerListModel. Layers can be dragged to new
 * positions in the list. Asset database objects can be dropped onto, above or below a layer, and
 * title motions can be dropped onto the timeline. The model comes from DataContext, and the
 * control listens for its PropertyChanged to scroll an item into view. Loaded wires the drag
 * handlers and attaches a SelectionAdorner, and Unloaded undoes both. The adorner calls back
 * through the ISelectionInfo members for ranges, hit items and keyboard moves.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia.AssetDb;
using System.Collections.Generic;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    public partial class LayerListViewControl : UserControl, ISelectionInfo<LayerSelectBox, HierarchicalLayer>
    {
        /// <summary>
        /// Holds the same model as DataContext. The static DataContext callback sets it, and the
        /// drag handlers and Navigate read it.
        /// </summary>
        public static readonly DependencyProperty MyModelProperty = DependencyProperty.Register
            ( "MyModel", typeof( LayerListModel ), typeof( LayerListViewControl ), new FrameworkPropertyMetadata( null ) );

        /// <summary>
        /// An IView slot with a null default and no change callback.
        /// </summary>
        public static readonly DependencyProperty ViewProperty = DependencyProperty.Register
                (
                    "View",
                    typeof( IView ),
                    typeof( LayerListViewControl ),
                    new FrameworkPropertyMetadata( null, FrameworkPropertyMetadataOptions.None )
                );

        /// <summary>
        /// Overrides DataContext metadata for this type only, so every instance copies each new
        /// DataContext into MyModel.
        /// </summary>
        static LayerListViewControl()
        {
            FrameworkElement.DataContextProperty.OverrideMetadata
                ( typeof( LayerListViewControl ), new FrameworkPropertyMetadata(OnDataContextChanged) );
        }

        /// <summary>
        /// When the new context is not a LayerListModel, MyModel becomes null and the drag handlers
        /// that read it have no model.
        /// </summary>
        internal static void OnDataContextChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            var me = d as LayerListViewControl;
            me.MyModel = e.NewValue as LayerListModel;
        }

        public LayerListModel MyModel
        {
            get { return (LayerListModel)GetValue(MyModelProperty); }
            set { SetValue(MyModelProperty, value); }
        }

        public IView View
        {
            get
            {
                return (IView)GetValue(ViewProperty);
            }
            set
            {
                SetValue(ViewProperty, value);
            }
        }

        /// <summary>
        /// The model whose PropertyChanged is subscribed, kept so the subscription can be removed
        /// when DataContext changes. It is separate from the MyModel property.
        /// </summary>
        private LayerListModel _myModel;
        /// <summary>
        /// Guards Loaded against wiring the drag handlers twice. Unloaded clears it, so a later
        /// Loaded wires them again.
        /// </summary>
        private bool _isLoaded = false;

        // 記錄 Asset type edit時，底層是 title look 或 title motion，要直接替換
        private uint _titleMotionAssetType;
        private uint _titleLookAssetType;
        /// <summary>
        /// Picture, video and menu button type ids are the payload types that PreviewDragEnter lets
        /// drop above and below layers as well as onto them.
        /// </summary>
        private uint _pictureAssetType;
        private uint _videoAssetType;
        private uint _menuButtonAssetType;

        public LayerListViewControl( IModel model )
        {
            // Subscribing before DataContext is set lets the first assignment reach the instance
            // handler, so the initial model is subscribed too.
            this.DataContextChanged += new DependencyPropertyChangedEventHandler( OnDataContextChanged );
            DataContext = model;
            InitializeComponent();


            this.Loaded += LayerListViewControl_Loaded;
            this.Unloaded += LayerListViewControl_Unloaded;

            // Type ids are looked up once per instance so the drag handlers can compare plain uint
            // record types.
            _titleMotionAssetType = AssetDbHelper.GetTypeId(TitleEditorAssetTypes.TitleMotion);
            _titleLookAssetType = AssetDbHelper.GetTypeId(TitleEditorAssetTypes.TitleLook);
            _pictureAssetType = AssetDbHelper.GetTypeId("Picture");
            _videoAssetType = AssetDbHelper.GetTypeId("Video");
            _menuButtonAssetType = AssetDbHelper.GetTypeId(DVDEditorAssetTypes.MenuButton);
        }


        #region Onloaded, TreeView requests

        /// <summary>
        /// Moves the PropertyChanged subscription from the old model to the new one. If the new
        /// context is not a LayerListModel, _myModel keeps the old model with its handler already
        /// removed.
        /// </summary>
        private void OnDataContextChanged( object sender, DependencyPropertyChangedEventArgs e )
        {
            if (_myModel != null)
            {
                _myModel.PropertyChanged -= new System.ComponentModel.PropertyChangedEventHandler
                    ( OnModelPropertyChanged );
            }
            if (DataContext is LayerListModel)
            {
                _myModel = DataContext as LayerListModel;

                _myModel.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler
                    ( OnModelPropertyChanged );
            }
        }

        /// <summary>
        /// Runs once per load. It sets treeView to accept reordering of its own items plus drops
        /// onto, above or below an item. TimelineTreeView accepts drops onto an item only.
        /// </summary>
        private void LayerListViewControl_Loaded( object sender, RoutedEventArgs e )
        {
            if (_isLoaded)
                return;

            _isLoaded = true;

            treeView.AllowDragFlags = DragFlags.RepositionSelf | DragFlags.Enable;
            treeView.AllowDropFlags = DropFlags.OntoChild | DropFlags.AboveChild | DropFlags.BelowChild;
            treeView.ControlDropFlags = ControlDropFlags.ControlKey;
            treeView.BesideChildMargin = 5;
            // Payloads from BeginDrag are stored under this same format, which the CanDrop and
            // Dropped handlers test for to detect a move within the list.
            treeView.DragDataFormat = DragDropFormats.IMGObjectList;
            treeView.BeginDrag += new DraggingEventHandler( OnLayerListBeginDrag );
            treeView.PreviewDragEnter += new DragEventHandler( OnLayerListPreviewDragEnter );
            treeView.Dropped += new DroppedEventHandler( OnLayerListDropped );
            treeView.CanDrop += new CanDropEventHandler( OnLayerListCanDrop );

            TimelineTreeView.AllowDragFlags = DragFlags.Enable;
            TimelineTreeView.AllowDropFlags = DropFlags.OntoChild;
            TimelineTreeView.ControlDropFlags = ControlDropFlags.ControlKey;
            TimelineTreeView.CanDrop += new CanDropEventHandler( OnTimelineCanDrop );
            TimelineTreeView.Dropped += new DroppedEventHandler( OnTimelineDropped );


            // The adorner is created only when a selection model exists. Lasso is off because
            // GetItemsInRect cannot supply items for a rectangle.
            LayerListModel model = DataContext as LayerListModel;
            if (model != null && model.LayerSelectionModel != null)
            {
                _selectionAdorner = new SelectionAdorner<LayerSelectBox, HierarchicalLayer>
                    ( treeView as UIElement, this, model.LayerSelectionModel );

                _selectionAdorner.IsLassoEnabled = false;
            }
        }

        /// <summary>
        /// Reacts only to the "ScrollItemIntoView" notification. treeView's own
        /// ItemContainerGenerator yields containers for top-level items only, so a nested layer, or
        /// an item with no generated container, is not scrolled to.
        /// </summary>
        private void OnModelPropertyChanged( object sender, System.ComponentModel.PropertyChangedEventArgs e )
        {
            // 這邊特別用事件做 ScrollItemIntoView，另外的做法是直接在 MVVM measure，可參照 Keyframe control
            // 但有發現在 layerlist layout 時，item status 沒有馬上刷新出來，會暫時延遲 measure 導致捲軸偏掉的狀況
            // 所以決定直接由 ui 事件做
            if (e.PropertyName == "ScrollItemIntoView" && DataContext is LayerListModel)
            {
                var model = DataContext as LayerListModel;

                if (model.ScrollItemIntoView != null && treeView != null)
                {
                    var contGenerator = treeView.ItemContainerGenerator;

                    if (contGenerator != null)
                    {
                        var container = contGenerator.ContainerFromItem(model.ScrollItemIntoView);
                        if (container != null && container is BraverenPassiveTreeViewItem)
                        {
                            (container as BraverenPassiveTreeViewItem).BringIntoView();
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Mirrors Loaded: detaches the adorner and removes every drag handler Loaded added. The
        /// model's PropertyChanged subscription is left in place.
        /// </summary>
        private void LayerListViewControl_Unloaded( object sender, RoutedEventArgs e )
        {
            _isLoaded = false;

            if (_selectionAdorner != null)
            {
                _selectionAdorner.Detach();
                _selectionAdorner = null;
            }

            treeView.BeginDrag -= OnLayerListBeginDrag;
            treeView.PreviewDragEnter -= OnLayerListPreviewDragEnter;
            treeView.Dropped -= OnLayerListDropped;
            treeView.CanDrop -= OnLayerListCanDrop;

            TimelineTreeView.CanDrop -= OnTimelineCanDrop;
            TimelineTreeView.Dropped -= OnTimelineDropped;
        }

        /// <summary>
        /// Only DbObjectList payloads are judged here, and other formats keep the effect they
        /// arrived with. The first object alone decides. For example, [TitleMotion, Picture] gives
        /// Copy and [Picture, TitleMotion] gives None.
        /// </summary>
        private void OnTimelineCanDrop( object sender, DropEventArgs e )
        {
            if (e.DragEventArgs.Data.GetDataPresent( DragDropFormats.DbObjectList ))
            {
                HierarchicalLayer lyr = GetTarget( e );
                if (lyr == null)
                {
                    SetNoDropAllow( e );
                    return;
                }
                var objs = DataObjectHelper.GetData( e.DragEventArgs.Data, DragDropFormats.DbObjectList ) as List<IDbObject>;

                if (objs == null || objs.Count == 0)
                {
                    e.DragEventArgs.Effects = DragDropEffects.None;
                    return;
                }

                if (objs[0].Record.AssetType == _titleMotionAssetType)
                {
                    e.DragEventArgs.Effects = DragDropEffects.Copy;
                    return;
                }
                else
                {
                    e.DragEventArgs.Effects = DragDropEffects.None;
                    return;
                }
            }
        }

        /// <summary>
        /// Repeats the CanDrop checks, then hands only the first object to AddMotion for the layer
        /// under the cursor. Any further objects are ignored.
        /// </summary>
        private void OnTimelineDropped( object sender, DropEventArgs e )
        {
            if (e.DragEventArgs.Data.GetDataPresent( DragDropFormats.DbObjectList ))
            {
                HierarchicalLayer lyr = GetTarget( e );
                if (lyr == null)
                    return;

                var objs = DataObjectHelper.GetData( e.DragEventArgs.Data, DragDropFormats.DbObjectList ) as List<IDbObject>;

                if (objs == null || objs.Count == 0)
                    return;

                MyModel.AddMotion( lyr, objs[0] );
            }
        }

        #endregion

        #region Drag & Drop Handling

        /// <summary>
        /// Builds the drag picture as a white-bordered stack with one bordered label per selected
        /// layer's Name. The data carries the layers' Label values instead, and only Move is
        /// allowed. With nothing selected it returns without setting feedback or data.
        /// </summary>
        private void OnLayerListBeginDrag( object sender, DraggingEventArgs e )
        {
            if (MyModel.LayerSelectionModel.SelectedItems.Count == 0)
                return;
            // construct drag feedback UIElement
            StackPanel panel = new StackPanel();
            Border rect = new Border();
            rect.BorderThickness = new Thickness( 1 );
            rect.BorderBrush = new SolidColorBrush( Colors.White );
            rect.CornerRadius = new CornerRadius( 2 );
            rect.Padding = new Thickness( 2 );
            rect.Child = panel;

            foreach (HierarchicalLayer layer in MyModel.LayerSelectionModel.SelectedItems)
            {
                TextBlock label = new TextBlock();
                label.Text = layer.Name;
                Border element = new Border();
                element.BorderThickness = new Thickness( 1 );
                element.BorderBrush = new SolidColorBrush( Colors.White );
                element.CornerRadius = new CornerRadius( 2 );
                element.Child = label;

                panel.Children.Add( element );
            }


            // DesiredSize stays zero until the element is measured. Infinite bounds give the panel
            // its natural size.
            rect.Measure( new Size( Double.PositiveInfinity, Double.PositiveInfinity ) );

            // The feedback offset equals the full measured width and height of the panel.
            e.DragFeedbackOffset = new Point( rect.DesiredSize.Width, rect.DesiredSize.Height );

            e.DragFeedback = new DragFeedbackControl( rect );
            e.AllowedEffects = DragDropEffects.Move;


            List<string> data = new List<string>();
            foreach (HierarchicalLayer layer in MyModel.LayerSelectionModel.SelectedItems)
            {
                data.Add( layer.Label );
            }
            // Creates a DataObject only when the drag source has not supplied one, so existing
            // data is kept and this format is added to it.
            if (e.DataObject == null)
                e.DataObject = new DataObject();

            e.DataObject.SetData( DragDropFormats.IMGObjectList, data );
        }

        /// <summary>
        /// Chooses treeView's drop positions when a drag enters, before CanDrop runs. In a
        /// DbObjectList payload, the first object of a recognised type decides, and other types are
        /// skipped. If none is recognised, the flags left by the previous drag stay in force,
        /// because nothing else resets them after Loaded.
        /// </summary>
        private void OnLayerListPreviewDragEnter( object sender, DragEventArgs e )
        {


            if (e.Data.GetDataPresent( DragDropFormats.DbObjectList ))
            {
                var dbObjList = DataObjectHelper.GetData( e.Data, DragDropFormats.DbObjectList ) as List<IDbObject>;
                foreach (var dbObj in dbObjList)
                {
                    // Title looks and motions may land only onto an existing layer, so above and
                    // below markers are not offered.
                    if (dbObj.Record.AssetType == _titleLookAssetType || dbObj.Record.AssetType == _titleMotionAssetType)
                    {
                        treeView.AllowDropFlags = DropFlags.OntoChild;
                        return;
                    }
                    else if (dbObj.Record.AssetType == _pictureAssetType || dbObj.Record.AssetType == _videoAssetType || dbObj.Record.AssetType == _menuButtonAssetType)
                    {
                        treeView.AllowDropFlags = DropFlags.OntoChild | DropFlags.AboveChild | DropFlags.BelowChild;
                        return;
                    }
                }
            }
            else if (e.Data.GetDataPresent( DragDropFormats.IMGObjectList ))
            {
                treeView.AllowDropFlags = DropFlags.OntoChild | DropFlags.AboveChild | DropFlags.BelowChild;
            }
        }

        /// <summary>
        /// DbObjectList is tested first, so a payload carrying both formats is handled as database
        /// objects. Any other payload is refused.
        /// </summary>
        private void OnLayerListCanDrop( object sender, DropEventArgs e )
        {
            if (e.DragEventArgs.Data.GetDataPresent( DragDropFormats.DbObjectList ))
            {
                OnDbObjectsCanDrop( sender, e );
                return;
            }

            if (e.DragEventArgs.Data.GetDataPresent( DragDropFormats.IMGObjectList ))
            {
                OnTagSelfCanDrop( sender, e );
                return;
            }

            SetNoDropAllow( e );

        }

        /// <summary>
        /// The model makes the decision. The target layer may be null here and is passed as is, and
        /// a missing model refuses the drop.
        /// </summary>
        private void OnDbObjectsCanDrop( object sender, DropEventArgs e )
        {

            if (MyModel != null)
            {
                HierarchicalLayer lyr = GetTarget( e );
                var objs = DataObjectHelper.GetData( e.DragEventArgs.Data, DragDropFormats.DbObjectList ) as List<IDbObject>;
                AddLayerLocation location = GetAddLayerLocation( e.DropFlags );

                if (MyModel.CanAddDbObjectsToLayerList( lyr, objs, location ))
                {
                    e.DragEventArgs.Effects = DragDropEffects.Copy;
                    return;
                }
            }

            SetNoDropAllow( e );
        }

        /// <summary>
        /// A move within the list needs a layer under the cursor and the model's approval for that
        /// layer and position. Only then is the effect Move.
        /// </summary>
        private void OnTagSelfCanDrop( object sender, DropEventArgs e )
        {
            HierarchicalLayer lyr = GetTarget( e );
            if (lyr == null)
            {
                SetNoDropAllow( e );
                return;
            }

            bool isMove = MyModel.QueryMoveSelectedLayers( lyr, GetAddLayerLocation( e.DropFlags ) );
            if (!isMove)
            {
                SetNoDropAllow( e );
                return;
            }
            e.DragEventArgs.Effects = DragDropEffects.Move;
        }

        /// <summary>
        /// Uses the same format priority as OnLayerListCanDrop, so a drop is applied by the branch
        /// that accepted it.
        /// </summary>
        private void OnLayerListDropped( object sender, DropEventArgs e )
        {
            if (e.DragEventArgs.Data.GetDataPresent( DragDropFormats.DbObjectList ))
            {
                this.OnDbObjectsDropped( sender, e );
                return;
            }
            if (e.DragEventArgs.Data.GetDataPresent( DragDropFormats.IMGObjectList ))
            {
                this.OnLayerSelfDropped( sender, e );
            }
        }

        /// <summary>
        /// Adds the dropped objects at the position given by the drop flags. A drop that is not
        /// over a layer is ignored.
        /// </summary>
        private void OnDbObjectsDropped( object sender, DropEventArgs e )
        {
            HierarchicalLayer lyr = GetTarget( e );
            if (lyr == null)
                return;
            var objs = DataObjectHelper.GetData( e.DragEventArgs.Data, DragDropFormats.DbObjectList ) as List<IDbObject>;
            AddLayerLocation location = GetAddLayerLocation( e.DropFlags );

            MyModel.AddDbObjectsToLayerList( lyr, objs, location );
        }

        /// <summary>
        /// Moves the current selection rather than the dragged labels, since the model works from
        /// LayerSelectionModel.
        /// </summary>
        private void OnLayerSelfDropped( object sender, DropEventArgs e )
        {
            HierarchicalLayer lyr = GetTarget( e );
            if (lyr == null)
                return;

            MyModel.MoveSelectedLayers( lyr, GetAddLayerLocation( e.DropFlags ) );
        }

        /// <summary>
        /// Maps a single drop flag to a position. Any other value falls back to Below, including 0
        /// (as left by SetNoDropAllow) or a combination such as OntoChild | AboveChild.
        /// </summary>
        private AddLayerLocation GetAddLayerLocation( DropFlags DropLocation )
        {
            AddLayerLocation location = AddLayerLocation.Below;

            switch (DropLocation)
            {
                case DropFlags.OntoChild :
                    location = AddLayerLocation.Onto;
                    break;
                case DropFlags.AboveChild :
                    location = AddLayerLocation.Above;
                    break;
                case DropFlags.BelowChild :
                    location = AddLayerLocation.Below;
                    break;
            }

            return location;
        }

        /// <summary>
        /// The layer is the Header of the TreeViewItem under the drop. It is null when the drop is
        /// not over a TreeViewItem or the header holds another type.
        /// </summary>
        private HierarchicalLayer GetTarget( DropEventArgs e )
        {
            HierarchicalLayer target = null;
            TreeViewItem treeViewItem = e.RelatedTarget as TreeViewItem;

            if (treeViewItem == null)
                return null;

            target = treeViewItem.Header as HierarchicalLayer;

            return target;
        }

        /// <summary>
        /// Clears the effect and both flag sets, so the tree neither shows a position marker nor
        /// treats the drop as placed.
        /// </summary>
        private void SetNoDropAllow( DropEventArgs e )
        {
            e.DragEventArgs.Effects = DragDropEffects.None;
            e.DropFlags = 0;
            e.FeedbackDropFlags = 0;
        }

        #endregion

        /// <summary>
        /// The ruler and scrubber pass their mouse button events on by raising the same event args
        /// on TimelineTreeView, so the timeline tree sees those clicks too.
        /// </summary>
        private void TimelineRulerControl_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            TimelineTreeView.RaiseEvent( e );
        }

        private void TimelineRulerControl_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
        {
            TimelineTreeView.RaiseEvent( e );
        }

        private void Scrubber_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            TimelineTreeView.RaiseEvent( e );
        }

        private void Scrubber_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
        {
            TimelineTreeView.RaiseEvent( e );
        }

        /// <summary>
        /// Switches the titler out of natural-position rendering when the pointer leaves. This
        /// happens only while not playing and only if that mode is on.
        /// </summary>
        private void LeaveNaturalPosition( object sender, MouseEventArgs e )
        {
            LayerListModel model = DataContext as LayerListModel;
            if (model != null && model.Adapter != null && !model.IsPlaying && model.Adapter != null && model.Adapter.Titler.GetRenderNaturalPosition())
            {
                model.Adapter.Titler.SetRenderNaturalPosition( false, true );
            }
        }

        /// <summary>
        /// The opposite of LeaveNaturalPosition: turns natural-position rendering on under the same
        /// conditions, skipping the call when it is already on.
        /// </summary>
        private void SetNaturalPosition( object sender, MouseEventArgs e )
        {
            LayerListModel model = DataContext as LayerListModel;
            if (model != null && model.Adapter != null && !model.IsPlaying && model.Adapter != null && !model.Adapter.Titler.GetRenderNaturalPosition())
            {
                model.Adapter.Titler.SetRenderNaturalPosition( true, true );
            }
        }

        #region ISelectionInfo<LayerSelectBox,HierarchicalLayer> Members

        /// <summary>
        /// Created in Loaded and detached in Unloaded, so it is null while the control is unloaded
        /// or has no selection model.
        /// </summary>
        SelectionAdorner<LayerSelectBox, HierarchicalLayer> _selectionAdorner;

        /// <summary>
        /// Returns null instead of an item sequence.
        /// </summary>
        public IEnumerable<HierarchicalLayer> GetAllItems()
        {
            return null;
        }

        /// <summary>
        /// Works on the flattened list from GetDecendents of LayerTree. The first pass finds which
        /// end comes first and swaps them if needed, and the second pass collects items
        /// inclusively. For [A,B,C,D] with begin C and end A, A is met first, so the two are
        /// swapped and A,B,C is returned.
        /// </summary>
        public IEnumerable<HierarchicalLayer> GetItemsInRange( LayerSelectBox beginElement, HierarchicalLayer beginItem, LayerSelectBox endElement, HierarchicalLayer endItem )
        {
            LayerListModel layerListModel = DataContext as LayerListModel;

            bool exchangeItem = false;
            var layerList = layerListModel.GetDecendents( layerListModel.LayerTree );
            foreach ( var element in layerList )
            {
                if ( element == beginItem )
                {
                    break;
                }
                if ( element == endItem )
                {
                    exchangeItem = true;
                    break;
                }
            }

            // Without the swap, a range picked upward would start collecting at begin and never
            // meet end, and would run on to the list's end.
            if ( exchangeItem )
            {
                var temp = endItem;
                endItem = beginItem;
                beginItem = temp;
            }

            // If beginItem is absent the result is empty. If only endItem is absent, it runs from
            // beginItem to the end. If both are the same item, it holds just that item.
            var returnList = new List<HierarchicalLayer>();
            bool reading = false;
            foreach ( var element in layerList )
            {
                if ( reading == false && element == beginItem )
                {
                    reading = true;
                }

                if ( reading )
                {
                    returnList.Add( element );
                    if ( element == endItem )
                    {
                        break;
                    }
                }
            }

            return returnList;
        }

        public IEnumerable<HierarchicalLayer> GetItemsInRect( Rect rect )
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// A hit on a LayerSelectBox selects exactly the layer it is bound to. The array holds null
        /// if that DataContext is not a HierarchicalLayer.
        /// </summary>
        public IEnumerable<HierarchicalLayer> GetSelectableItems( LayerSelectBox testElement, HitTestParameters adornedParam, HitTestParameters hitParam )
        {
            return new HierarchicalLayer[] { testElement.DataContext as HierarchicalLayer };
        }

        /// <summary>
        /// Up and Down ask WPF which element would take focus next from the origin box, while First
        /// and Last use treeView's top-level items. If that yields no LayerSelectBox, it falls back
        /// to the first selected layer, then the first top-level layer. If neither has a realised
        /// box, it stays on the origin. Every path assigns both out values.
        /// </summary>
        public void Navigate( LayerSelectBox originElement, HierarchicalLayer originItem, SelectionAdornerNavigationPoint nav, object param, out LayerSelectBox visual, out HierarchicalLayer item )
        {
            DependencyObject element = null;

            if ( nav == SelectionAdornerNavigationPoint.Down )
            {
                element = originElement.PredictFocus( FocusNavigationDirection.Down );
            }
            else if ( nav == SelectionAdornerNavigationPoint.Up )
            {
                element = originElement.PredictFocus( FocusNavigationDirection.Up );
            }
            else if ( nav == SelectionAdornerNavigationPoint.First )
            {
                if ( treeView != null && treeView.Items.Count > 0 )
                {
                    element = TryGetFromTreeView( treeView.Items[ 0 ] );
                }
            }
            else if ( nav == SelectionAdornerNavigationPoint.Last )
            {
                if ( treeView != null && treeView.Items.Count > 0 )
                {
                    element = TryGetFromTreeView( treeView.Items[ treeView.Items.Count - 1 ] );
                }
            }

            var selectBox = element as LayerSelectBox;
            if ( selectBox != null )
            {
                visual = selectBox;
                item = selectBox.DataContext as HierarchicalLayer;
            }
            else
            {
                // Reached for any other nav value, or when no neighbour or container exists. The
                // selection is tried before the tree's first item.
                LayerListModel model = DataContext as LayerListModel;
                if ( model != null )
                {
                    LayerSelectBox outVisual = null;
                    item = null;

                    if ( model.LayerSelectionModel.SelectedItems.Count > 0 )
                    {
                        item = model.LayerSelectionModel.SelectedItems[ 0 ];
                        outVisual = TryGetFromTreeView( item );
                    }
                    else if ( treeView != null && treeView.Items.Count > 0 )
                    {
                        var tmp = treeView.Items[ 0 ];
                        if ( tmp is HierarchicalLayer )
                        {
                            item = tmp as HierarchicalLayer;
                            outVisual = TryGetFromTreeView( item );
                        }
                    }

                    if ( outVisual != null && item != null )
                    {
                        visual = outVisual;
                        return;
                    }
                }

                visual = originElement;
                item = originItem;
            }
        }

        /// <summary>
        /// Resolves a layer to its LayerSelectBox. It finds the item container through treeView's
        /// generator, so only top-level layers resolve, then searches that container's visual
        /// children. It returns null when the container is not generated.
        /// </summary>
        private LayerSelectBox TryGetFromTreeView( object obj )
        {
            if ( treeView == null || obj == null || !( obj is HierarchicalLayer ) )
            {
                return null;
            }

            var item = obj as HierarchicalLayer;

            var itcg = treeView.ItemContainerGenerator;

            var container = itcg.ContainerFromItem( item );
            if ( container != null )
            {
                var subContainer = VisualTree.FindAssignableChild( container, typeof( LayerSelectBox ) );
                if ( subContainer is LayerSelectBox )
                {
                    return subContainer as LayerSelectBox;
                }
            }

            return null;
        }

        #endregion

        /// <summary>
        /// Sets the clicked element as the focused element of its focus scope. That is logical
        /// focus only, and keyboard focus follows only if the scope is active.
        /// </summary>
        private void OnTreeView_MouseDown( object sender, MouseButtonEventArgs e )
        {
            if ( sender is FrameworkElement )
            {
                FocusManager.SetFocusedElement( FocusManager.GetFocusScope( sender as FrameworkElement ), sender as FrameworkElement );
            }
        }

        /// <summary>
        /// Does the same on the tunnelling PreviewMouseDown, so it runs before child elements
        /// handle the press.
        /// </summary>
        private void ViewModelContext_PreviewMouseDown( object sender, MouseButtonEventArgs e )
        {
            if ( sender is UIElement )
            {
                UIElement fe = sender as UIElement;
                FocusManager.SetFocusedElement( FocusManager.GetFocusScope( fe ), fe );
            }
        }
    }

    /// <summary>
    /// Used as a one-way multi-binding converter for the delete button.
    /// </summary>
    public class DeleteButtonVisibilityConverter : IMultiValueConverter
    {
        /// <summary>
        /// Collapsed when any value is false or still UnsetValue, and Visible otherwise, including
        /// for an empty array or non-bool values. For example, [true, true] gives Visible and
        /// [true, UnsetValue] gives Collapsed.
        /// </summary>
        public object Convert( object[] values, Type targetType, object parameter, CultureInfo culture )
        {
            // Detect if the delete button should be displayed.
            foreach ( var value in values )
            {
                if ( ( value is bool && (bool)value == false ) || value == DependencyProperty.UnsetValue )
                {
                    return Visibility.Collapsed;
                }
            }

            return Visibility.Visible;
        }

        /// <summary>
        /// Visibility cannot be turned back into the source values, so only one-way bindings can
        /// use this converter.
        /// </summary>
        public object[] ConvertBack( object value, Type[] targetTypes, object parameter, CultureInfo culture )
        {
            throw new NotSupportedException();
        }
    }
}
