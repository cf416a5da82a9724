/*
 * Library drops on the inlay preview are handled here. OnCanDrop sets the drag effect from the
 * kinds in the dragged list and the layer under the mouse. OnDropped hands the list, that layer's
 * id and the mouse point to the model's add command. The context menu adds a text layer at the
 * mouse.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// The title player's control: the inlay of the title, on which looks, motions, pictures and
    /// videos of the library can be dropped.
    /// </summary>
    public partial class TitlePlayerViewControl : IMGPlayerViewControl
    {
        private readonly uint _titleMotionAssetType;
        private readonly uint _titleLookAssetType;
        private readonly uint _pictureAssetType;
        private readonly uint _videoAssetType;

        public TitlePlayerViewControl(IModel model)
        {
            DataContext = model;
            InitializeComponent();
            // The asset type ids are looked up once here, and both drop handlers compare the
            // dragged items against them.
            _titleMotionAssetType = AssetDbHelper.GetTypeId(TitleEditorAssetTypes.TitleMotion);
            _titleLookAssetType = AssetDbHelper.GetTypeId(TitleEditorAssetTypes.TitleLook);
            _pictureAssetType = AssetDbHelper.GetTypeId("Picture");
            _videoAssetType = AssetDbHelper.GetTypeId("Video");
        }

        /// <summary>
        /// A look needs a layer that takes looks, a motion a layer that takes motions; a picture
        /// or video fills the layer under the mouse or becomes a new layer on empty space.
        /// </summary>
        protected override void OnCanDrop(object sender, DropEventArgs e)
        {
            // Data without the list format, or holding another type, leaves the list null, and the
            // drop is refused just as an empty list is.
            List<IDbObject> objList = e.DragEventArgs.Data.GetDataPresent(DragDropFormats.DbObjectList)
                ? DataObjectHelper.GetData(e.DragEventArgs.Data, DragDropFormats.DbObjectList) as List<IDbObject>
                : null;
            bool ok = false;
            if (MyModel != null && objList != null && objList.Count > 0)
            {
                int objectID = MyModel.GetObjectIdAtPosition(MouseUtil.GetPosition(InlayPreview));
                // Each kind is tested on its own, and any match accepts the whole list. A look
                // that the layer under the mouse does not take still passes when the list also
                // holds a picture or video, whereas the layer list lets the first known kind
                // decide.
                ok = (MyModel.DbObjectsContains(_titleLookAssetType, objList) && MyModel.DoesLayerAcceptLooks(objectID))
                    || (MyModel.DbObjectsContains(_titleMotionAssetType, objList) && MyModel.DoesTypeAcceptMotion(MyModel.GetObjectTypeFromId(objectID)))
                    || MyModel.DbObjectsContains(_pictureAssetType, objList)
                    || MyModel.DbObjectsContains(_videoAssetType, objList);
            }
            e.DragEventArgs.Effects = ok ? DragDropEffects.All : DragDropEffects.None;
        }

        protected override void OnDropped(object sender, DropEventArgs e)
        {
            if (MyModel == null || !e.DragEventArgs.Data.GetDataPresent(DragDropFormats.DbObjectList))
                return;
            List<IDbObject> objList = DataObjectHelper.GetData(e.DragEventArgs.Data, DragDropFormats.DbObjectList) as List<IDbObject>;
            Point mousePos = MouseUtil.GetPosition(InlayPreview);
            // The inlay takes keyboard focus only when the model's add returns true.
            if (objList != null && MyModel.AddDbObjectsToInlayCommand(MyModel.GetObjectIdAtPosition(mousePos), objList, mousePos))
                MyModel.InlayHasKeyboardFocus = true;
        }

        private void OnClickAddTextMenu(object sender, RoutedEventArgs e)
        {
            if (MyModel == null)
                return;
            // The point is the mouse's current position over the inlay, turned into the scale form
            // of NormalizeTypes.
            MyModel.AddTextLayerCommand.Execute(MyModel.NormalizeXY(Mouse.GetPosition(InlayPreview), NormalizeTypes.scale));
        }
    }
}
