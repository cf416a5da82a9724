/*
 * Code-behind for a ruler control that exposes its visible time window as two double dependency
 * properties. Both are bound one way in code to the DataContext's Model, through one shared
 * converter. It also offers a settable UIElement property for the timeline ruler's top presenter.
 */
namespace Braveren.NGStudio.EditorComponents.Util
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using Braveren.TaltaNia;
    using Braveren.AppFramework;
    using Braveren.AppFramework.WPF;

    /// <summary>
    /// Interaction logic for TransportControlRuler.xaml
    /// </summary>
    public partial class TransportControlRuler : UserControl
    {
        #region Constructors

        public TransportControlRuler()
        {
            // The bindings are attached before InitializeComponent loads the XAML content.
            InitBindings();
            InitializeComponent();
        }

        #endregion Constructors

        #region Dependency Properties

        /// <summary>
        /// Stays at 0.0 until the DataContext supplies a Model with Range_Start.
        /// </summary>
        public static readonly DependencyProperty VisibleStartTimeProperty = DependencyProperty.Register("VisibleStartTime", typeof(double), typeof(TransportControlRuler), new PropertyMetadata(0.0));
        public double VisibleStartTime
        {
            get { return (double)this.GetValue(VisibleStartTimeProperty); }
            set { this.SetValue(VisibleStartTimeProperty, value); }
        }

        public static readonly DependencyProperty VisibleTimespanProperty = DependencyProperty.Register("VisibleTimespan", typeof(double), typeof(TransportControlRuler), new PropertyMetadata(0.0));
        public double VisibleTimespan
        {
            get { return (double)this.GetValue(VisibleTimespanProperty); }
            set { this.SetValue(VisibleTimespanProperty, value); }
        }
        #endregion Dependency Properties

        /// <summary>
        /// Static, so every ruler shares this one instance for both bindings; it turns the model's
        /// time values into the doubles these properties hold.
        /// </summary>
        private static readonly IValueConverter MTimeToDoubleConverter = new MTimeToDoubleConverter();

        #region Timeline Properties

        /// <summary>
        /// No default value is given, so the property is null until something sets it.
        /// </summary>
        public static readonly DependencyProperty TimelineRulerTopPresenterProperty = DependencyProperty.Register("TimelineRulerTopPresenter", typeof(UIElement), typeof(TransportControlRuler), new UIPropertyMetadata());

        public UIElement TimelineRulerTopPresenter
        {
            get { return (UIElement)this.GetValue(TransportControlRuler.TimelineRulerTopPresenterProperty); }
            set { this.SetValue(TransportControlRuler.TimelineRulerTopPresenterProperty, value); }
        }

        #endregion Timeline Properties

        #region private Methods

        /// <summary>
        /// Neither binding sets a Source, so both resolve against the control's DataContext:
        /// VisibleStartTime follows Model.Range_Start and VisibleTimespan follows Model.Duration.
        /// Because they are OneWay, changes flow only from the model. Assigning either property a
        /// local value in code replaces its binding, so later model changes no longer reach it.
        /// </summary>
        void InitBindings()
        {
            Binding visibleStartTimeBinding = new Binding()
            {
                Path = new PropertyPath("Model.Range_Start"),
                Mode = BindingMode.OneWay,
                Converter = TransportControlRuler.MTimeToDoubleConverter,
            };
            SetBinding(TransportControlRuler.VisibleStartTimeProperty, visibleStartTimeBinding);
            Binding visibleTimeSpanBinding = new Binding()
            {
                Path = new PropertyPath("Model.Duration"),
                Mode = BindingMode.OneWay,
                Converter = TransportControlRuler.MTimeToDoubleConverter,
            };
            SetBinding(TransportControlRuler.VisibleTimespanProperty, visibleTimeSpanBinding);
        }
        #endregion private Methods
    }
}
