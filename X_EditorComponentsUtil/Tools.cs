/*
 * Small WPF helper types for operator tools and linked tooltips. One is a position tool whose name
 * is "Position". Another is a hidden, stretching content control whose Tool dependency property is
 * copied into a plain field. The last is a settable property bag for linked tooltip captions,
 * content and links.
 */
namespace Braveren.NGStudio.EditorComponents.Util
{
    using System.ComponentModel;
    using System.Windows;
    using System.Windows.Controls;
    using Braveren.TaltaNia;
    using Braveren.NGStudio.Api;

    public class OperatorToolPosition : OperatorToolBase
    {
        public override string name
        {
            get { return "Position";}
        }
    }

    public class OperatorToolBaseItem : ContentControl
    {
        #region Constructors

        public OperatorToolBaseItem()
            : base()
        {
            // Hidden keeps the item's layout space but draws nothing until its Visibility is
            // changed elsewhere.
            Visibility = Visibility.Hidden;
            HorizontalAlignment = HorizontalAlignment.Stretch;
            VerticalAlignment = VerticalAlignment.Stretch;
        }

        #endregion Constructors

        #region Dependency Properties
        public static readonly DependencyProperty ToolProperty = DependencyProperty.Register("Tool", typeof(OperatorToolBase), typeof(OperatorToolBaseItem), new UIPropertyMetadata(null, OnToolChanged));

        /// <summary>
        /// Copies each new Tool dependency value into _tool, and a value that is not an
        /// OperatorToolBase becomes null. The Tool getter reads that field, not
        /// GetValue(ToolProperty), so the two agree only through this callback.
        /// </summary>
        private static void OnToolChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            OperatorToolBaseItem toolItem = d as OperatorToolBaseItem;
            toolItem.Tool = e.NewValue as OperatorToolBase;
        }
        #endregion Dependency Properties
        #region System Properties

        OperatorToolBase _tool = null;
        public OperatorToolBase Tool
        {
            get { return _tool; }
            private set { _tool = value; }
        }
        #endregion Properties
    }

    class LinkedToolTipHolder : ILinkedToolTip
    {
        public string LinkedTooltipCaption { get;set; }

        public string LinkedTooltipContent { get; set; }

        public string LinkedTooltipMediaCaption { get; set; }
        public string LinkedTooltipMediaLink { get; set; }

        #region ILinkedToolTip Members

        public string LinkedTooltipMoreInfoCaption { get; set; }
        public string LinkedTooltipMoreInfoLink { get; set; }
        public string Description
        {
            // Description is a fixed string, and every other member is freely settable.
            get { return "LinkedToolTipHolder"; }
        }
        #endregion
    }
}
