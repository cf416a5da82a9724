/*
 * Adds a "revert to original" action to the media library's item menus. When the menu is built,
 * the action is offered if any selected record is flagged as a variation. Running it asks the
 * document manager to remove the replacement for each flagged record in the selection.
 */
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	internal class VariationRecordHandler
	{
		IDocumentManager _docMgr;
		IMediaLibraryModel _libraryModel;

		public VariationRecordHandler(IMediaLibraryModel libModel)
		{
			_docMgr = PublicInterface.Get<Braveren.TaltaNia.IDocumentManager>();
			_libraryModel = libModel;

			// The action is registered for all asset types; whether it shows up is decided each
			// time by OnItemCreateRevertToOriginal.
			libModel.RegisterDynamicItemAction(libModel.AllAssetTypes, "revert to original", "Revert to original", OnItemCreateRevertToOriginal, 25.0);
		}

		public void Shutdown()
		{
		}

		/// <summary>
		/// The clicked dbObject is ignored; the whole current selection is scanned, stopping at the
		/// first variation record. The list returned holds one action or is empty.
		/// </summary>
		private List<ItemAction> OnItemCreateRevertToOriginal(IDbObject dbObject, ItemAction action)
		{
			var listActions = new List<ItemAction>();

			bool containsVariatonRecord = false;
			foreach (IDbObject curObject in _libraryModel.SelectedDbObjects)
			{
				if(((DbRecordStatusFlags.IsVariation & curObject.Record.StatusFlags) != 0))
				{
					containsVariatonRecord = true;
					break;
				}
			}

			// add revert to original.
			if(containsVariatonRecord)
			{
				ItemAction      revertToOriginal = new ItemAction();
				revertToOriginal.Label           = StringTranslator.GetString("variationRevertToOriginalString");
				revertToOriginal.ActionCallback  = new ItemActionCallback(OnRevertToOriginal);
				listActions.Add(revertToOriginal);
			}

			return listActions;
		}

		private void OnRevertToOriginal(IDbObject dbObject, object tag, IMediaLibraryModel libraryModel)
		{
			// This uses the library model given to the callback, not the stored field. Records in
			// the selection without the variation flag are skipped.
			foreach (IDbObject curObject in libraryModel.SelectedDbObjects)
			{
				if (((DbRecordStatusFlags.IsVariation & curObject.Record.StatusFlags) != 0))
					_docMgr.RemoveReplacement(curObject.Record.Guid);
			}
		}
	}
}
