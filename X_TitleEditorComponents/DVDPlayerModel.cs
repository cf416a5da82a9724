using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// The player of the title editor in menu mode: a title player on which menu buttons of the
    /// library can be dropped, each becoming the layers of a disc menu button.
    /// </summary>
    public class DVDPlayerModel : IMGPlayerModel, IDVDPlayerModel
    {
        private readonly uint _menuButtonAssetType;

        public DVDPlayerModel()
        {
            _menuButtonAssetType = AssetDbHelper.GetTypeId(DVDEditorAssetTypes.MenuButton);
        }

        public override string Description
        {
            get { return "DVD Player Model"; }
        }

        /// <summary>
        /// A button can be added while a title is open and the dragged items hold a menu button.
        /// </summary>
        public bool CanAddButtonToInlayCommand(List<IDbObject> DbObjects, Point Position)
        {
            return Adapter != null && DbObjects != null && DbObjectsContains(_menuButtonAssetType, DbObjects);
        }

        /// <summary>
        /// Makes the first menu button of the dragged items into button layers at the point.
        /// </summary>
        public void AddButtonToInlayCommand(List<IDbObject> DbObjects, Point Position)
        {
            if (!CanAddButtonToInlayCommand(DbObjects, Position))
                return;
            IDbObject button = DbObjects.First(o => o.Record != null && o.Record.AssetType == _menuButtonAssetType);

            ICreateDVDButtonLayersTitleCommand cmd = CreateTitleCommand<ICreateDVDButtonLayersTitleCommand>();
            if (cmd == null)
                return;
            // The scene takes the position in its pixels; the point is turned into scene
            // coordinates (-0.5 to 0.5, y up) first.
            Point world = NormalizeXY(Position, NormalizeTypes.world);
            cmd.PositionX = (int)((world.X + 0.5) * Adapter.Titler.GetSceneWidth());
            cmd.PositionY = (int)((0.5 - world.Y) * Adapter.Titler.GetSceneHeight());
            cmd.Simulate = false;
            cmd.AddInsertInfo(new RecordInsertInfo(button.Record.Guid, MTime.Unassigned, MTime.Unassigned));
            CommandSequence.Execute(cmd);
        }

        /// <summary>
        /// Media dropped on a button itself is not taken: a button's picture goes on its media layer.
        /// </summary>
        public bool IgnoreMediaDropOnButton(int ObjectId)
        {
            return Adapter != null && ObjectId != 0 && Adapter.Titler.IsDVDButton(ObjectId);
        }
    }
}
