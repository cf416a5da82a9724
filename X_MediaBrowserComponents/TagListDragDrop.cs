/*
 * Wires drag and drop onto a tag list box for a tag editor model. Init sets the box's drag, drop
 * and modifier flags and attaches the handlers. A drag starts only from the tag under the pointer
 * and carries its label as a TagList. While the pointer hovers, OnCanDrop picks the effect:
 * database object lists may be copied onto a tag to tag them, and, when rearranging is allowed, a
 * dragged tag may be moved after another. OnDropped then routes the data to the model through
 * PasteData, checking database objects first.
 */
using System.Collections.Generic;
using System.ComponentModel;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

using Braveren.TaltaNia.AssetDb;

using Braveren.AppFramework.WPF;

using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	public class TagListDragDrop
	{
		private bool _allowRearrange;
		private TagEditorModel _tagEditorModel;
		private BraverenListBox _tagListBox;

		public void Init(TagEditorModel tagEditorModel, BraverenListBox tagList, bool allowRearrange)
		{
			_tagEditorModel = tagEditorModel;
			// When false, only database object drops are handled; tag drops are refused in
			// OnCanDrop and ignored in PasteData.
			_allowRearrange = allowRearrange;
			_tagListBox = tagList;

			tagList.AllowDragFlags = DragFlags.StringListData | DragFlags.DbObjectListData;			
			tagList.AllowDropFlags = DropFlags.StringListData;
			tagList.ControlDropFlags = ControlDropFlags.ShiftKey | ControlDropFlags.ControlKey;

			if (allowRearrange)
			{
				// The control-key drop flag is enabled only for rearranging, where it marks a drop
				// over the first tag.
				tagList.AllowDropFlags |= DropFlags.ControlKey;
			}

			tagList.BeginDrag += OnTagListBeginDrag;
			tagList.CanDrag += OnTagListCanDrag;
			tagList.Dropped += OnDropped;
			tagList.CanDrop += OnCanDrop;
		}

		public void Shutdown()
		{
			if (_tagListBox == null) return;

			_tagListBox.BeginDrag -= OnTagListBeginDrag;
			_tagListBox.Dropped -= OnDropped;
			_tagListBox.CanDrop -= OnCanDrop;
		}

		#region Handle Drags

		void OnTagListCanDrag(object sender, CanDragEventArgs e)
		{
			// CanDrag is left untouched when no tag is hovered, so it keeps the value the sender
			// supplied.
			if (_tagEditorModel.HoverTag != null)
				e.CanDrag = true;
		}

		void OnTagListBeginDrag(object sender, DraggingEventArgs e)
		{
			if (_tagEditorModel.HoverTag == null)
			{
				e.AllowedEffects = DragDropEffects.None;
				return;
			}

			e.AllowedEffects = DragDropEffects.Copy | DragDropEffects.Move;

			if (e.DataObject == null)
				e.DataObject = new DataObject();

			List<string> list = new List<string>();
			list.Add(_tagEditorModel.HoverTag.Label);
			// Carries the model's SystemTagClassId along with the single label, so receivers know
			// which tag class the label belongs to.
			TagList tagListData = new TagList { Tags = list, SystemTagClassId = _tagEditorModel.SystemTagClassId };
			e.DataObject.SetData(DragDropFormats.TagList, tagListData);

			Point offset = e.DragFeedbackOffset.Value;
			e.DragFeedback = CreateDragFeedbackControl(_tagEditorModel.HoverTag, ref offset);
			e.DragFeedbackOffset = offset;
		}

		private DragFeedbackControl CreateDragFeedbackControl(Tag tag, ref Point offset)
		{
			TagDragFeedback tagDragFeedback = new TagDragFeedback();
			tagDragFeedback.DataContext = tag;
			tagDragFeedback.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
			// Sets the vertical offset to half the feedback control's Height; for example, a
			// control 24 high gives 12.
			offset.Y = tagDragFeedback.Height / 2;

			// Build a DragFeedbackControl - the default container
			return new DragFeedbackControl(tagDragFeedback);
		}

		#endregion Handle Drags

		#region Handle Drops

		private void OnDropped(object sender, DropEventArgs e)
		{
			ListBoxItem item = e.RelatedTarget as ListBoxItem;

			#region Context Checking

			object targetData = null;

			// A drop past the last item has no ListBoxItem, so targetTag stays null.
			if (item != null)
				targetData = item.Content;

			Tag targetTag = targetData as Tag;

			#endregion Context Checking

			PasteData(e.DragEventArgs.Data, targetTag, e.DropFlags);
		}

		private void PasteData(IDataObject dataObject, Tag targetTag, DropFlags dropFlags)
		{
			// Database objects take precedence, so data carrying both formats is treated as a
			// tagging drop and never as a rearrange.
			if (dataObject.GetDataPresent(DragDropFormats.DbObjectList))
			{
				OnDbObjectsDropped(dataObject, targetTag);
				return;
			}

			if (_allowRearrange)
			{
				OnTagSelfDropped(dataObject, targetTag, dropFlags);
			}
		}

		private void OnDbObjectsDropped(IDataObject dataObject, Tag targetTag)
		{
			if (targetTag == null) return;

			IList<IDbObject> droppedObjects = DataObjectHelper.GetData(dataObject, DragDropFormats.DbObjectList) as IList<IDbObject>;

			// Applies the target tag's label, in the model's system tag class, to the dropped
			// objects.
			_tagEditorModel.ApplyTagToDbObjects(_tagEditorModel.SystemTagClassId, targetTag.Label, droppedObjects);
		}

		private void OnTagSelfDropped(IDataObject dataObject, Tag targetTag, DropFlags dropFlags)
		{
			// Ignore tag drops at end of list
			if (targetTag == null) return;

			// OnTagSelfCanDrop keeps the ControlKey flag only when the hovered tag is the first in
			// the list, so that case passes a null anchor while other accepted drops keep their
			// target.
			if (dropFlags == DropFlags.ControlKey)
			{
				targetTag = null;
			}

			TagList tagList = DataObjectHelper.GetData(dataObject, DragDropFormats.TagList) as TagList;

			// Only the first label is used; drags begun here carry exactly one.
			_tagEditorModel.PositionTagAfter(tagList.Tags[0], targetTag);

			// update so that it shows
			ICollectionView list = CollectionViewSource.GetDefaultView(_tagEditorModel.Tags);
			// Refreshing the default view makes bound lists show the new order.
			list.Refresh();
		}

		#endregion Handle Drops

		#region Handle Allowed Drop Operations

		private void OnCanDrop(object sender, DropEventArgs e)
		{
			// check Dragging Content, show we allow a drop
			if (e.DragEventArgs.Data.GetDataPresent(DragDropFormats.DbObjectList))
				OnDbObjectCanDrop(sender, e);
			else if (_allowRearrange)
			{
				OnTagSelfCanDrop(sender, e);
			}
			else
			{
				e.DragEventArgs.Effects = DragDropEffects.None;
				e.DropFlags = 0;
				e.FeedbackDropFlags = 0;
			}
		}

		void OnDbObjectCanDrop(object sender, DropEventArgs e)
		{
			bool canDrag = false;

			// This is an exact equality test, so a flag value combining StringListData with a
			// modifier is refused.
			canDrag = (e.DropFlags == DropFlags.StringListData);

			if (canDrag == false)
			{
				e.DragEventArgs.Effects = DragDropEffects.None;
				e.DropFlags = 0;
				e.FeedbackDropFlags = 0;
			}
			else
				e.DragEventArgs.Effects = DragDropEffects.Copy;
		}

		void OnTagSelfCanDrop(object sender, DropEventArgs e)
		{
			bool canDrag = false;

			Tag hoverTag = null;

			ListBoxItem item = e.RelatedTarget as ListBoxItem;

			if (item != null)
			{
				hoverTag = item.Content as Tag;
			}

			bool startListDrag = false;
			if (e.DropFlags == DropFlags.ControlKey)
			{
				Tag firstTag = null;
				// The first tag is read from the default view, so it follows that view's current
				// sorting and filtering.
				ICollectionView list = CollectionViewSource.GetDefaultView(_tagListBox.ItemsSource);
				var en = list.GetEnumerator();

				if (en.MoveNext())
				{
					firstTag = en.Current as Tag;
				}

				// Labels are compared rather than references, so any tag with the first tag's
				// label also counts.
				if (firstTag != null && hoverTag != null && hoverTag.Label == firstTag.Label)
				{
					startListDrag = true;
				}
			}

			if (hoverTag != null)
			{
				// all other cases or list start drag, we are cool
				if (e.DropFlags != DropFlags.ControlKey || startListDrag)
					canDrag = true;
			}

			if (canDrag == false)
			{
				e.DragEventArgs.Effects = DragDropEffects.None;
				e.DropFlags = 0;
				e.FeedbackDropFlags = 0;
				return;
			}

			if (!startListDrag)
			{
				// Rewrites the flags so OnTagSelfDropped sees StringListData and keeps its target.
				e.DropFlags = DropFlags.StringListData;
				e.FeedbackDropFlags = DropFlags.StringListData;
			}

			e.DragEventArgs.Effects = DragDropEffects.Move;
		}

		#endregion Handle Allowed Drop Operations
	}
}
