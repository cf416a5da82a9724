/*
 * Lays out column headers for the media browser, resizes them with the mouse and draws dividers
 * between them; each child is a ListBoxItem whose content is an IBrowserColumnModel. Measure
 * matches the column definitions to the child count and applies each model's width, where zero
 * means autosize and a hidden column gets zero width. Arrange writes the widths that autosizing
 * produced back to the model. Hovering within 5 pixels of a column's right edge picks that column
 * for resizing; pressing the button starts a drag that updates both the grid and the model, and a
 * double-click resets the column to auto. Item rows bind their column widths to the same
 * ColumnWidth values.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    public class ColumnHeaderGrid : Grid
    {
        /// <summary>
        /// SplitterBrushProperty
        /// </summary>
        public static readonly DependencyProperty SplitterBrushProperty = DependencyProperty.Register(
          "SplitterBrush",
          typeof(Brush),
          typeof(ColumnHeaderGrid),
          new FrameworkPropertyMetadata(null, OnSplitterBrushChanged)
        );


        public Brush SplitterBrush
        {
            get { return (Brush)(GetValue(SplitterBrushProperty)); }
            set { SetValue(SplitterBrushProperty, value); }
        }

        private static void OnSplitterBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // The pen is static, so a new brush on any instance changes the divider lines of every
            // ColumnHeaderGrid.
            _splitterPen = new Pen(e.NewValue as Brush, 1.0);
        }
        

        /// <summary>
        /// Set by HandleColumnHover to the column whose right edge is under the mouse, and null
        /// when no edge is near.
        /// </summary>
        private ColumnDefinition _resizingColumn;
        private double _resizingColumnStartWidth;
        private int _resizingColumnIndex;
        private Point _dragStartPosition;
        private bool _dragStarted;

        /// <summary>
        /// Width from the last measure pass; the drag uses it so a column edge cannot pass beyond
        /// the grid.
        /// </summary>
        private Size _availableLayoutSize;

        /// <summary>
        /// Lower bound for a width set by dragging; it does not apply to auto or hidden widths.
        /// </summary>
        private static readonly double _minColumnWidth = 21;
        private static Pen _splitterPen = new Pen(new SolidColorBrush(Colors.White), 1);

        public ColumnHeaderGrid()
        {
            ClipToBounds = true;
        }

        protected override Size MeasureOverride(Size availableSize)
        {
            _availableLayoutSize = availableSize;

            // Check for column def mismatch
            GridColumnHelper.SyncHeaderGridColumnCount(this, this.InternalChildren.Count);

            // Reset all the grid column absoluted lengths...
            int colIndex = 0;
            // Children and columns are paired by position, so each child is placed in the column
            // with its own index.
            foreach (UIElement child in InternalChildren)
            {
                Grid.SetColumn(child, colIndex);

                var item = child as ListBoxItem;
                var dataColumn = item.Content as IBrowserColumnModel;

                if (dataColumn.IsVisible)
                {
                    if (dataColumn.ColumnWidth == 0)
                    {
                        // Autosize, one time by specifying 0
                        ColumnDefinitions[colIndex].Width = new GridLength(0, GridUnitType.Auto);
                    }
                    else
                    {
                        // Apply column width from model
                        ColumnDefinitions[colIndex].Width = new GridLength(dataColumn.ColumnWidth);
                    }

                }
                else
                {
                    // A zero absolute width makes IsColumnHidden true, so this column gets no
                    // divider line and cannot be picked for resizing.
                    ColumnDefinitions[colIndex].Width = new GridLength(0);
                }

                colIndex++;
            }
            
            var result = base.MeasureOverride(availableSize);
            
            // Redraws the divider lines, which OnRender places from the column widths.
            InvalidateVisual();
            
            return result;
        }

        protected override Size ArrangeOverride(Size arrangeSize)
        {
            var result = base.ArrangeOverride(arrangeSize);

            int colIndex = 0;
            foreach(UIElement child in InternalChildren)
            {
                var item = child as ListBoxItem;
                var dataColumn = item.Content as IBrowserColumnModel;

                // A model width of 0 is replaced by the width measured for the auto column, so
                // autosizing happens once and is then fixed as an absolute width.
                if (dataColumn.ColumnWidth == 0)
                {
                    // Autosize, update the model one time 
                    dataColumn.ColumnWidth = ColumnDefinitions[colIndex].ActualWidth;
                    ColumnDefinitions[colIndex].Width = new GridLength(dataColumn.ColumnWidth);
                }
                
                colIndex++;
            }
            
            return result;
        }


        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);

            if (e.LeftButton == MouseButtonState.Pressed)
            {
                HandleColumnSplitterDrag(e);
            }
            else
            {
                HandleColumnHover(e);
            }
        }

        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);

            // Presses away from a column edge are left to the children.
            if (_resizingColumn == null)
                return;

            // A double-click sets the model width to 0, so the next measure autosizes the column
            // again.
            if (e.ClickCount == 2)
            {
                // Double click - reset column width to auto
                _resizingColumn.Width = new GridLength(0, GridUnitType.Auto);

                SetColumnModelWidth(_resizingColumnIndex, _resizingColumn.Width);
                return;
            }

            var position = e.GetPosition(this);

            _dragStartPosition = position;
            // Drag widths are computed from this start width and the start position, not step by
            // step.
            _resizingColumnStartWidth = _resizingColumn.ActualWidth;
            _dragStarted = true;

            // Capturing the mouse keeps move and up events coming while the pointer is outside the
            // grid.
            CaptureMouse();
            e.Handled = true;
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);

            if (_dragStarted == true)
            {
                _dragStarted = false;
                ReleaseMouseCapture();
            }
        }

        private void HandleColumnHover(MouseEventArgs e)
        {
            var position = e.GetPosition(this);

            // Clearing this on every move without the button pressed ends any drag and drops the
            // picked column.
            _resizingColumn = null;
            _dragStarted = false;

            double totalWidth = 0;
            int columnIndex = 0;
            foreach (ColumnDefinition column in ColumnDefinitions)
            {
                totalWidth += column.ActualWidth;
                
                // Edges are the running sums of widths: with widths 100 and 150 the edges are at
                // 100 and 250, so X=247 picks the second column. If two edges are within range,
                // the later column wins.
                if (IsColumnHidden(column) == false && Math.Abs(position.X - totalWidth) < 5)
                {
                    _resizingColumn = column;
                    _resizingColumnIndex = columnIndex;
                }

                columnIndex++;
            }

            // The resize cursor shows only while an edge is picked; null returns to the inherited
            // cursor.
            Cursor = _resizingColumn != null ? Cursors.SizeWE : null;
        }

        private void HandleColumnSplitterDrag(MouseEventArgs e)
        {
            if (_dragStarted == false)
                return;

            var position = e.GetPosition(this);

            var targetX = position.X;
            // Keeps the pointer position at least the minimum width short of the grid's right
            // side; with 500 available, targetX is at most 479.
            targetX = Math.Min(targetX, _availableLayoutSize.Width - _minColumnWidth);

            // Anything less than the minimum width isn't useful
            _resizingColumn.Width =
                new GridLength(Math.Max(_minColumnWidth,
                                        _resizingColumnStartWidth + targetX - _dragStartPosition.X));

            // The model is updated on every move, so bound item rows follow the drag live.
            SetColumnModelWidth(_resizingColumnIndex, _resizingColumn.Width);

            InvalidateVisual();
            e.Handled = true;
        }

        private void SetColumnModelWidth(int columnIndex, GridLength length)
        {
            var item = InternalChildren[_resizingColumnIndex] as ListBoxItem;
            var dataColumn = item.Content as IBrowserColumnModel;

            // Auto is stored as 0, the same marker MeasureOverride treats as autosize.
            if (length.IsAuto == true)
            {
                // Autosize, one time by specifying 0
                dataColumn.ColumnWidth = 0;
            }
            else
            {
                dataColumn.ColumnWidth = length.Value;
            }
        }

        // Column Divider Lines
        protected override void OnRender(DrawingContext dc)
        {
            base.OnRender(dc);

            double totalWidth = 0;
            foreach (ColumnDefinition column in ColumnDefinitions)
            {
                totalWidth += column.ActualWidth;

                // A line is drawn at the right edge of each column with a non-zero width.
                if (IsColumnHidden(column) == false)
                    dc.DrawLine(_splitterPen, new Point(totalWidth, 0), new Point(totalWidth, ActualHeight));
            }
        }

        private bool IsColumnHidden(ColumnDefinition cd)
        {
            // Only an absolute width of zero counts as hidden; Auto and Star columns never do.
            return cd.Width.IsAbsolute ? cd.Width.Value == 0 : false;
        }
    }
}
