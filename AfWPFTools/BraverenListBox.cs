/*
 * A ListBox that hands drag detection to a DragManager and drop tracking to a DropManager, and
 * turns their callbacks into its own CanDrag, BeginDrag, EndDrag, CanDrop and Dropped events.
 * AllowDragFlags decides whether drags start and which feedback, data and effects they preset.
 * AllowDropFlags and the pointer position over an item decide the DropFlags of a drop. When
 * RepositionSelf or CopySelf is set, each drag stamps its data with a new Guid. A drop carrying
 * that same Guid is handled here by moving or copying items inside ItemsSource, and CanDrop and
 * Dropped are not raised for it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Collections.ObjectModel;
using System.Collections;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection;

namespace Braveren.AppFramework.WPF
{
	public class BraverenPassiveListBoxItem : ListBoxItem
	{
		protected override void OnMouseLeftButtonDown(System.Windows.Input.MouseButtonEventArgs e)
		{
			base.OnMouseLeftButtonDown(e);
			// The attached property defaults to true. After the base class has handled the press,
			// the event is marked unhandled again and keeps bubbling to ancestors such as the list
			// box. Setting the property to false on an item leaves the press handled.
			if (BraverenPassiveListBoxItemHelper.GetIsDisableExpandBehvior(this) == true)
			{
				e.Handled = false;
			}
		}
	}

	public static class BraverenPassiveListBoxItemHelper
	{
		public static bool GetIsDisableExpandBehvior(DependencyObject d)
		{
			return (bool)d.GetValue(IsDisableExpandBehviorProperty);
		}

		public static void SetIsDisableExpandBehvior(DependencyObject d, bool value)
		{
			d.SetValue(IsDisableExpandBehviorProperty, value);
		}

		// Using a DependencyProperty as the backing store for IsDisableExpandBehvior.  This enables animation, styling, binding, etc...
		public static readonly DependencyProperty IsDisableExpandBehviorProperty =
			DependencyProperty.RegisterAttached("IsDisableExpandBehvior", typeof(bool), typeof(BraverenPassiveListBoxItemHelper), new FrameworkPropertyMetadata(true));
	}

	public class BraverenListBox : ListBox
	{
		/// <summary>
		/// Zero by default, which leaves the Enable bit clear, so OnCanDragCore declines every drag
		/// until flags are assigned. The same field also selects feedback, preset data, allowed
		/// effects and self-handling.
		/// </summary>
		private DragFlags _AllowDragFlags;
		private DragManager _DragManager = null;

		/// <summary>
		/// Zero by default, which makes OnCanDropCore refuse every drop. The property setter also
		/// pushes each new value to the drop manager.
		/// </summary>
		private DropFlags _AllowDropFlags;
		/// <summary>
		/// Only stored and mirrored to the drop manager by the ControlDropFlags setter.
		/// </summary>
		private ControlDropFlags _ControlDropFlags;
		private DropManager _DropManager = null;

		/// <summary>
		/// Both managers are created first because the AllowDropFlags, ControlDropFlags and
		/// DropFeedBackStyle setters write straight through to _DropManager. Manager events go to
		/// the private core handlers, which apply the flags before any public event is raised.
		/// </summary>
		public BraverenListBox()
		{
			_DragManager = new DragManager(this);
			_DragManager.CanDrag += OnCanDragCore;
			_DragManager.BeginDrag += OnBeginDrag;
			_DragManager.EndDrag += OnEndDrag;
			_DragManager.NoDrag += OnNoDrag;

			_DropManager = new DropManager(this);
			_DropManager.CanDrop += OnCanDropCore;
			_DropManager.CanDropRepeated += OnCanDropRepeatedCore;
			_DropManager.Dropped += OnDroppedCore;
		}

		/// <summary>
		/// Runs the default constructor first, so _DropManager exists before its feedback setting
		/// is changed.
		/// </summary>
		public BraverenListBox(bool IsShowingDropFeedback) : this()
		{
			_DropManager.IsShowingDropFeedback = IsShowingDropFeedback;
		}

		/// <summary>
		/// Every generated container is a BraverenPassiveListBoxItem, so the list box receives item
		/// mouse presses for drag detection.
		/// </summary>
		protected override DependencyObject GetContainerForItemOverride()
		{
			return new BraverenPassiveListBoxItem();
		}

		#region Drag Things

		public DragFlags AllowDragFlags
		{
			get { return _AllowDragFlags; }
			set { _AllowDragFlags = value; }
		}

		/// <summary>
		/// Format key under which OnBeginDrag stores the copied selection and DragHandleSelfDropped
		/// reads it back. Both must use the same value for a self-drop to find its items. Null or
		/// empty values throw.
		/// </summary>
		public string DragDataFormat
		{
			get { return _DragDataFormat; }
			set
			{
				if (string.IsNullOrEmpty(value))
				{
					throw new ArgumentException("DragDataFormat must be a valid non empty string.");
				}
				_DragDataFormat = value;
			}
		}

		public event CanDragEventHandler CanDrag;
		public virtual event DraggingEventHandler BeginDrag;
		public event DraggingEventHandler EndDrag;

		/// <summary>
		/// Decides whether a press may start a drag. Only presses whose original source is a Visual
		/// inside a ListBoxItem go further. That item becomes RelatedSource and OnCanDrag decides.
		/// Presses anywhere else return with the args untouched.
		/// </summary>
		private void OnCanDragCore(object sender, CanDragEventArgs e)
		{
			// A clear Enable bit ends the decision here: the args are marked handled, and CanDrag
			// is neither set nor raised.
			if ((_AllowDragFlags & DragFlags.Enable) == 0)
			{
				e.Handled = true;
				return;
			}

			// Only respond to mouse events that originated from an BraverenListBox subclass.
			// Falling back to a parent BraverenListBox for drag events targetted at child visuals (that are
			// not themselves ListBoxItems) can have serious negative impacts on intended behavior.
			if (!(e.MouseButtonEventArgs.OriginalSource is Visual)) return;
			ListBoxItem lbi = VisualTree.FindAssignableParent<ListBoxItem>(e.MouseButtonEventArgs.OriginalSource as DependencyObject, true);
			if (lbi == null) return;

			// Kept on the args so OnNoDrag can later select this exact item.
			e.RelatedSource = lbi;

			OnCanDrag(this, e);

			if (e.CanDrag == true)
			{
				// Intent of the following code:
				// - If they clicked on a selected item, delay deselecting until the mouse button is lifted.
				//   This allows the user to drag the selection instead of changing the selection.
				// - If they clicked on an unselected item, set the selection to only that item.
				//   Thus Ctrl-clicking on an unselected item adds one item to the selection,
				//   and Ctrl-clicking on a selected item removes it from the selection.
				// (From http://support.microsoft.com/kb/324751/en-us)

				bool canChangeSelection = (SelectedItems.Count > 1);
				// This case is a press on an already selected item, with no modifier keys, while
				// two or more items are selected. The press is marked handled so the whole
				// selection stays intact for dragging. WantNoDragEvent requests the NoDrag
				// callback, which OnNoDrag uses to narrow the selection afterwards. For example,
				// with three items selected, pressing one and releasing without dragging leaves
				// only that item selected, while dragging carries all three.
				if (lbi.IsSelected == true &&
				  Keyboard.Modifiers == ModifierKeys.None)
				{
					if (canChangeSelection == true )
					{
						this.Focus();

						// default behavior is to deselect all but clicked item, on mouse up.
						e.MouseButtonEventArgs.Handled = true;
						e.WantNoDragEvent = true;
					}
				}
			}
		}

		/// <summary>
		/// With no CanDrag subscriber, every press that reaches here is accepted and marked
		/// handled. With a subscriber, the subscriber alone sets CanDrag and Handled.
		/// </summary>
		protected virtual void OnCanDrag(object sender, CanDragEventArgs e)
		{
			if (CanDrag != null)
			{
				CanDrag(sender, e);
				return;
			}
			e.CanDrag = true;
			e.Handled = true;
		}

		/// <summary>
		/// Fills the drag args from the current selection and AllowDragFlags, lets a BeginDrag
		/// subscriber adjust them, then stamps self-handled drags. Nothing is set when the
		/// selection is empty.
		/// </summary>
		protected virtual void OnBeginDrag(object sender, DraggingEventArgs e)
		{
			IList selection = SelectedItems;
			if (selection.Count == 0) return;

			bool presetRoot = ((_AllowDragFlags & DragFlags.PresetFeedbackRoot) != 0);
			bool presetChild = ((_AllowDragFlags & DragFlags.PresetFeedbackChild) != 0);
			if (presetRoot | presetChild)
			{
				List<UIElement> uiElements = new List<UIElement>();
				ItemContainerGenerator itemContainerGenerator = this.ItemContainerGenerator;
				// Feedback shows at most PreferredMaximumNumberOfUIElements items, taken from the
				// end of the selection. With 10 selected and a limit of 3, i runs over 7, 8 and 9.
				// Items without a generated container give null and are skipped.
				int lim = Math.Min(selection.Count, DragFeedbackControl.PreferredMaximumNumberOfUIElements);
				for (int i = selection.Count - lim; i < selection.Count; ++i)
				{
					ListBoxItem container = itemContainerGenerator.ContainerFromItem(selection[i]) as ListBoxItem;
					if (container != null)
					{
						// When both feedback flags are set, PresetFeedbackRoot wins and the whole
						// container is shown. With only PresetFeedbackChild, the first visual
						// child of the item's ContentPresenter is shown instead.
						if (presetRoot)
						{
							uiElements.Add(container);
						}
						else if (presetChild)
						{
							ContentPresenter presenter = VisualTree.FindAssignableChild<ContentPresenter>(container);
							if (presenter != null && VisualTreeHelper.GetChildrenCount(presenter) > 0)
							{
								UIElement child = VisualTreeHelper.GetChild(presenter, 0) as UIElement;
								if (child != null)
								{
									uiElements.Add(child);
								}
								// The offset is the pointer position relative to the child. It is
								// overwritten for each container, so the last container handled
								// sets it.
								Point position = e.MouseEventArgs.GetPosition(child);
								e.DragFeedbackOffset = new Point?(new Point(position.X, position.Y));
							}
						}
					}
				}
				if (uiElements.Count > 0)
				{
					// The feedback control gets the full selection count, which can exceed the
					// number of visuals passed in.
					DragFeedbackControl dragFeedbackControl = new DragFeedbackControl(uiElements, SelectedItems.Count);
					if (DragFeedBackStyle != null)
					{
						dragFeedbackControl.Style = DragFeedBackStyle;
					}
					e.DragFeedback = dragFeedbackControl;
				}
			}
			bool presetData = ((_AllowDragFlags & DragFlags.PresetData) == DragFlags.PresetData);
			if (presetData)
			{
				// The selection is copied into a new collection so the data object holds the items
				// present when the drag began, separate from the live SelectedItems list.
				ObservableCollection<Object> collectionObjs = new ObservableCollection<Object>();
				foreach (Object o in selection)
				{
					collectionObjs.Add(o);
				}
				e.DataObject = new DataObject(_DragDataFormat, collectionObjs);
			}
			// RepositionSelf adds Move. CopySelf adds Copy only when CloneListBoxDataItem has a
			// subscriber. Both are added to whatever effects the args already hold.
			if ((_AllowDragFlags & DragFlags.RepositionSelf) == DragFlags.RepositionSelf)
			{
				e.AllowedEffects |= DragDropEffects.Move;
			}
			if ((_AllowDragFlags & DragFlags.CopySelf) == DragFlags.CopySelf)
			{
				if (CloneListBoxDataItem != null)
				{
					e.AllowedEffects |= DragDropEffects.Copy;
				}
			}

			// A BeginDrag subscriber gets the final say over the args. Without one, preset data
			// that this list box does not handle itself is limited to Copy, replacing any effects
			// set above.
			if (BeginDrag != null)
			{
				BeginDrag(sender, e);
			}
			else if (presetData && IsDragHandleSelf == false)
			{
				e.AllowedEffects = DragDropEffects.Copy;
			}

			// Each self-handled drag stamps a new Guid into the data object under a private
			// format, so the drop side can tell this drag from an earlier one or from another list
			// box's. With no data object, whether from PresetData or a BeginDrag subscriber,
			// nothing is stamped and the drop is treated as foreign.
			if (IsDragHandleSelf)
			{
				IDataObject unifiedDoc = e.DataObject;
				if (unifiedDoc != null)
				{
					_DragHandleSelfID = Guid.NewGuid();
					unifiedDoc.SetData(_DragHandleSelfFormatString, _DragHandleSelfID);
				}
			}
		}

		protected virtual void OnEndDrag(object sender, DraggingEventArgs e)
		{
			if (EndDrag != null)
			{
				EndDrag(sender, e);
			}
		}

		/// <summary>
		/// Narrows the selection to the pressed item when no modifier key is held. Setting
		/// SelectedItem to null first clears the whole selection, so only the item found from its
		/// container stays selected.
		/// </summary>
		private void OnNoDrag(object sender, DraggingEventArgs e)
		{
			ListBoxItem lbi = e.RelatedSource as ListBoxItem;
			if (lbi != null && Keyboard.Modifiers == ModifierKeys.None)
			{
				SelectedItem = null;
				SelectedItem = ItemContainerGenerator.ItemFromContainer(lbi);
			}
		}

		#endregion

		#region Drop Things

		/// <summary>
		/// The new value is also pushed to the drop manager.
		/// </summary>
		public DropFlags AllowDropFlags
		{
			get { return _AllowDropFlags; }
			set
			{
				_AllowDropFlags = value;
				_DropManager.AllowDropFlags = _AllowDropFlags;
			}
		}

		public ControlDropFlags ControlDropFlags
		{
			get { return _ControlDropFlags; }
			set
			{
				_ControlDropFlags = value;
				_DropManager.ControlDropFlags = _ControlDropFlags;
			}
		}

		public event CanDropEventHandler CanDrop;
		public event DroppedEventHandler Dropped;

		/// <summary>
		/// Initial drop test. Zero flags refuse the drop outright. Otherwise the target and default
		/// flags are computed. A drag of this list box's own items stops after
		/// DragHandleSelfCanDrop, and any other drag goes to OnCanDrop.
		/// </summary>
		private void OnCanDropCore(object sender, DropEventArgs e)
		{
			if (_AllowDropFlags == 0)
			{
				e.DragEventArgs.Effects = DragDropEffects.None;
				e.DragEventArgs.Handled = true;
				return;
			}

			SetupDropEventsArgs(e);

			if (IsDragHandleSelf)
			{
				if (DragHandleSelfCanDrop(e)) return;
			}
			if (_AllowDropFlags != 0)
			{
				OnCanDrop(this, e);
			}
		}

		/// <summary>
		/// Repeated drop test. Target and flags are recomputed on each call so they follow the
		/// pointer. A self-drag stops after DragHandleSelfCanDrop. Any other drag goes to OnCanDrop
		/// when drop flags are set. With zero flags the drop is refused and both args are marked
		/// handled.
		/// </summary>
		private void OnCanDropRepeatedCore(object sender, DropEventArgs e)
		{
			if (IsDragHandleSelf)
			{
				SetupDropEventsArgs(e);

				if (DragHandleSelfCanDrop(e)) return;
			}

			if (_AllowDropFlags != 0)
			{
				SetupDropEventsArgs(e);
				OnCanDrop(this, e);
				return;
			}

			e.DragEventArgs.Effects = DragDropEffects.None;
			e.DragEventArgs.Handled = true;
			e.Handled = true;

		}

		/// <summary>
		/// A matching self-drag is completed by DragHandleSelfDropped and never reaches the Dropped
		/// event.
		/// </summary>
		private void OnDroppedCore(object sender, DropEventArgs e)
		{
			if (IsDragHandleSelf)
			{
				if (DragHandleSelfDropped(e)) return;
			}
			OnDropped(this, e);
		}

		/// <summary>
		/// Without a CanDrop subscriber, foreign drops get no effect and are refused. A subscriber
		/// must set Effects to accept them.
		/// </summary>
		protected virtual void OnCanDrop(object sender, DropEventArgs e)
		{
			if (CanDrop != null)
			{
				CanDrop(sender, e);
				return;
			}

			e.DragEventArgs.Effects = DragDropEffects.None;
		}

		protected virtual void OnDropped(object sender, DropEventArgs e)
		{
			if (Dropped != null)
			{
				Dropped(sender, e);
			}
		}

		/// <summary>
		/// Sets the defaults that CanDrop and Dropped subscribers see: OntoRoot over the list box
		/// itself, a position-based flag over an item, and None anywhere else.
		/// </summary>
		protected virtual void SetupDropEventsArgs(DropEventArgs e)
		{
			// The target is the nearest BraverenListBox or ListBoxItem above the element under the
			// pointer, or null.
			e.RelatedTarget = GetRelatedTarget(e.DragEventArgs.OriginalSource);

			// Assign default RelatedTarget and DropFlags
			if (e.RelatedTarget is BraverenListBox)
			{
				e.DropFlags = DropFlags.OntoRoot;
				e.FeedbackDropFlags = DropFlags.OntoRoot;
			}
			else if (e.RelatedTarget is ListBoxItem)
			{
				e.DropFlags = GetDropFlagsForListBoxItemDrop(e);
				e.FeedbackDropFlags = e.DropFlags;
			}
			else
			{
				e.DropFlags = DropFlags.None;
				e.FeedbackDropFlags = DropFlags.None;
			}
		}

		protected virtual object GetRelatedTarget(object source)
		{
			// Walks up visual parents from the element under the pointer. A source that is not a
			// DependencyObject, or has no such ancestor, gives null.
			for (DependencyObject d = source as DependencyObject; d != null; d = VisualTreeHelper.GetParent(d))
			{
				if (d is BraverenListBox || d is ListBoxItem) return d;
			}
			return null;
		}

		/// <summary>
		/// Each allowed side takes a third of the item's rendered size. The centre rectangle left
		/// over means OntoChild, and the strips around it mean the side flags. Example: a 90 by 30
		/// item with OntoChild, AboveChild and BelowChild allowed gives margin_Y 10 and a centre
		/// from y 10 to 20. So y = 5 gives AboveChild, y = 15 gives OntoChild and y = 25 gives
		/// BelowChild. Without OntoChild, y = 15 falls in no strip and gives None.
		/// </summary>
		protected virtual DropFlags GetDropFlagsForListBoxItemDrop(DropEventArgs e)
		{
			DropFlags allowDropFlags = e.AllowDropFlags;

			bool allowOntoChild = ((allowDropFlags & DropFlags.OntoChild) != 0);
			bool allowBesideChild = ((allowDropFlags & DropFlags.BesideChild) != 0);

			// Quick dismissal
			if (!allowOntoChild && !allowBesideChild)
			{
				return DropFlags.None;
			}

			// Only OntoChild is allowed
			if (allowOntoChild && !allowBesideChild)
			{
				return DropFlags.OntoChild;
			}
			ListBoxItem relatedLbi = e.RelatedTarget as ListBoxItem;
			if (relatedLbi == null)
			{
				return DropFlags.None;
			}

			bool lhOk = ((allowDropFlags & DropFlags.LeftHandChild) != 0);
			bool rhOk = ((allowDropFlags & DropFlags.RightHandChild) != 0);
			bool aboveOk = ((allowDropFlags & DropFlags.AboveChild) != 0);
			bool belowOk = ((allowDropFlags & DropFlags.BelowChild) != 0);

			Size size = relatedLbi.RenderSize;
			Rect ontoRect = new Rect(size);

			double margin_X = size.Width / 3.0;
			double margin_Y = size.Height / 3.0;

			// Deflate on appropriate sides
			if (lhOk)
			{
				ontoRect.X += margin_X;
				ontoRect.Width -= margin_X;
			}
			if (rhOk)
			{
				ontoRect.Width -= margin_X;
			}
			if (aboveOk)
			{
				ontoRect.Y += margin_Y;
				ontoRect.Height -= margin_Y;
			}
			if (belowOk)
			{
				ontoRect.Height -= margin_Y;
			}

			Point hitTestPoint = e.DragEventArgs.GetPosition(relatedLbi);

			// Figure out which result we want
			if (allowOntoChild && ontoRect.Contains(hitTestPoint))
			{
				return DropFlags.OntoChild;
			}
			// Tests run in this order. A corner point that is both left of and above the centre,
			// with LeftHandChild and AboveChild allowed, therefore gives LeftHandChild.
			if (lhOk && hitTestPoint.X < ontoRect.Left)
			{
				return DropFlags.LeftHandChild;
			}
			if (rhOk && hitTestPoint.X > ontoRect.Right)
			{
				return DropFlags.RightHandChild;
			}
			if (aboveOk && hitTestPoint.Y < ontoRect.Top)
			{
				return DropFlags.AboveChild;
			}
			if (belowOk && hitTestPoint.Y > ontoRect.Bottom)
			{
				return DropFlags.BelowChild;
			}

			return DropFlags.None;
		}

		#endregion

		#region Drag Handle Self

		/// <summary>
		/// On when either RepositionSelf or CopySelf is set. It routes drops of this list box's own
		/// drags through the methods below.
		/// </summary>
		private bool IsDragHandleSelf { get { return ((_AllowDragFlags & (DragFlags.RepositionSelf | DragFlags.CopySelf)) != 0); } }

		/// <summary>
		/// Set to a new Guid at the start of each self-handled drag and compared with the stamp in
		/// incoming drag data.
		/// </summary>
		private Guid _DragHandleSelfID;
		private const string _DragHandleSelfFormatString = "DragHandleSelfBraverenListBox";

		/// <summary>
		/// For a drag stamped with the current Guid, OntoChild is removed from both flag sets, so
		/// the drop can land only beside an item or on the list box itself. Returning true skips
		/// OnCanDrop, so CanDrop is not raised for these drags.
		/// </summary>
		private bool DragHandleSelfCanDrop(DropEventArgs e)
		{
			IDataObject unifiedDoc = e.DragEventArgs.Data;
			if (unifiedDoc.GetDataPresent(_DragHandleSelfFormatString) && (Guid)unifiedDoc.GetData(_DragHandleSelfFormatString) == _DragHandleSelfID)
			{
				e.DropFlags &= ~DropFlags.OntoChild;
				e.FeedbackDropFlags &= ~DropFlags.OntoChild;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Completes a drop of this list box's own current drag and returns true even when nothing
		/// changes. The list changes only when three conditions hold: the data holds an IList under
		/// DragDataFormat, ItemsSource is an IList, and the drop was beside an item. Copy inserts
		/// items, Move reorders them, and any other Effects value leaves the list unchanged.
		/// </summary>
		private bool DragHandleSelfDropped(DropEventArgs e)
		{
			IDataObject unifiedDoc = e.DragEventArgs.Data;
			if (unifiedDoc.GetDataPresent(_DragHandleSelfFormatString) && (Guid)unifiedDoc.GetData(_DragHandleSelfFormatString) == _DragHandleSelfID)
			{
				IList selection = unifiedDoc.GetData(_DragDataFormat) as IList;
				if (selection != null)
				{
					IList parentList = ItemsSource as IList;
					int relatedTargetIndex = ItemContainerGenerator.IndexFromContainer(e.RelatedTarget as DependencyObject);
					if (parentList != null && (e.DropFlags & DropFlags.BesideChild) != 0)
					{
						// Drops go before the target item. RightHandChild and BelowChild add one
						// to its index, so the drop goes after it.
						if (e.DropFlags == DropFlags.RightHandChild || e.DropFlags == DropFlags.BelowChild)
						{
							++relatedTargetIndex;
						}
						if (e.DragEventArgs.Effects == DragDropEffects.Copy)
						{
							foreach (object o in selection)
							{
								// Each item goes in after the previous one, cloned through
								// CloneListBoxDataItem when it has a subscriber, so the selection
								// keeps its order.
								parentList.Insert(relatedTargetIndex++, CloneListBoxDataItem != null ? CloneListBoxDataItem(o) : o);
							}
						}
						else if (e.DragEventArgs.Effects == DragDropEffects.Move)
						{
							// On an ObservableCollection of any element type, its public Move
							// method is found by reflection so each reorder raises one move
							// notification. Other lists fall back to remove and insert.
							Type parentType = parentList.GetType();
							MethodInfo method = null;
							if (parentType.IsGenericType && parentType.GetGenericTypeDefinition() == typeof(ObservableCollection<>))
							{
								method = parentType.GetMethod("Move");
							}
							foreach (object o in selection)
							{
								// The target index is adjusted as items move, so the selection
								// ends up together, in order, before the target. Example: in A B C
								// D E, drop A and B above E. The index starts at 4. A sits before
								// it, so the index becomes 3 and A moves there, giving B C D A E,
								// and the index returns to 4. B is handled the same way, giving C
								// D A B E.
								int currentIndex = parentList.IndexOf(o);
								if (currentIndex >= 0)
								{
									// Taking out an item that sits before the target shifts the
									// target one place left.
									if (currentIndex < relatedTargetIndex)
									{
										--relatedTargetIndex;
									}
									if (relatedTargetIndex != currentIndex)
									{
										if (method != null)
										{
											method.Invoke(parentList,
												new object[] { currentIndex, relatedTargetIndex++ });
										}
										else
										{
											parentList.RemoveAt(currentIndex);
											parentList.Insert(relatedTargetIndex++, o);
										}
									}
									else
									{
										// An item already at the target stays where it is, and the
										// next one goes after it.
										++relatedTargetIndex;
									}
								}
								else
								{
									// Dragged items not found in the list are inserted at the
									// target.
									parentList.Insert(relatedTargetIndex++, o);
								}
							}
						}
					}
				}
				return true;
			}
			return false;
		}

		#endregion

		/// <summary>
		/// Forwards each new DropFeedBackStyle to the drop manager.
		/// </summary>
		private static void OnDropFeedBackStyleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			BraverenListBox control = (BraverenListBox)d;
			control._DropManager.DropFeedBackStyle = e.NewValue as Style;
		}

		#region DependencyProperties

		/// <summary>
		/// When set, styles the feedback control built in OnBeginDrag.
		/// </summary>
		public Style DragFeedBackStyle
		{
			get { return (Style)GetValue(DragFeedBackStyleProperty); }
			set { SetValue(DragFeedBackStyleProperty, value); }
		}

		public static readonly DependencyProperty DragFeedBackStyleProperty =
			DependencyProperty.Register("DragFeedBackStyle", typeof(Style), typeof(BraverenListBox),
			new UIPropertyMetadata(null));

		public Style DropFeedBackStyle
		{
			get { return (Style)GetValue(DropFeedBackStyleProperty); }
			set { SetValue(DropFeedBackStyleProperty, value); }
		}

		public static readonly DependencyProperty DropFeedBackStyleProperty =
			DependencyProperty.Register("DropFeedBackStyle", typeof(Style), typeof(BraverenListBox),
			new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.None,
			new PropertyChangedCallback(BraverenListBox.OnDropFeedBackStyleChanged)));

		#endregion


		#region Data Structures

		/// <summary>
		/// A subscriber both enables the Copy effect for CopySelf drags and produces the copy of
		/// each item inserted by a self-handled Copy drop.
		/// </summary>
		public event CloneListBoxDataItemEventHandler CloneListBoxDataItem;

		#endregion

		/// <summary>
		/// Default format key for dragged selections, replaced through the DragDataFormat setter.
		/// </summary>
		private string _DragDataFormat = "BraverenListBoxSelection";
	}
}
