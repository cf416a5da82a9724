/*
 * Adds a "Combine" item action for Video assets that appears in the scenes view and merges the
 * selected scene sub-records through an IAssetDbCombineSubClipsCmd. Init registers the dynamic
 * action at position 91, and Shutdown unregisters it by the same callback, so Init must run first.
 * The builder offers one menu entry only when the command built from the current selection can run
 * and every selected object is a scene sub-record. The command is built again from the selection
 * when the entry is chosen.
 */
using System.Collections.Generic;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia.AssetDb;

using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// This class adds the ability to combine scenes to the scenes view. 
    /// </summary>
    class CombineScenes
    {
        private IMediaLibraryModel _libraryModel;

        public void Init(IMediaLibraryModel libraryModel)
        {
            _libraryModel = libraryModel;
            _libraryModel.RegisterDynamicItemAction(new AssetTypeSet(AssetDbHelper.GetTypeId("Video")), "combine", "Combine", OnCreateCombineScenes, 91).IsAvailableInScenesView = true;
        }

        public void Shutdown()
        {
            _libraryModel.UnregisterItemAction(OnCreateCombineScenes);
        }

        /// <summary>
        /// An empty returned list means no menu entry is offered for dbObject.
        /// </summary>
        private List<ItemAction> OnCreateCombineScenes(IDbObject dbObject, ItemAction action)
        {
            List<ItemAction> items = new List<ItemAction>();

            // See if any valid selection.
            ICommand cmd = CreateCombineScenesCommand(dbObject);
            if (!cmd.CanDo())
                return items;

            // Check for any records not of type subrecords
            foreach (IDbObject item in _libraryModel.SelectedDbObjects)
            {
                DbSubRecord subItem = item.Record as DbSubRecord;
                // A single non-sub-record, or a sub-record without the Scene flag, withholds the
                // entry: two scenes plus one full clip yields an empty list.
                if (subItem == null || (subItem.StatusFlags & DbRecordStatusFlags.Scene) == 0)
                    return items;
            }

            ItemAction menu = new ItemAction();
            menu.ActionCallback = OnCombineScenes;
            menu.AppliedAssetTypes = new AssetTypeSet(AssetDbHelper.GetTypeId("Video"));
            menu.Label = StringTranslator.GetString("combineScenesMenuString");
            menu.Position = action.Position;

            items.Add(menu);

            return items;
        }

        private ICommand CreateCombineScenesCommand(IDbObject dbObject)
        {
            // Records come from the library's current selection, in enumeration order, not from
            // dbObject.
            IAssetDbCombineSubClipsCmd command = _libraryModel.CreateCommand<IAssetDbCombineSubClipsCmd>();
            foreach (IDbObject selObject in _libraryModel.SelectedDbObjects)
            {
                command.Records.Add(selObject.Record);
            }
            return command;
        }

        private void OnCombineScenes(IDbObject dbObject, object tag, IMediaLibraryModel libraryModel)
        {
            ICommand cmd = CreateCombineScenesCommand(dbObject);
            if (cmd.CanDo())
            {
                _libraryModel.CommandSequence.Execute(cmd);
            }
        }
    }
}
