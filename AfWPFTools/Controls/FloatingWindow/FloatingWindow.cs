using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;



namespace Braveren.AppFramework.WPF.Controls.FloatingWindow
{
    /// <summary>
    /// Window that can be dragged by its header part.
    /// </summary>
    [TemplatePart(Name = PART_Header, Type = typeof(ContentPresenter))]
    public class FloatingWindow : Window
    {
        /// <summary>
        /// The dragging state property
        /// </summary>
        public static readonly DependencyProperty IsDraggingProperty = DependencyProperty.Register("IsDragging", typeof(bool), typeof(FloatingWindow), new PropertyMetadata(false));

        /// <summary>
        /// For header registration
        /// </summary>
        private const string PART_Header = "PART_Header";

        /// <summary>
        /// Part of the header
        /// </summary>
        private ContentPresenter _headerContentPresenter = null!;

        /// <summary>
        /// The look in Themes/Generic.xaml holds the PART_Header that OnApplyTemplate takes.
        /// </summary>
        static FloatingWindow()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(FloatingWindow), new FrameworkPropertyMetadata(typeof(FloatingWindow)));
        }

        /// <summary>
        /// OverrideApplyTemplate
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            // The template must contain a ContentPresenter named PART_Header; without one, the
            // subscription below throws.
            _headerContentPresenter = (Template!.FindName(PART_Header, this) as ContentPresenter)!;
            _headerContentPresenter.MouseLeftButtonDown += HeaderContentPresenterMouseLeftButtonDown;
        }

        void HeaderContentPresenterMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            IsDragging = true;
            // DragMove returns only when the button is released, so IsDragging stays true for
            // exactly the length of the drag.
            this.DragMove();
            IsDragging = false;
        }

        /// <summary>
        /// Dragging state - has the header been dragged
        /// </summary>
        public bool IsDragging
        {
            get { return (bool)GetValue(IsDraggingProperty); }
            set { SetValue(IsDraggingProperty, value); }
        }
    }
}
