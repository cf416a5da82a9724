/*
 * Provides a tile strip control that can scroll a chosen item into the horizontal centre, and a
 * scroll info class that keeps the viewport and its scroll steps aligned to whole tile columns.
 * The scroll info reaches the tile panel through its content Border and does nothing when that
 * child is not a VirtualizingTilePanel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Braveren.AppFramework.WPF;
using System.Linq;
using Braveren.AppFramework;


namespace Braveren.NGStudio.EditorComponents.Smart.Controls
{
    public partial class MediaEditorBottomControl : BaseSelectionControl
    {
        public MediaEditorBottomControl()
        {
            InitializeComponent();
            Init();
        }

        protected override VirtualizingTilePanel Panel
        {
            get { return PART_virtualizingTilePanel; }
        }

        protected override SoftScrollViewer ScrollViwer
        {
            get { return PART_browserScrollViewer; }
        }

        /// <summary>
        /// Treats item as an index into Panel.Items and scrolls so the item's centre meets the
        /// viewport's centre: Left 480, width 48 and viewport 300 give an offset of 354. If Panel
        /// does not exist yet and the control is visible, the call is retried at Background
        /// priority.
        /// </summary>
        public void CenterItemHorizontally( object item )
        {
            if ( Panel != null )
            {
                Rect itemRect = Panel.GetItemRect( Panel.Items[Convert.ToInt32( item )] );
                if ( !itemRect.IsEmpty )
                {
                    ScrollViwer.ScrollToHorizontalOffset( itemRect.Left + ( itemRect.Width - ScrollViwer.ActualWidth ) / 2 );
                }

                // Returns once Panel exists, even when the item's rect is empty.
                return;
            }

            if ( IsVisible )
            {
                Dispatcher.BeginInvoke( DispatcherPriority.Background, new Action<object>( CenterItemHorizontally ), item );
            }
        }
    }

    class MediaBoxSoftScrollInfo : SoftScrollInfo
    {
        /// <summary>
        /// Rounds the measured width down to whole columns, so 500 with 48-wide columns becomes
        /// 480; skipped when the column width is not positive.
        /// </summary>
        protected override Size MeasureOverride( Size constraint )
        {
            Dbg.Write( DbgLevel.General, "SMART: MediaEditorBottomControl.MediaBoxSoftScrollInfo -> MeasureOverride processing", "Started" );

            var size = base.MeasureOverride( constraint );
            var border = ContentElement as Border;
            var vtpanel = border.Child as VirtualizingTilePanel;
            if ( vtpanel != null && vtpanel.ColumnWidth > 0)
            {
                size.Width = Math.Floor(size.Width / vtpanel.ColumnWidth) * vtpanel.ColumnWidth;
            }

            Dbg.Write( DbgLevel.General, "SMART: MediaEditorBottomControl.MediaBoxSoftScrollInfo -> MeasureOverride processing", "Finished" );
            return size;
        }

        /// <summary>
        /// Clamps the offset to the panel's width minus the viewport width, so scrolling stops at
        /// the last column; does nothing without a tile panel.
        /// </summary>
        public override void SetHorizontalOffset( double offset )
        {
            var border = ContentElement as Border;
            var vtpanel = border.Child as VirtualizingTilePanel;
            if ( vtpanel != null )
            {
                double limit = vtpanel.ActualWidth - ActualWidth;
                base.SetHorizontalOffset( Math.Min( offset, limit ) );
            }
        }

        public override void LineLeft()
        {
            Dbg.Write( DbgLevel.General, "SMART: MediaEditorBottomControl.MediaBoxSoftScrollInfo -> Left arrow clicked", "Started" );

            var border = ContentElement as Border;
            var vtpanel = border.Child as VirtualizingTilePanel;
            if ( vtpanel != null )
            {
                // Steps by about half the visible columns minus one, in whole columns: 480 wide
                // over 48-unit columns is 10 columns, (10 - 1) / 2 floors to 4, giving 192.
                // Scrolling left stops at 0.
                var delta = Math.Floor((ActualWidth/vtpanel.ColumnWidth - 1)/2)*vtpanel.ColumnWidth;
                var newOffset = HorizontalOffset - delta;
                SetHorizontalOffset( Math.Max( newOffset, 0 ) );
            }

            Dbg.Write( DbgLevel.General, "SMART: MediaEditorBottomControl.MediaBoxSoftScrollInfo -> Left arrow clicked", "Finished" );
        }

        public override void LineRight()
        {
            Dbg.Write( DbgLevel.General, "SMART: MediaEditorBottomControl.MediaBoxSoftScrollInfo -> Right arrow clicked", "Started" );

            var border = ContentElement as Border;
            var vtpanel = border.Child as VirtualizingTilePanel;
            if ( vtpanel != null )
            {
                var delta = Math.Floor((ActualWidth / vtpanel.ColumnWidth - 1) / 2) * vtpanel.ColumnWidth;
                var newOffset = HorizontalOffset + delta;
                // SetHorizontalOffset applies the right-hand limit.
                SetHorizontalOffset( newOffset );
            }

            Dbg.Write( DbgLevel.General, "SMART: MediaEditorBottomControl.MediaBoxSoftScrollInfo -> Right arrow clicked", "Finished" );
        }
    }
}
