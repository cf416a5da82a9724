using System;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// Which side panels of an EditorCanvasControl items may be docked to.
    /// </summary>
    public enum AvalibleDockPanels
    {
        None,
        OnlyLeft,
        OnlyRight,
        All
    }

    /// <summary>
    /// A floating window on an EditorCanvasControl that the canvas keeps a stack of while it is
    /// active, so that the top one can be closed (for example with Escape).
    /// </summary>
    public interface INestedWindowItem
    {
        event Action<INestedWindowItem> OnActivated;
        event Action<INestedWindowItem> OnClosed;
        bool IsActivated { get; }
        bool CanClose { get; }
        void Close();
    }

    /// <summary>
    /// An item of an EditorCanvasControl: it floats on the canvas or is docked in one of its side
    /// panels. Docked, it is stacked at full width; an item with a ContentHeight keeps its height,
    /// the others share the height left over (all of it with UseAllAvailableHeight).
    /// OverrideMaxHeight is the height limit the canvas sets for it.
    /// </summary>
    public class EditorCanvasItem : EditorCanvasItemBase
    {
        public static readonly DependencyProperty CanDockProperty =
            DependencyProperty.Register("CanDock", typeof(bool), typeof(EditorCanvasItem), new PropertyMetadata(true));

        public static readonly DependencyProperty UseAllAvailableHeightProperty =
            DependencyProperty.Register("UseAllAvailableHeight", typeof(bool), typeof(EditorCanvasItem), new PropertyMetadata(false));

        public static readonly DependencyProperty ContentHeightProperty =
            DependencyProperty.Register("ContentHeight", typeof(double), typeof(EditorCanvasItem), new PropertyMetadata(0.0));

        public static readonly DependencyProperty OverrideMaxHeightProperty =
            DependencyProperty.Register("OverrideMaxHeight", typeof(double), typeof(EditorCanvasItem),
                new PropertyMetadata(double.PositiveInfinity, (d, e) => ((EditorCanvasItem)d).MaxHeight = (double)e.NewValue));

        public bool CanDock
        {
            get { return (bool)GetValue(CanDockProperty); }
            set { SetValue(CanDockProperty, value); }
        }

        public bool UseAllAvailableHeight
        {
            get { return (bool)GetValue(UseAllAvailableHeightProperty); }
            set { SetValue(UseAllAvailableHeightProperty, value); }
        }

        public double ContentHeight
        {
            get { return (double)GetValue(ContentHeightProperty); }
            set { SetValue(ContentHeightProperty, value); }
        }

        public double OverrideMaxHeight
        {
            get { return (double)GetValue(OverrideMaxHeightProperty); }
            set { SetValue(OverrideMaxHeightProperty, value); }
        }

        public bool IsDocked
        {
            get { return Parent is EditorCanvasDockingPanel; }
        }

        /// <summary>
        /// Releases the hosted content.
        /// </summary>
        public virtual void Shutdown()
        {
            Content = null;
        }
    }
}
