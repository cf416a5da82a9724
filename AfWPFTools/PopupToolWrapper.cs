/*
 * Wraps content and opens a popup beside it when the mouse enters, building the popup's child from
 * PopupTemplate with the wrapper's DataContext. While the child is visible, a 100 ms timer
 * compares the mouse against the wrapper's and the child's bounds and closes the popup once the
 * mouse is outside both. A mouse press inside the popup closes it half a second later. Close tears
 * the popup down and nulls _popup, so every opening builds a fresh child, and unloading the
 * wrapper closes it too.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
    public class PopupToolWrapper : ContentControl
    {
        /// <summary>
        /// Non-null only while a popup with a child exists. OnWrapperMouseEnter drops a popup whose
        /// template gave no child, so Close can rely on Child.
        /// </summary>
        private Popup _popup;
        private DispatcherTimer _timer;

        #region Constructors
        public PopupToolWrapper()
        {
            MouseEnter += OnWrapperMouseEnter;
            Unloaded += OnUnloaded;
        }
        #endregion

        #region Dependency Properties

        /// <summary>
        /// Any change of this value, to true or to false, closes an open popup; nothing here opens
        /// a popup from it.
        /// </summary>
        public static readonly DependencyProperty IsOpenPopupProperty = DependencyProperty.Register("IsOpenPopup", typeof(bool), typeof(PopupToolWrapper),
                                                                                                     new PropertyMetadata(OnIsOpenPropertyChanged));

        public bool IsOpenPopup
        {
            get { return (bool)GetValue(IsOpenPopupProperty); }
            set { SetValue(IsOpenPopupProperty, value); }
        }


        private static void OnIsOpenPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PopupToolWrapper wrapper = d as PopupToolWrapper;
            if (wrapper._popup != null && wrapper._popup.IsOpen)
                wrapper.Close();
        }


        private static readonly DependencyProperty PopupTemplateProperty = DependencyProperty.Register("PopupTemplate", typeof(DataTemplate), typeof(PopupToolWrapper),
                                                                                                       new PropertyMetadata(OnPopupTemplatePropertyChanged));

        public DataTemplate PopupTemplate
        {
            get { return (DataTemplate)GetValue(PopupTemplateProperty); }
            set { SetValue(PopupTemplateProperty, value); }
        }


        /// <summary>
        /// A new template takes effect only at the next opening, so a popup that is open with the
        /// old template is closed.
        /// </summary>
        private static void OnPopupTemplatePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PopupToolWrapper wrapper = d as PopupToolWrapper;
            if (wrapper._popup != null && wrapper._popup.IsOpen)
                wrapper.Close();
        }


        public static readonly DependencyProperty PopupPlacementProperty =
            DependencyProperty.Register("PopupPlacement", typeof(PlacementMode), typeof(PopupToolWrapper),
                                        new PropertyMetadata(PlacementMode.Right, OnPopupPlacementPropertyChanged));
        public PlacementMode PopupPlacement
        {
            get { return (PlacementMode)GetValue(PopupPlacementProperty); }
            set { SetValue(PopupPlacementProperty, value); }
        }


        /// <summary>
        /// Applied straight to a live popup so it moves without reopening; InitPopup copies the
        /// value into each new popup. The default is Right.
        /// </summary>
        private static void OnPopupPlacementPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PopupToolWrapper wrapper = d as PopupToolWrapper;
            if (wrapper._popup != null)
                wrapper._popup.Placement = wrapper.PopupPlacement;
        }
        #endregion

        /// <summary>
        /// Order matters. The timer stops first so no tick runs on a half-closed popup, handlers
        /// come off the child before it is detached, and the child's DataContext is cleared.
        /// Setting _popup to null makes the next mouse enter build a new popup.
        /// </summary>
        public void Close()
        {
            if (_popup != null)
            {
                StopTimer();
                _popup.Child.IsVisibleChanged -= OnPopupChildVisibleChanged;
                _popup.Child.PreviewMouseDown -= OnPopupChildPreviewMouseDown;
                ((_popup.Child as FrameworkElement)).IfNotNull(ch => ch.DataContext = null);
                _popup.Child = null;
                _popup.IsOpen = false;
                _popup = null;
            }
        }
        private void InitPopup()
        {
            _popup = new Popup();
            // StaysOpen keeps the popup from closing on outside clicks. Closing is left to the
            // timer, the mouse-down handler and Close.
            _popup.StaysOpen = true;
            _popup.AllowsTransparency = true;
            _popup.Placement = PopupPlacement;
            (PopupTemplate != null).IfTrue(() => _popup.Child = PopupTemplate.LoadContent() as UIElement);
            (_popup.Child as FrameworkElement).IfNotNull(e => e.DataContext = DataContext);
        }

        void OnUnloaded(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void OnWrapperMouseEnter(object sender, MouseEventArgs e)
        {
            // A popup is built only when none is open. Handlers are removed before they are added,
            // so one child never gets them twice.
            if (_popup == null || !_popup.IsOpen)
            {
                InitPopup();
                if (_popup.Child == null)
                {
                    _popup = null;
                    return;
                }
                _popup.PlacementTarget = this;
                _popup.Child.IsVisibleChanged -= OnPopupChildVisibleChanged;
                _popup.Child.IsVisibleChanged += OnPopupChildVisibleChanged;
                _popup.Child.PreviewMouseDown -= OnPopupChildPreviewMouseDown;
                _popup.Child.PreviewMouseDown += OnPopupChildPreviewMouseDown;
                _popup.IsOpen = true;
            }
        }

        private void OnPopupChildPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (_popup == null || _popup.Child == null)
                return;
            // The close runs 500 ms after the press, so the popup's controls still handle the
            // press first. The continuation runs on the captured UI context because Close touches
            // WPF objects, and Close checks _popup itself, so a popup that has already closed
            // makes this do nothing.
            Task.Delay(500).ContinueWith(close => { Close(); }, TaskScheduler.FromCurrentSynchronizationContext());
        }

        private void OnPopupChildVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Showing the child starts polling and hiding it stops polling.
            if ((bool)e.NewValue)
                StartTimer();
            else
                StopTimer();
        }

        #region Timer

        private void StartTimer()
        {
            _timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };
            _timer.Tick += OnTimerTick;
            _timer.Start();
        }

        private void StopTimer()
        {
            if (_timer != null)
            {
                _timer.Stop();
                _timer = null;
            }
        }

        /// <summary>
        /// Both rectangles start at (0,0) in each element's own coordinates, which match
        /// Mouse.GetPosition taken relative to that element. For example, with a wrapper of 100×30
        /// and the mouse at (120, 10) relative to it, the mouse is outside the wrapper; if it is
        /// also outside the child's rectangle, the popup closes.
        /// </summary>
        private void OnTimerTick(object sender, EventArgs e)
        {
            if (_popup == null || _popup.Child == null)
                return;
            Rect toolWrapperRect = new Rect(this.RenderSize);
            Rect popupWrapperRect = new Rect(_popup.Child.RenderSize);
            if (!toolWrapperRect.Contains(Mouse.GetPosition(this)) && !popupWrapperRect.Contains(Mouse.GetPosition(_popup.Child)))
                Close();
        }

        #endregion
    }
}
