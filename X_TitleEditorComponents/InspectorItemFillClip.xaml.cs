/*
 * Shows a preview player for the clip referenced by the ValuePropertyFillClip in the DataContext.
 * It also shows a scrubber unless the clip is a freeze. Scrubbing the preview writes its position
 * back as MarkIn, and MarkIn changes on the clip move the preview. Dropping a picture or video
 * asset, or choosing a color or gradient from the picker opened by a remote command, hands the
 * result to the property. The preview model and its views are created lazily for the first valid
 * clip and shut down on unload.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia;
using Braveren.NGStudio.ElromexTools;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
	/// <summary>
	/// Interaction logic for InspectorItemFillClip.xaml
	/// </summary>
    public partial class InspectorItemFillClip : UserControl
    {
        /// <summary>
        /// Asset type ids are looked up once by name and compared against the records of dragged
        /// objects.
        /// </summary>
        private readonly uint _pictureAssetType;
		private readonly uint _videoAssetType;
		private DropManager _dropManager;
        private bool _isLoaded = false;

        private IPreviewMediaPlayerModel _previewModel;
        private IView _preview;
        private IView _scrubber;

        /// <summary>
        /// The current DataContext as ValuePropertyFillClip; its Value is the FillClip whose
        /// changes are observed.
        /// </summary>
        private ValuePropertyFillClip _fillProp;

        public InspectorItemFillClip()
        {
            InitializeComponent();
			Loaded += OnLoaded;
			Unloaded += OnUnloaded;
            _pictureAssetType = AssetDbHelper.GetTypeId("Picture");
            _videoAssetType = AssetDbHelper.GetTypeId("Video");
            
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Detaches from the old clip before taking the new DataContext. A DataContext of
            // another type leaves _fillProp null and the existing preview untouched.
            if (_fillProp != null && _fillProp.Value != null)
                _fillProp.Value.PropertyChanged -= OnClipPropertyChanged;
            _fillProp = DataContext as ValuePropertyFillClip;
            if (_fillProp != null)
                UpdateBackgroundFill(_fillProp.Value);
        }

        /// <summary>
        /// Removing the handler before adding it keeps exactly one subscription, even though both
        /// DataContextChanged and Loaded call this.
        /// </summary>
        private void UpdateBackgroundFill(FillClip fill)
        {
            fill.PropertyChanged -= OnClipPropertyChanged;
            fill.PropertyChanged += OnClipPropertyChanged;
            UpdateClipFillControl(fill);
        }

        private void OnClipPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A MarkIn change only moves the preview, and only when the position differs. This
            // avoids a loop with OnPreviewModelPropertyChanged, which sets MarkIn while scrubbing.
            // Any other property rebuilds the preview.
            if (e.PropertyName == "MarkIn")
            {
                var fillClip = sender as FillClip;
                if (fillClip == null)
                    return;
                if (_previewModel != null && fillClip.ClipId != null && _previewModel.Position != fillClip.MarkIn)
                    _previewModel.Position = fillClip.MarkIn;
            }
            else if (_fillProp != null)
                UpdateClipFillControl(_fillProp.Value);
        }

        private void UpdateClipFillControl(FillClip fill)
        {
            // Nothing is built until the clip has a valid id, a document and a SourceRefId other
            // than -1.
            if (fill == null || fill.ClipId == null || fill.ClipId.IsInvalid() || fill.Document == null || fill.SourceRefId == -1)
                return;
            // The preview model is created once. On later calls its handler is removed first, so
            // the code below re-adds it at most once.
            if (_previewModel == null)
            {
                _previewModel = ClassTypeImplementingInterface.CreateInstance<IPreviewMediaPlayerModel>();
                _previewModel.Initialize(new MVCInfo());
            }
            else
                _previewModel.PropertyChanged -= OnPreviewModelPropertyChanged;

            
            bool isFreeze = false;
            IObjectSnapshot snapShot = fill.Document.GetObject(fill.ClipId);
            if (snapShot.Is<IBaseClip>())
            {
                var baseClip = snapShot.As<IBaseClip>();
                _previewModel.SetClip(baseClip);
                // A clip of infinite duration counts as a freeze: it gets no position sync and no
                // scrubber.
                isFreeze = baseClip.ClipDuration.IsInfinity;

                if (!isFreeze)
                {
                    // For example, with a MarkIn of 2.5 the player starts at 0 and shows position
                    // 2.5.
                    _previewModel.StartPos = (MTime)0.0;
                    _previewModel.Position = fill.MarkIn;
                    _previewModel.PropertyChanged += OnPreviewModelPropertyChanged;
                }

                if (_previewModel.M_Player != null)
                    _previewModel.M_Player.EnableDoubleClick = false;
            }

            // Views are requested from ModelViewManager by hint, a Rookie "Inlay" view for the
            // picture and an Expert "Transport" view for the scrubber. Each is created only once,
            // until Unloaded clears it.
            if (_preview == null && _previewModel != null)
            {
                _preview = ModelViewManager.GetView(_previewModel, new MvViewHint(MvExpertLevel.Rookie, "Inlay"));
                if (_preview != null)
                    _preview.Initialize(new MVCInfo());
            }
            if (_preview != null)
                DropZone.Child = _preview.UIElement;

            if (!isFreeze && _scrubber == null)
            {
                _scrubber = ModelViewManager.GetView(_previewModel, new MvViewHint(MvExpertLevel.Expert, "Transport"));
                if (_scrubber != null)
                    _scrubber.Initialize(new MVCInfo());
            }
            if (!isFreeze && _scrubber != null)
                ScrubberBorder.Child = _scrubber.UIElement;

            // For a freeze the scrubber area is emptied, but an existing scrubber view is kept.
            if (isFreeze)
                ScrubberBorder.Child = null;
        }

        /// <summary>
        /// Only position changes made while scrubbing become MarkIn, so positions set from MarkIn
        /// never write back. The scrubbing state is mirrored as the property's Changing flag.
        /// </summary>
        private void OnPreviewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (_fillProp == null || _fillProp.Value == null)
                return;
            switch (e.PropertyName)
            {
                case "Position":
                    if (_previewModel.IsScrubbing)
                        _fillProp.MarkIn = _previewModel.Position;
                    break;
                case "IsScrubbing":
                    _fillProp.Changing = _previewModel.IsScrubbing;
                    break;
            }
        }

        /// <summary>
        /// Loaded can fire again after Unloaded. Each load creates a new drop manager and rebuilds
        /// the preview from the current clip, because Unloaded shuts the preview down.
        /// </summary>
        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_isLoaded)
                return;
            _isLoaded = true;

            _dropManager = new DropManager(this);
            _dropManager.AllowDropFlags = DropFlags.OntoRoot;
            _dropManager.CanDrop += OnCanDrop;
            _dropManager.Dropped += OnDropped;

            if (_fillProp != null && _fillProp.Value != null)
                UpdateBackgroundFill(_fillProp.Value);
        }

        /// <summary>
        /// Tears down in order: the clip subscription, the drop manager, the views, and then the
        /// preview model they were built from.
        /// </summary>
        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            _isLoaded = false;

            if (_fillProp != null && _fillProp.Value != null)
                _fillProp.Value.PropertyChanged -= OnClipPropertyChanged;

            if (_dropManager != null)
            {
                _dropManager.CanDrop -= OnCanDrop;
                _dropManager.Dropped -= OnDropped;
                _dropManager = null;
            }

            if (_preview != null)
            {
                _preview.Shutdown();
                _preview = null;
            }

            if (_scrubber != null)
            {
                _scrubber.Shutdown();
                _scrubber = null;
            }

            if (_previewModel != null)
            {
                _previewModel.PropertyChanged -= OnPreviewModelPropertyChanged;
                _previewModel.Shutdown();
                _previewModel = null;
            }
        }
        /// <summary>
        /// Copy is offered only when the drag carries a picture or video and the property enables
        /// media drops.
        /// </summary>
        private void OnCanDrop(object sender, DropEventArgs e)
        {
            IDbObject pic;
            bool isVideo;
            if (DataHasPicVideo(e.DragEventArgs.Data, out pic, out isVideo) && EnableMediaDrop())
                e.DragEventArgs.Effects = DragDropEffects.Copy;
            else
                e.DragEventArgs.Effects = DragDropEffects.None;
        }

        /// <summary>
        /// Scans the dragged DbObject list and returns the first picture or video, skipping entries
        /// without a record; isVideo tells which type matched. For example, the list [no record,
        /// video, picture] yields the video with isVideo true.
        /// </summary>
        private bool DataHasPicVideo(IDataObject data, out IDbObject firstFoundPicVideoObject, out bool isVideo)
        {
            var list = DataObjectHelper.GetData(data, DragDropFormats.DbObjectList) as IList<IDbObject>;
            if (list != null)
            {
                foreach (IDbObject obj in list)
                {
                    DbRecord record = obj.Record;
                    if (record == null) continue;

                    if (record.AssetType == _pictureAssetType || record.AssetType == _videoAssetType)
                    {
                        firstFoundPicVideoObject = obj;
                        isVideo = record.AssetType == _videoAssetType;
                        return true;
                    }
                }
            }

            firstFoundPicVideoObject = null;
            isVideo = false;
            return false;
        }
		
        private void OnDropped(object sender, DropEventArgs e)
        {
            IDbObject obj;
            bool isVideo;
            // Only the first picture or video found is handed to the property as DroppedObject.
            if (DataHasPicVideo(e.DragEventArgs.Data, out obj, out isVideo))
            {
                var prop = DataContext as ValuePropertyFillClip;
                prop.DroppedObject = obj;
            }
		}

        private void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Opens the color picker through a named remote command with no starting color. The
            // callbacks below receive the chosen solid color or gradient and store it on the
            // property.
            var cmd = new RemoteModelCommand();
            cmd.RemoteCommandName = "TitleEditor.ShowColorPicker";
            var parm = ClassTypeImplementingInterface.CreateInstance<IShowColorCommandParameter>();
            parm.Color = null;
            parm.ColorChangedCallBack = OnColorChanged;
            parm.GradientChangedCallBack = OnGradientChanged;
            cmd.Execute(parm);
        }

        private void OnColorChanged(ISolidColorBrushParameterValue color)
        {
            var prop = DataContext as ValuePropertyFillClip;
            prop.NewSolidColor = color;
        }

        private void OnGradientChanged(ILinearGradientBrushParameterValue gradient)
        {
            var prop = DataContext as ValuePropertyFillClip;
            prop.NewGradientColor = gradient;
        }

        private bool EnableMediaDrop()
        {
            var prop = DataContext as ValuePropertyFillClip;
            return prop != null && prop.EnableMediaDrop;
        }
    }
}
