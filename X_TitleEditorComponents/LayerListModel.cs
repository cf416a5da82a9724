using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// The layer list of the title editor: the title's layers as a tree in the titler's order
    /// (front layer first, a group's layers under it), the selection kept in step with the
    /// titler's, and the moves and drops of the list made into title commands.
    /// </summary>
    public class LayerListModel : BaseTitleEditorModel, ILayerListModel
    {
        private readonly ObservableCollection<HierarchicalLayer> _layerTree = new ObservableCollection<HierarchicalLayer>();
        private readonly SelectionModel<HierarchicalLayer> _layerSelectionModel = new SelectionModel<HierarchicalLayer>();
        private IIMGPlayerModel _imgPlayerModel;
        private ITransportModel _transport;
        private HierarchicalLayer _scrollItemIntoView;
        private MTime _position = MTime.Unassigned;
        private MTime _startPos = MTime.Unassigned;
        private MTime _endPos = MTime.Unassigned;
        private bool _isPlaying;
        // Set while the list takes the titler's selection, so that it is not sent back.
        private bool _isSyncingSelection;

        private readonly uint _titleLookAssetType;
        private readonly uint _titleMotionAssetType;
        private readonly uint _pictureAssetType;
        private readonly uint _videoAssetType;

        public LayerListModel()
        {
            _titleLookAssetType = AssetDbHelper.GetTypeId(TitleEditorAssetTypes.TitleLook);
            _titleMotionAssetType = AssetDbHelper.GetTypeId(TitleEditorAssetTypes.TitleMotion);
            _pictureAssetType = AssetDbHelper.GetTypeId("Picture");
            _videoAssetType = AssetDbHelper.GetTypeId("Video");
            _layerSelectionModel.SelectionChanged += OnLayerSelectionChanged;
        }

        public override string Description
        {
            get { return "Layer List Model"; }
        }

        #region ILayerListModel

        public IIMGPlayerModel IMGPlayerModel
        {
            get { return _imgPlayerModel; }
            set { _imgPlayerModel = value; OnPropertyChanged("IMGPlayerModel"); }
        }

        public ITransportModel Transport
        {
            get { return _transport; }
            set { _transport = value; OnPropertyChanged("Transport"); }
        }

        public MTime Position
        {
            get { return _position; }
            set { _position = value; OnPropertyChanged("Position"); }
        }

        public MTime StartPos
        {
            get { return _startPos; }
            set { _startPos = value; OnPropertyChanged("StartPos"); OnPropertyChanged("Duration"); }
        }

        public MTime EndPos
        {
            get { return _endPos; }
            set { _endPos = value; OnPropertyChanged("EndPos"); OnPropertyChanged("Duration"); }
        }

        public MTime Duration
        {
            get { return (_startPos.IsAssigned && _endPos.IsAssigned) ? _endPos - _startPos : MTime.Unassigned; }
        }

        public bool IsPlaying
        {
            get { return _isPlaying; }
            set { _isPlaying = value; OnPropertyChanged("IsPlaying"); }
        }

        public double MinimumMotionTime { get; set; }

        #endregion

        /// <summary>
        /// The top level layers, front layer first.
        /// </summary>
        public ObservableCollection<HierarchicalLayer> LayerTree
        {
            get { return _layerTree; }
        }

        public SelectionModel<HierarchicalLayer> LayerSelectionModel
        {
            get { return _layerSelectionModel; }
        }

        /// <summary>
        /// The layer the list is to bring into view: the first layer the titler selected.
        /// </summary>
        public HierarchicalLayer ScrollItemIntoView
        {
            get { return _scrollItemIntoView; }
            private set { _scrollItemIntoView = value; OnPropertyChanged("ScrollItemIntoView"); }
        }

        /// <summary>
        /// The layers and all the layers inside them, each before its own layers, in list order.
        /// </summary>
        public IList<HierarchicalLayer> GetDecendents(IEnumerable<HierarchicalLayer> layers)
        {
            List<HierarchicalLayer> result = new List<HierarchicalLayer>();
            foreach (HierarchicalLayer layer in layers)
            {
                result.Add(layer);
                result.AddRange(GetDecendents(layer.Children));
            }
            return result;
        }

        #region Building the tree from the titler

        public override void InitializeModel()
        {
            RebuildLayerTree();
        }

        public override void ResetModel()
        {
            _layerTree.Clear();
            _isSyncingSelection = true;
            _layerSelectionModel.ClearSelectedItems();
            _isSyncingSelection = false;
        }

        public override void OnDocumentSet()
        {
        }

        protected override void ForceDocumentUpdate()
        {
        }

        public override void OnTitleChangedUIThread(TitleChangedEventArgs changedArgs)
        {
            base.OnTitleChangedUIThread(changedArgs);
            bool layersChanged = false;
            bool selectionChanged = false;
            foreach (TitleChangedInfo info in changedArgs.ChangedObjectIds)
            {
                switch (info.type)
                {
                    case TitlerNotificationTypes.SceneChange:
                    case TitlerNotificationTypes.ObjectAdded:
                    case TitlerNotificationTypes.ObjectDeleted:
                    case TitlerNotificationTypes.ObjectsCreated:
                    case TitlerNotificationTypes.ConnectionAdded:
                    case TitlerNotificationTypes.ConnectionRemoved:
                    case TitlerNotificationTypes.ConnectionMoved:
                    case TitlerNotificationTypes.ConnectionChanged:
                    case TitlerNotificationTypes.ParameterChange:
                    case TitlerNotificationTypes.ObjectsVisibleChange:
                        layersChanged = true;
                        break;
                    case TitlerNotificationTypes.SelectSet:
                    case TitlerNotificationTypes.SelectClear:
                        selectionChanged = true;
                        break;
                }
            }
            if (layersChanged)
                RebuildLayerTree();
            else if (selectionChanged)
                TakeTitlerSelection();
        }

        private void RebuildLayerTree()
        {
            _layerTree.Clear();
            if (Adapter == null || Adapter.Titler == null)
                return;
            ITitler titler = Adapter.Titler;
            foreach (int id in titler.GetTopLevelLayers())
            {
                _layerTree.Add(CreateLayer(titler, id, null));
            }
            TakeTitlerSelection();
        }

        private HierarchicalLayer CreateLayer(ITitler titler, int id, HierarchicalLayer parent)
        {
            TitlerObjectTypes type = titler.GetObjectType(id);
            HierarchicalLayer layer = new HierarchicalLayer(id, titler.GetObjectName(id), type, parent);
            layer.IsVisible = titler.IsObjectVisible(id);
            if (type == TitlerObjectTypes.Group)
            {
                uint count = titler.GetGroupCount(id);
                for (uint i = 0; i < count; i++)
                {
                    layer.Children.Add(CreateLayer(titler, titler.GetGroupObject(id, i), layer));
                }
            }
            return layer;
        }

        private void TakeTitlerSelection()
        {
            if (Adapter == null)
                return;
            List<HierarchicalLayer> selected = GetDecendents(_layerTree).Where(l => Adapter.Titler.IsObjectSelected(l.Id)).ToList();
            _isSyncingSelection = true;
            _layerSelectionModel.SetSelectedItems(selected);
            _isSyncingSelection = false;
            if (selected.Count > 0)
                ScrollItemIntoView = selected[0];
        }

        /// <summary>
        /// A selection made in the list becomes the titler's selection.
        /// </summary>
        private void OnLayerSelectionChanged(object sender, EventArgs e)
        {
            if (_isSyncingSelection || Adapter == null)
                return;
            if (_layerSelectionModel.SelectedItems.Count == 0)
            {
                IClearObjectSelectionTitleCommand clear = CreateTitleCommand<IClearObjectSelectionTitleCommand>();
                if (clear != null)
                    CommandSequence.Execute(clear);
                return;
            }
            ISelectObjectsTitleCommand select = CreateTitleCommand<ISelectObjectsTitleCommand>();
            if (select == null)
                return;
            select.ObjectIds = _layerSelectionModel.SelectedItems.Select(l => l.Id).ToList();
            select.Toggle = false;
            CommandSequence.Execute(select);
        }

        #endregion

        #region Moving layers

        /// <summary>
        /// Whether the selected layers may go to the place: not onto or beside one of themselves
        /// or a layer inside them, and onto a layer only when it is a group.
        /// </summary>
        public bool QueryMoveSelectedLayers(HierarchicalLayer target, AddLayerLocation location)
        {
            if (target == null || _layerSelectionModel.SelectedItems.Count == 0)
                return false;
            if (_layerSelectionModel.SelectedItems.Any(l => l.Contains(target)))
                return false;
            if (location == AddLayerLocation.Onto && !target.IsGroup)
                return false;
            return true;
        }

        /// <summary>
        /// Moves the selected layers above or below the target layer, or into the target group as
        /// its front layers, keeping their list order.
        /// </summary>
        public void MoveSelectedLayers(HierarchicalLayer target, AddLayerLocation location)
        {
            if (!QueryMoveSelectedLayers(target, location))
                return;

            // A layer inside another selected layer moves with it.
            List<HierarchicalLayer> moved = GetDecendents(_layerTree)
                .Where(l => _layerSelectionModel.IsSelected(l) && !_layerSelectionModel.SelectedItems.Any(s => s != l && s.Contains(l)))
                .ToList();

            int parentId;
            int afterId = 0;
            if (location == AddLayerLocation.Onto)
            {
                parentId = target.Id;
            }
            else
            {
                parentId = target.Parent != null ? target.Parent.Id : Adapter.Titler.GetScene();
                IList<HierarchicalLayer> siblings = target.Parent != null ? (IList<HierarchicalLayer>)target.Parent.Children : _layerTree;
                if (location == AddLayerLocation.Below)
                {
                    afterId = target.Id;
                }
                else
                {
                    // Above the target: after the nearest layer before it that stays in place.
                    for (int i = siblings.IndexOf(target) - 1; i >= 0; i--)
                    {
                        if (!moved.Contains(siblings[i]))
                        {
                            afterId = siblings[i].Id;
                            break;
                        }
                    }
                }
            }

            IReconnectObjectTitleCommand cmd = CreateTitleCommand<IReconnectObjectTitleCommand>();
            if (cmd == null)
                return;
            cmd.ObjectIds = moved.Select(l => l.Id).ToList();
            cmd.NewParentId = parentId;
            cmd.AfterObjectId = afterId;
            CommandSequence.Execute(cmd);
        }

        #endregion

        #region Dropping library items

        /// <summary>
        /// Looks and motions go onto a layer that takes them; pictures and videos go anywhere. The
        /// first item of a known kind decides.
        /// </summary>
        public bool CanAddDbObjectsToLayerList(HierarchicalLayer target, List<IDbObject> objects, AddLayerLocation location)
        {
            IMGPlayerModel player = _imgPlayerModel as IMGPlayerModel;
            if (objects == null || player == null)
                return false;
            foreach (IDbObject obj in objects)
            {
                uint assetType = obj.Record.AssetType;
                if (assetType == _titleLookAssetType)
                    return target != null && location == AddLayerLocation.Onto && player.DoesLayerAcceptLooks(target.Id);
                if (assetType == _titleMotionAssetType)
                    return target != null && location == AddLayerLocation.Onto && player.DoesTypeAcceptMotion(target.Type);
                if (assetType == _pictureAssetType || assetType == _videoAssetType)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Onto a layer, the items are applied to it as on the player; beside a layer, pictures and
        /// videos become new layers that are then moved there.
        /// </summary>
        public void AddDbObjectsToLayerList(HierarchicalLayer target, List<IDbObject> objects, AddLayerLocation location)
        {
            IMGPlayerModel player = _imgPlayerModel as IMGPlayerModel;
            if (!CanAddDbObjectsToLayerList(target, objects, location))
                return;
            if (target != null && location == AddLayerLocation.Onto)
            {
                player.AddDbObjectsToInlayCommand(target.Id, objects, InlayCenter(player));
                return;
            }
            // New layers are made on empty space (object 0) and come selected.
            player.AddDbObjectsToInlayCommand(0, objects, InlayCenter(player));
            if (target != null)
            {
                TakeTitlerSelection();
                MoveSelectedLayers(target, location);
            }
        }

        /// <summary>
        /// Adds the motion to the layer, as a drop on the layer's timeline does.
        /// </summary>
        public void AddMotion(HierarchicalLayer layer, IDbObject motion)
        {
            IMGPlayerModel player = _imgPlayerModel as IMGPlayerModel;
            if (player == null || layer == null || motion == null)
                return;
            player.AddDbObjectsToInlayCommand(layer.Id, new List<IDbObject> { motion }, InlayCenter(player));
        }

        private static System.Windows.Point InlayCenter(IMGPlayerModel player)
        {
            System.Windows.Size size = player.InlaySize;
            return size.IsEmpty ? new System.Windows.Point(0, 0) : new System.Windows.Point(size.Width / 2, size.Height / 2);
        }

        #endregion

        public override bool Shutdown()
        {
            if (!base.Shutdown())
                return false;
            _layerSelectionModel.SelectionChanged -= OnLayerSelectionChanged;
            return true;
        }
    }
}
