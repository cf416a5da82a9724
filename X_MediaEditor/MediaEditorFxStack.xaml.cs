/*
 * Switches the stack between effects editing and corrections editing with double clicks on two
 * buttons, holding the choice in a dependency property. It also lets the user reorder effects in
 * an accordion by drag and drop. The drag-start handler packs the dragged item's index under the
 * "FxStackEffect" format, the can-drop check refuses targets that would leave the order unchanged,
 * and the drop handler turns the target into a final index and asks the data context model to move
 * the effect. A mouse wheel handler stops wheel events that fall outside the scrollable column of
 * an item's grid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media.Animation;
using Braveren.NGStudio.ElromexTools;
using System.ComponentModel;
using Braveren.AppFramework.WPF;

using Braveren.AppFramework;
using Braveren.TaltaNia;
using System.Collections;
using Braveren.TaltaNia.AssetDb;

namespace MediaEditor
{
    /// <summary>
    /// Interaction logic for MediaEditorFxStack.xaml
    /// </summary>
    public partial class MediaEditorFxStack : UserControl
    {
        public MediaEditorFxStack()
        {
            InitializeComponent();

            this.DataContextChanged += new DependencyPropertyChangedEventHandler(MediaEditorFxStack_DataContextChanged);
        }

        void MediaEditorFxStack_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
        }

        public bool IsEffectEditorMode
        {
            get { return (bool)GetValue(IsEffectEditorModeProperty); }
            // Only a differing value is written here; XAML bindings write through SetValue and
            // never pass through this setter.
            set
            {
                if (value != IsEffectEditorMode)
                {
                    SetValue(IsEffectEditorModeProperty, value);
                }
            }
        }

        /// <summary>
        /// Defaults to false, which is the corrections mode set by the corrections button.
        /// </summary>
        private static readonly DependencyProperty IsEffectEditorModeProperty = DependencyProperty.Register("IsEffectEditorMode", typeof(Boolean), typeof(MediaEditorFxStack), new FrameworkPropertyMetadata(false));

        #region Save Stack

        private void btEditEffects_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (!IsEffectEditorMode)
            {
                IsEffectEditorMode = true;
            }
        }

        private void btEditCorrections_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (IsEffectEditorMode)
            {
                IsEffectEditorMode = false;
            }
        }

        #endregion //Save Stack




        private void effectsLB_BeginDrag(object sender, DraggingEventArgs e)
        {
            SettingsAccordion acc = sender as SettingsAccordion;
            // The container that raised the drag gives the dragged item's position among the
            // accordion's items.
            int nItemIndex = acc.ItemContainerGenerator.IndexFromContainer(e.RelatedSource as DependencyObject);

            IList<int> indexList = new List<int>();
            indexList.Add(nItemIndex);
            // The "FxStackEffect" format is what the can-drop and drop handlers look for, so drags
            // from other sources carry no effect and are refused.
            e.DataObject = new DataObject("FxStackEffect", indexList);
            e.AllowedEffects = DragDropEffects.All;
        }

        private void effectsLB_CanDrop(object sender, DropEventArgs e)
        {
            DragDropEffects effect = DragDropEffects.None;
            if (e.DragEventArgs.Data.GetDataPresent("FxStackEffect"))
            {
                // The container under the pointer gives the target index, and the dragged index is
                // read back from the one-element list.
                int aimedIndex = (sender as SettingsAccordion).ItemContainerGenerator.IndexFromContainer(e.RelatedTarget as DependencyObject);

                Object o = e.DragEventArgs.Data.GetData("FxStackEffect");
                int draggedIndex = (o as IList<int>)[0];
                if (e.DropFlags == DropFlags.AboveChild)
                {
                    // Dropping above the item itself or above the one after it would leave the
                    // order unchanged, so those targets are refused.
                    if (aimedIndex > draggedIndex + 1 || aimedIndex < draggedIndex)
                    {
                        effect = DragDropEffects.All;
                    }
                }
                if (e.DropFlags == DropFlags.BelowChild)
                {
                    // Mirrors the above-target rule: dropping below the item itself or below the
                    // one before it changes nothing, e.g. dragged 3 below 2 is refused and below 1
                    // is accepted.
                    if (aimedIndex > draggedIndex || aimedIndex < draggedIndex - 1)
                    {
                        effect = DragDropEffects.All;
                    }
                }
            }
            // Stays None unless one of the checks accepted the target, and None refuses the drop.
            e.DragEventArgs.Effects = effect;
        }

        private void effectsLB_Dropped(object sender, DropEventArgs e)
        {
            if (e.DragEventArgs.Data.GetDataPresent("FxStackEffect"))
            {
                Object o = e.DragEventArgs.Data.GetData("FxStackEffect");
                int draggedIndex = (o as IList<int>)[0];

                int aimedIndex = (sender as SettingsAccordion).ItemContainerGenerator.IndexFromContainer(e.RelatedTarget as DependencyObject);
                //Adjust the pseudo index
                // (the index the dragged item takes once it is taken out: dragged 0 above 2 takes
                // 1, dragged 2 below 0 takes 1)
                if (e.DropFlags == DropFlags.AboveChild && aimedIndex > draggedIndex)
                {
                    aimedIndex--;
                }
                else if (e.DropFlags == DropFlags.BelowChild && aimedIndex < draggedIndex)
                {
                    aimedIndex++;
                }

                // Equal indices after the adjustment mean the item would land where it already is,
                // so nothing is moved.
                if (aimedIndex != draggedIndex)
                {
                    // The move is handed to the data context model, with the accordion's items
                    // source as the collection to reorder and the two indices as from and to.
                    MediaEditorSubEditorModel model = this.DataContext as MediaEditorSubEditorModel;
                    
                    model.MoveFxStackEffect((((sender as SettingsAccordion).ItemsSource) as FxStackEffectsCollection), draggedIndex, aimedIndex);
                }
            }

        }

        private void AcciordionContent_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            var grid = sender as Grid;
            // A grid without columns is left alone, so the wheel event keeps routing.
            if (null == grid || grid.ColumnDefinitions.Count == 0)
                return;
            var scrollableColumn = grid.ColumnDefinitions.Where(c => c.Name == "ScrollableColumn").FirstOrDefault();
            // A grid with columns but none named "ScrollableColumn" swallows every wheel event.
            if (null == scrollableColumn)
            {
                e.Handled = true;
                return;
            }

            var pos = Mouse.GetPosition(grid);
            // The pointer X in grid coordinates is compared with the column's width. For a
            // 200-wide column, X 250 marks the event handled and stops it, while X 120 lets it
            // route on.
            if (pos.X > scrollableColumn.ActualWidth)
            {
                e.Handled = true;
            }
        }
    }
}
