/*
 * Wraps a TabControl with an add-new-tab button, per-tab containers of type ExtendedTabItem, and a
 * navigation-panel switch that those items read. The template's add button is wired in
 * OnApplyTemplate, and its clicks are re-raised as the bubbling AddNewTabClick event, so handlers
 * attach to the control rather than to a template part. Tabs created for items come from
 * GetContainerForItemOverride, which lets their close, pin and arrow events reach this control.
 * After every resize the selected tab's container is brought back into view.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
    [TemplatePart(Name = "PART_TabScrollViewer", Type = typeof(ScrollViewer))]
    [TemplatePart(Name = "PART_AddNewTabButton", Type = typeof(Button))]
    [Localizability(LocalizationCategory.Ignore)]
    public class ExtendedTabControl : TabControl
    {
        #region AddNewTabClick Routed Event        

        /// <summary>
        /// Bubbling event raised from this control when the template's PART_AddNewTabButton is
        /// clicked. Listeners on this control or any ancestor receive it.
        /// </summary>
        public static readonly RoutedEvent AddNewTabClickEvent = EventManager.RegisterRoutedEvent("AddNewTabClickEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ExtendedTabControl));

        public event RoutedEventHandler AddNewTabClick { add { AddHandler(AddNewTabClickEvent, value); } remove { RemoveHandler(AddNewTabClickEvent, value); } }

        #endregion

        public object AddNewTabButtonContent
        {
            get { return (object)GetValue(AddNewTabButtonContentProperty); }
            set { SetValue(AddNewTabButtonContentProperty, value); }
        }

        /// <summary>
        /// The default content is the string "(*)". Any object can replace it, since the property
        /// is typed as object.
        /// </summary>
        public static readonly DependencyProperty AddNewTabButtonContentProperty =
            DependencyProperty.Register("AddNewTabButtonContent", typeof(object), typeof(ExtendedTabControl), new UIPropertyMetadata("(*)"));

        public bool IsContentPanelVisible
        {
            get { return (bool)GetValue(IsContentPanelVisibleProperty); }
            set { SetValue(IsContentPanelVisibleProperty, value); }
        }

        /// <summary>
        /// AffectsMeasure makes the layout measure again whenever this flag changes. It defaults to
        /// true.
        /// </summary>
        public static readonly DependencyProperty IsContentPanelVisibleProperty =
            DependencyProperty.Register("IsContentPanelVisible", typeof(bool), typeof(ExtendedTabControl),
            new FrameworkPropertyMetadata( true, FrameworkPropertyMetadataOptions.AffectsMeasure ));
 

        #region OpenNavigatonPanel Routed Event        

        public static readonly RoutedEvent OpenNavigatonPanelEvent = EventManager.RegisterRoutedEvent("OpenNavigatonPanelEvent", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(ExtendedTabControl));

        public event RoutedEventHandler OpenNavigatonPanel { add { AddHandler(OpenNavigatonPanelEvent, value); } remove { RemoveHandler(OpenNavigatonPanelEvent, value); } }

        #endregion

        public bool IsNavigationPanelEnabled
        {
            get { return (bool)GetValue(IsNavigationPanelEnabledProperty); }
            set { SetValue(IsNavigationPanelEnabledProperty, value); }
        }
        /// <summary>
        /// Defaults to false. ExtendedTabItem reads it on an arrow-button click to decide whether
        /// to raise OpenNavigatonPanelEvent.
        /// </summary>
        public static readonly DependencyProperty IsNavigationPanelEnabledProperty =
            DependencyProperty.Register("IsNavigationPanelEnabled", typeof(bool), typeof(ExtendedTabControl), new UIPropertyMetadata( false ));

        public bool IsNavigationPanelOpened
        {
            get { return (bool)GetValue(IsNavigationPanelOpenedProperty); }
            set { SetValue(IsNavigationPanelOpenedProperty, value); }
        }

        public static readonly DependencyProperty IsNavigationPanelOpenedProperty =
            DependencyProperty.Register("IsNavigationPanelOpened", typeof(bool), typeof(ExtendedTabControl), new UIPropertyMetadata(false));

        /// <summary>
        /// Points the default style key at this type, so the theme style for ExtendedTabControl is
        /// used instead of the TabControl one.
        /// </summary>
        static ExtendedTabControl()
        {
            DefaultStyleKeyProperty.OverrideMetadata( typeof( ExtendedTabControl ), new FrameworkPropertyMetadata( typeof( ExtendedTabControl ) ) );
        }

        /// <summary>
        /// Each generated tab is an ExtendedTabItem, so the close, pin and arrow handling lives in
        /// every tab. Keyboard handling on the item is changed only when this control's
        /// DirectionalNavigation is set to None.
        /// </summary>
        protected override DependencyObject GetContainerForItemOverride()
        {
            var item = new ExtendedTabItem();

            // disable keyboard navigation with arrow keys
            if ( KeyboardNavigation.GetDirectionalNavigation( this ) == KeyboardNavigationMode.None )
            {
                ControlHelper.DisableKeyboardNavigation( false, true, item );
            }

            return item;
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            var btn = GetTemplateChild( "PART_AddNewTabButton" ) as Button;
            if ( btn != null )
            {
                // Removing the handler before adding it means a second OnApplyTemplate on the same
                // button leaves only one subscription. A template without the part leaves the
                // feature unwired and raises no error.
                btn.Click -= OnAddNewTabClicked;
                btn.Click += OnAddNewTabClicked;
            }
        }

        /// <summary>
        /// The button's own Click is marked handled, so ancestors see only AddNewTabClickEvent,
        /// raised from this control.
        /// </summary>
        private void OnAddNewTabClicked( object sender, RoutedEventArgs e )
        {
            e.Handled = true;
            var newe = new RoutedEventArgs( AddNewTabClickEvent );
            RaiseEvent( newe );
        }

        /// <summary>
        /// A resize can push the selected tab out of the visible strip. Nothing happens when there
        /// is no selection or its container has not been generated.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            if (SelectedItem == null)
                return;

            // Bring selected tab panel into view
            var panel = ItemContainerGenerator.ContainerFromItem(SelectedItem) as FrameworkElement;
            if (panel != null)
                panel.BringIntoView();
        }
    }
}
