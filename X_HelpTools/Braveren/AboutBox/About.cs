using System;
using System.Windows.Controls;
using System.Windows;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.AboutBox
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : Window
    {
        #region RoutedEvent

        public static readonly RoutedEvent TabItemCopyrightsSelected
            = EventManager.RegisterRoutedEvent("TabItemCopyrightsSelected",
            RoutingStrategy.Tunnel,
            typeof(RoutedEventHandler), typeof(About));
        public event RoutedEventHandler TabItemTermsSelected
        {
            add { this.AddHandler(About.TabItemCopyrightsSelected, value); }
            remove { this.RemoveHandler(About.TabItemCopyrightsSelected, value); }
        }
        public static readonly RoutedEvent TabItemCreditsSelectedEvent
            = EventManager.RegisterRoutedEvent("TabItemCreditsSelected",
            RoutingStrategy.Tunnel,
            typeof(RoutedEventHandler), typeof(About));
        public event RoutedEventHandler TabItemCreditsSelected
        {
            add { this.AddHandler(About.TabItemCreditsSelectedEvent, value); }
            remove { this.RemoveHandler(About.TabItemCreditsSelectedEvent, value); }
        }
        #endregion

        #region Dynamic properties
        /// <summary>
        /// Defaults to an empty string and has no change callback, so setting it only updates
        /// bindings.
        /// </summary>
        public static readonly DependencyProperty BuildProperty =
           DependencyProperty.Register(
              "Build",
              typeof(string),
              typeof(About),
              new PropertyMetadata(String.Empty, null)
           );

        public string Build
        {
            get { return (string)GetValue(BuildProperty); }
            set { SetValue(BuildProperty, value); }
        }

        public static readonly DependencyProperty ProductNameProperty =
          DependencyProperty.Register(
             "ProductName",
             typeof(string),
             typeof(About),
             new PropertyMetadata(String.Empty, null)
          );

        public string ProductName
        {
            get { return (string)GetValue(ProductNameProperty); }
            set { SetValue(ProductNameProperty, value); }
        }

        /// <summary>
        /// A plain auto-property, not a dependency property, so bindings to it are not told when it
        /// changes.
        /// </summary>
        public string Product { get; set; }
        #endregion Dynamic properties
        public About()
        {
            InitializeComponent();
        }

        private void CloseDialog(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
        /// <summary>
        /// SelectionChanged also reaches this handler from nested selectors. The handler returns
        /// early unless the sender is a TabControl, and it matches the selected item against the
        /// two named tab elements.
        /// </summary>
        private void TabControlSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TabControl tabControl = sender as TabControl;
            if (tabControl == null)
            {
                return;
            }

            if (tabControl.SelectedItem == this.CopyrightsTab)
            {
                this.RaiseEvent(new RoutedEventArgs(About.TabItemCopyrightsSelected));
            }
            else if (tabControl.SelectedItem == this.CreditsTab)
            {
                this.RaiseEvent(new RoutedEventArgs(About.TabItemCreditsSelectedEvent));
            }
        }
    }
}
