/*
 * A library model set up as a compact context-navigation browser. The constructor copies filter,
 * grouping, sorting, selection and active item from a source library model. It then forwards every
 * later browser selection change to EditingObjectChanged subscribers.
 */
using System;
using Braveren.TaltaNia.AssetDb;
using Braveren.NGStudio.Api;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	public class ContextNavLibraryModel : MediaLibraryModel, IContextNavigationModel
	{
		/// <summary>
		/// Returns the whole current selection of objects, not a single object.
		/// </summary>
		public object CurrentActiveObject
		{
			get { return this.SelectedDbObjects; }
		}

		public event Action<IContextNavigationModel, object, string> EditingObjectChanged;

		public ContextNavLibraryModel(IMediaLibraryModel mainLibModel)
		{
			InitForContextNavigation(mainLibModel);

			BrowserSelectionChanged += OnBrowserSelectionChanged;
		}

		void InitForContextNavigation(IMediaLibraryModel srcModel)
		{
			// Display settings are fixed here: horizontal navigation style, item size 32, and item
			// playback off.
			ItemDisplay = ItemDisplayStyle.HorizontalNavigate;
			ItemDisplayOptions = ItemDisplayOptions.ContextNavigation;
			ItemDisplaySize = 32;
			IsItemPlayEnabled = false;

			this.CurrentViewFilter.CopyFrom( srcModel.CurrentViewFilter);
			this.GroupKey = srcModel.GroupKey;
			this.GroupOrder = srcModel.GroupOrder;
			this.SortKey = srcModel.SortKey;
			this.SortOrder = srcModel.SortOrder;

			this.SelectedRecords = srcModel.SelectedRecords;
			this.SelectionModel.SetCurrentItemActivate(srcModel.SelectionModel.ActiveItem);
		}

		void OnBrowserSelectionChanged( object sender, BrowserSelectionChangedEventArgs e)
		{
			if (EditingObjectChanged != null)
			{
				// The selected objects from the event are passed as the new editing object, and
				// the third argument is always null.
				EditingObjectChanged(this, e.SelectedDbObjects, null);
			}

		}
	}
}
