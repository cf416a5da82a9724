/*
 * Code-behind for a date range control whose slider picks a start date between a minimum and
 * maximum date. The slider's value and its tooltip are both bound to StartDate through the two
 * converters, which read the control's MinimumDate and MaximumDate. When StartDate changes, the
 * control switches the date range filter of a MediaLibraryModel DataContext on or off. A StartDate
 * equal to MinimumDate means no filter ("All"). Turning IsDateRangeFilterEnabled off resets
 * StartDate to the minimum.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.ElromexTools;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Interaction logic for SimpleDateRangeControl.xaml
    /// </summary>
    public partial class SimpleDateRangeControl : UserControl
    {
        /// <summary>
        /// The default is Today minus 1825 days. It is read when the type is initialized, so it
        /// stays fixed for the life of the process.
        /// </summary>
        public static readonly DependencyProperty MinimumDateProperty =
            DependencyProperty.Register("MinimumDate", typeof(DateTime), typeof(SimpleDateRangeControl),
                new UIPropertyMetadata(DateTime.Today.Subtract(TimeSpan.FromDays(5 * 365))));

        public static readonly DependencyProperty MaximumDateProperty =
            DependencyProperty.Register("MaximumDate", typeof(DateTime), typeof(SimpleDateRangeControl),
                new UIPropertyMetadata(DateTime.Today));

        /// <summary>
        /// The default equals MinimumDate's default, so the control starts with no date filter
        /// applied.
        /// </summary>
        public static readonly DependencyProperty StartDateProperty =
            DependencyProperty.Register("StartDate", typeof(DateTime), typeof(SimpleDateRangeControl),
                new UIPropertyMetadata(DateTime.Today.Subtract(TimeSpan.FromDays(5 * 365)), OnStartDateChanged));

        /// <summary>
        /// No callback is attached and nothing in this control reads EndDate.
        /// </summary>
        public static readonly DependencyProperty EndDateProperty =
            DependencyProperty.Register("EndDate", typeof(DateTime), typeof(SimpleDateRangeControl),
                new UIPropertyMetadata(DateTime.Today));

        public static readonly DependencyProperty IsDateRangeFilterEnabledProperty =
           DependencyProperty.Register("IsDateRangeFilterEnabled", typeof(bool), typeof(SimpleDateRangeControl),
                new UIPropertyMetadata(false, OnIsDateRangeFilterEnabledChanged));

        public SimpleDateRangeControl()
        {
            InitializeComponent();

            // Both bindings use the control itself as their source, and each converter gets this
            // control so it can read the current minimum and maximum.
            var binding = new Binding("StartDate")
            {
                Source = this,
                Converter = new DateTimeToSliderValueConverter(this)
            };

            m_Slider.SetBinding(BraverenSlider.ValueProperty, binding);

            binding = new Binding("StartDate")
            {
                Source = this,
                Converter = new DateTimeToShortDateConverter(this)
            };

            // The tooltip shows the same StartDate as a short relative label such as "All" or a
            // count of days or weeks.
            m_Slider.SetBinding(BraverenSlider.AutoToolTipContentProperty, binding);
        }

        public DateTime MinimumDate
        {
            get { return (DateTime)GetValue(MinimumDateProperty); }
            set { SetValue(MinimumDateProperty, value); }
        }

        public DateTime MaximumDate
        {
            get { return (DateTime)GetValue(MaximumDateProperty); }
            set { SetValue(MaximumDateProperty, value); }
        }

        public DateTime StartDate
        {
            get { return (DateTime)GetValue(StartDateProperty); }
            set { SetValue(StartDateProperty, value); }
        }

        public DateTime EndDate
        {
            get { return (DateTime)GetValue(EndDateProperty); }
            set { SetValue(EndDateProperty, value); }
        }

        public bool IsDateRangeFilterEnabled
        {
            get { return (bool)GetValue(IsDateRangeFilterEnabledProperty); }
            set { SetValue(IsDateRangeFilterEnabledProperty, value); }
        }

        private void OnClickAll(object sender, RoutedEventArgs e)
        {
            // Setting the minimum triggers OnStartDateChanged, which clears the model's date
            // filter.
            StartDate = MinimumDate;
        }

        private void OnClickNewest(object sender, RoutedEventArgs e)
        {
            // The newest date maps to slider value 1 and applies the filter, unless the minimum
            // and maximum are equal.
            StartDate = MaximumDate;
        }

        public static void OnStartDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (SimpleDateRangeControl)d;
            // If the DataContext is not a MediaLibraryModel, the change only moves the slider and
            // leaves the filter alone.
            var model = control.DataContext as MediaLibraryModel;

            if (model != null)
            {
                if ((DateTime)e.NewValue == control.MinimumDate)
                {
                    // The flag is written only when it would actually change.
                    if (model.IsDateRangeFilterApplied)
                    {
                        model.IsDateRangeFilterApplied = false;
                    }
                }

                else
                {
                    if (!model.IsDateRangeFilterApplied)
                    {
                        model.IsDateRangeFilterApplied = true;
                    }
                }
            }
        }

        public static void OnIsDateRangeFilterEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (SimpleDateRangeControl)d;

            // Enabling the filter leaves StartDate alone. Disabling it resets StartDate to the
            // minimum, and OnStartDateChanged then clears the model's filter flag.
            if (!(bool)e.NewValue && control.StartDate != control.MinimumDate)
            {
                control.StartDate = control.MinimumDate;
            }
        }
    }
}
