/*
 * User control that exposes two groups of bindable settings, the Dur group and the Pos group, as
 * dependency properties so that XAML can bind and style them. Each property is registered once,
 * statically, with TimePanel as its owner and with a default value. Its CLR wrapper only forwards
 * to GetValue and SetValue, and the code-behind holds no other logic.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.Util
{
    public partial class TimePanel : UserControl
    {
        #region Xaml properties

        /// <summary>
        /// Each registered name must equal its wrapper property's name for XAML to bind to it.
        /// </summary>
        private static DependencyProperty DurVisibilityProperty = DependencyProperty.Register("DurVisibility", typeof(Visibility), typeof(TimePanel), new PropertyMetadata(Visibility.Visible));
        /// <summary>
        /// Defaults to 0.0, with no change callback.
        /// </summary>
        private static DependencyProperty DurFrameRateProperty = DependencyProperty.Register("DurFrameRate", typeof(double), typeof(TimePanel), new PropertyMetadata(0.0, null));
        private static DependencyProperty DurSeekCommandProperty = DependencyProperty.Register("DurSeekCommand", typeof(ICommand), typeof(TimePanel), new PropertyMetadata(null));
        /// <summary>
        /// Editing is off by default, while DurIsEnabled below defaults to true.
        /// </summary>
        private static DependencyProperty DurIsEditableProperty = DependencyProperty.Register("DurIsEditable", typeof(bool), typeof(TimePanel), new PropertyMetadata(false));
        private static DependencyProperty DurIsEnabledProperty = DependencyProperty.Register("DurIsEnabled", typeof(bool), typeof(TimePanel), new PropertyMetadata(true));
        /// <summary>
        /// Time values default to MTime.Zero, as do all the other MTime properties here.
        /// </summary>
        private static DependencyProperty DurMinTimeProperty = DependencyProperty.Register("DurMinTime", typeof(MTime), typeof(TimePanel), new PropertyMetadata(MTime.Zero));
        private static DependencyProperty DurTimeProperty = DependencyProperty.Register("DurTime", typeof(MTime), typeof(TimePanel), new PropertyMetadata(MTime.Zero));

        /// <summary>
        /// The Pos group repeats visibility, frame rate, time, seek command and minimum time. It
        /// adds a maximum time and a text visibility, and has no editable or enabled flags.
        /// </summary>
        private static DependencyProperty PosFrameRateProperty = DependencyProperty.Register("PosFrameRate", typeof(double), typeof(TimePanel), new PropertyMetadata(0.0));
        private static DependencyProperty PosTimeProperty = DependencyProperty.Register("PosTime", typeof(MTime), typeof(TimePanel), new PropertyMetadata(MTime.Zero));
        private static DependencyProperty PosSeekCommandProperty = DependencyProperty.Register("PosSeekCommand", typeof(ICommand), typeof(TimePanel), new PropertyMetadata(null));
        private static DependencyProperty PosMinTimeProperty = DependencyProperty.Register("PosMinTime", typeof(MTime), typeof(TimePanel), new PropertyMetadata(MTime.Zero));
        /// <summary>
        /// No coercion is registered, so PosMaxTime is never adjusted against PosMinTime or
        /// PosTime.
        /// </summary>
        private static DependencyProperty PosMaxTimeProperty = DependencyProperty.Register("PosMaxTime", typeof(MTime), typeof(TimePanel), new PropertyMetadata(MTime.Zero));
        private static DependencyProperty PosVisibilityProperty = DependencyProperty.Register("PosVisibility", typeof(Visibility), typeof(TimePanel), new PropertyMetadata(Visibility.Visible));
        /// <summary>
        /// A second Visibility value for the Pos group, set independently of PosVisibility above.
        /// </summary>
        private static DependencyProperty PosTextVisibilityProperty = DependencyProperty.Register("PosTextVisibility", typeof(Visibility), typeof(TimePanel), new PropertyMetadata(Visibility.Visible));

        #endregion // Xaml properties

        #region Constructors

        /// <summary>
        /// The layout comes from the XAML loaded here, and no handlers are attached in code.
        /// </summary>
        public TimePanel()
        {
            InitializeComponent();
        }

        #endregion // Constructors

        #region Properties

        /// <summary>
        /// Each wrapper casts the stored object back to its registered type. Bindings and styles
        /// set values through SetValue directly, so logic added to a wrapper would be skipped.
        /// </summary>
        public Visibility DurVisibility
        {
            get { return (Visibility)GetValue(DurVisibilityProperty); }
            set { SetValue(DurVisibilityProperty, value); }
        }

        /// <summary>
        /// Frame rates are plain doubles with no validation callback, so zero or negative values
        /// are stored as given.
        /// </summary>
        public double DurFrameRate
        {
            get { return (double)GetValue(DurFrameRateProperty); }
            set { SetValue(DurFrameRateProperty, value); }
        }

        /// <summary>
        /// Stored as an ICommand only; this code-behind never calls Execute on it.
        /// </summary>
        public ICommand DurSeekCommand
        {
            get { return (ICommand)GetValue(DurSeekCommandProperty); }
            set { SetValue(DurSeekCommandProperty, value); }
        }

        public bool DurIsEditable
        {
            get { return (bool)GetValue(DurIsEditableProperty); }
            set { SetValue(DurIsEditableProperty, value); }
        }

        public bool DurIsEnabled
        {
            get { return (bool)GetValue(DurIsEnabledProperty); }
            set { SetValue(DurIsEnabledProperty, value); }
        }

        public MTime DurMinTime
        {
            get { return (MTime)GetValue(DurMinTimeProperty); }
            set { SetValue(DurMinTimeProperty, value); }
        }

        /// <summary>
        /// Holds whatever MTime is set; no coercion ties it to DurMinTime.
        /// </summary>
        public MTime DurTime
        {
            get { return (MTime)GetValue(DurTimeProperty); }
            set { SetValue(DurTimeProperty, value); }
        }

        public double PosFrameRate
        {
            get { return (double)GetValue(PosFrameRateProperty); }
            set { SetValue(PosFrameRateProperty, value); }
        }

        public MTime PosTime
        {
            get { return (MTime)GetValue(PosTimeProperty); }
            set { SetValue(PosTimeProperty, value); }
        }

        public ICommand PosSeekCommand
        {
            get { return (ICommand)GetValue(PosSeekCommandProperty); }
            set { SetValue(PosSeekCommandProperty, value); }
        }

        public MTime PosMinTime
        {
            get { return (MTime)GetValue(PosMinTimeProperty); }
            set { SetValue(PosMinTimeProperty, value); }
        }

        public MTime PosMaxTime
        {
            get { return (MTime)GetValue(PosMaxTimeProperty); }
            set { SetValue(PosMaxTimeProperty, value); }
        }

        public Visibility PosVisibility
        {
            get { return (Visibility)GetValue(PosVisibilityProperty); }
            set { SetValue(PosVisibilityProperty, value); }
        }

        /// <summary>
        /// As with the other wrappers, reading a property that was never set returns its registered
        /// default.
        /// </summary>
        public Visibility PosTextVisibility
        {
            get { return (Visibility)GetValue(PosTextVisibilityProperty); }
            set { SetValue(PosTextVisibilityProperty, value); }
        }
        
        #endregion // Properties

    }
}
