/*
 * Shows a colour swatch and lets the user change `CurrentColor` through a shared colour picker or
 * through an eyedropper in the template. The swatch is the `PART_ColorBorder` part, and its
 * background follows `CurrentColor`. A left click on it, or the Return key, toggles the picker.
 * The picker is hosted either by an ancestor that handles a routed parent query or, failing that,
 * by a new window whose bounds are restored and saved. The picker is built once in the constructor
 * and reused. Its event handlers are attached on Loaded and detached on Unloaded. The picker
 * writes back through its Apply button, and the eyedropper writes back on mouse release.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.ComponentModel;



namespace Braveren.AppFramework.WPF
{
    [TemplatePart(Name = "PART_ColorBorder", Type = typeof(Border))]
    [TemplatePart(Name = "PART_EyeDropper", Type = typeof(ColorEyeDropper))]
    public class BraverenColorControl : Control, INotifyPropertyChanged
    {
        private ColorEyeDropper _Eyedropper;
        private Border          _ColorBorder;
        private BraverenColorPicker _ColorPicker;
        /// <summary>
        /// Non-null only while the fallback window hosts the picker; `ShowColorPicker(false)` uses
        /// it to choose between closing that window and raising a close query to the host.
        /// </summary>
        private Window          _ColorPickerDefaultParent;

        public BraverenColorControl()
        {
            Unloaded += OnUnloaded;
            Loaded += Onloaded;

            // One picker instance serves every opening, so its settings and content parent must be
            // reset on each show and close.
            _ColorPicker           = new BraverenColorPicker();
            _ColorPicker.ColorModel = ColorModelEnum.rgb;

            _ColorPicker.CanGradients = false;
            _ColorPicker.ShowCMYKButton = false;
            _ColorPicker.ShowHSBButton = false;
            _ColorPicker.ShowLABButton = false;
            _ColorPicker.ShowRGBButton = false;
        }

        private void Onloaded(object sender, RoutedEventArgs e)
        {
            // The picker lives in another window or host rather than in this template, so its
            // eyedropper is handed this control's DataContext explicitly.
            _ColorPicker.EyeDropper.DataContext = this.DataContext;

            // Attached on every Loaded and detached on every Unloaded, so repeated load cycles
            // stay balanced.
            _ColorPicker.ApplyButtonClick += this.OnColorPickerApply;
            _ColorPicker.Loaded += this.OnColorPickerLoadedChanged;
            _ColorPicker.Unloaded += this.OnColorPickerLoadedChanged;
        }

        private void OnUnloaded(object sender, RoutedEventArgs e)
        {
            // Closes any open picker before the handlers are removed, so the close still goes
            // through the normal path.
            ShowColorPicker(false);

            if (_ColorPicker != null)
            {
                _ColorPicker.ApplyButtonClick -= this.OnColorPickerApply;
                _ColorPicker.Loaded -= this.OnColorPickerLoadedChanged;
                _ColorPicker.Unloaded -= this.OnColorPickerLoadedChanged;
            }
        }

        #region Bindings

        public Color CurrentColor
        {
            get { return (Color)GetValue(CurrentColorProperty); }
            set { SetValue(CurrentColorProperty, value); }
        }
        public static readonly DependencyProperty CurrentColorProperty =
            DependencyProperty.Register("CurrentColor", typeof(Color), typeof(BraverenColorControl), new FrameworkPropertyMetadata(OnCurrentColorChanged));


        /// <summary>
        /// Keeps the swatch and `INotifyPropertyChanged` listeners in step with the dependency
        /// property; PropertyChanged is raised even when no template has been applied yet.
        /// </summary>
        private static void OnCurrentColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            BraverenColorControl pColorControl = d as BraverenColorControl;
            Color clr = (Color)e.NewValue;

            if (pColorControl == null)
                return;

            if (pColorControl._ColorBorder != null)
            {
                // Transparent is drawn as ARGB(1,0,0,0), e.g. `Colors.Transparent` gives a black
                // brush with alpha 1 rather than a fully transparent one.
                if (clr == Colors.Transparent)
                    pColorControl._ColorBorder.Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));
                else
                    pColorControl._ColorBorder.Background = new SolidColorBrush(clr);
            }

            pColorControl.OnPropertyChanged("CurrentColor");
        }

        public string ColorPickerCaption
        {
            get { return (string)GetValue(ColorPickerCaptionProperty); }
            set { SetValue(ColorPickerCaptionProperty, value); }
        }
        public static readonly DependencyProperty ColorPickerCaptionProperty =
            DependencyProperty.Register("ColorPickerCaption", typeof(string), typeof(BraverenColorControl), new FrameworkPropertyMetadata(""));

        public CornerRadius BorderCornerRadius
        {
            get { return (CornerRadius)GetValue(BorderCornerRadiusProperty); }
            set { SetValue(BorderCornerRadiusProperty, value); }
        }
        public static readonly DependencyProperty BorderCornerRadiusProperty =
            DependencyProperty.Register("BorderCornerRadius", typeof(CornerRadius), typeof(BraverenColorControl), new FrameworkPropertyMetadata(new CornerRadius(0)));

        /// <summary>
        /// The setter forwards the value to the picker only when set through this CLR wrapper;
        /// `ShowColorPicker` copies `ModifyAlpha` again on every opening.
        /// </summary>
        public bool ModifyAlpha
        {
            get { return (bool)GetValue(ModifyAlphaProperty); }

            set
            {
                SetValue(ModifyAlphaProperty, value);

                if (_ColorPicker != null)
                    _ColorPicker.IsAlphaSliderVisibleInSolidMode = value;
            }
        }
        public static readonly DependencyProperty ModifyAlphaProperty =
            DependencyProperty.Register("ModifyAlpha", typeof(bool), typeof(BraverenColorControl), new FrameworkPropertyMetadata(false));

        /// <summary>
        /// Set from the eyedropper: true whenever its mode is anything other than disabled.
        /// </summary>
        public bool EyeDropperState
        {
            get { return (bool)GetValue(EyeDropperStateProperty); }
            set { SetValue(EyeDropperStateProperty, value); }
        }
        public static readonly DependencyProperty EyeDropperStateProperty =
            DependencyProperty.Register("EyeDropperState", typeof(bool), typeof(BraverenColorControl), new FrameworkPropertyMetadata(false));

        #endregion //Bindings

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Both parts are optional; each is wired only if the template supplies it.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            _Eyedropper = Template.FindName("PART_EyeDropper", this) as ColorEyeDropper;
            if (_Eyedropper != null)
            {
                _Eyedropper.PropertyChanged += this.OnEyeDropperPropertyChanged;
            }

            _ColorBorder = Template.FindName("PART_ColorBorder", this) as Border;
            if (_ColorBorder != null)
            {
                _ColorBorder.MouseLeftButtonUp += this.OnColorBorderMouseLeftButtonUp;

                // A missing or `Brushes.Transparent` background is replaced with the alpha-1 black
                // brush used for transparent colours.
                if (_ColorBorder.Background == null || _ColorBorder.Background == Brushes.Transparent)
                    _ColorBorder.Background = new SolidColorBrush(Color.FromArgb(1, 0, 0, 0));

                // Syncs the swatch to a `CurrentColor` set before the template existed, since
                // `OnCurrentColorChanged` skips the border while `_ColorBorder` is null.
                if (_ColorBorder.Background is SolidColorBrush && (_ColorBorder.Background as SolidColorBrush).Color != CurrentColor)
                    _ColorBorder.Background = new SolidColorBrush(CurrentColor);
            }
        }

        private void OnEyeDropperPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                // Either notification can arrive last, so both check the mouse state; colours seen
                // while dragging are ignored and only the colour at release is copied.
                case "CurrentColor":
                case "MouseState":
                    if (_Eyedropper.MouseState == ColorEyeDropper.MouseStateEnum.mouseUp)
                        this.CurrentColor = _Eyedropper.CurrentColor;
                    break;

                case "EyeDropperState":
                    this.EyeDropperState = _Eyedropper.EyeDropperState != ColorEyeDropper.Mode.disabled;
                    break;
            }
        }

        private void OnColorBorderMouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // The picker's `IsLoaded` serves as the open/closed flag, so each click flips its
            // visibility.
            ShowColorPicker(!_ColorPicker.IsLoaded);
        }

        protected override void OnKeyDown(System.Windows.Input.KeyEventArgs e)
        {
            base.OnKeyDown(e);

            if (e.Key == System.Windows.Input.Key.Return)
            {
                ShowColorPicker(!_ColorPicker.IsLoaded);
            }
        }

        /// <summary>
        /// Opening raises a `Create` query with the caption; a handler that sets `Host` receives
        /// the picker as its `Content`, otherwise a fallback window is created. Closing reverses
        /// whichever host was used.
        /// </summary>
        private void ShowColorPicker(bool bShow)
        {
            if (bShow)
            {
                ParentControlQueryArgs eventArgs = new ParentControlQueryArgs(ParentControlQuery.QueryParentControlEvent, 
                                                                                ParentControlQueryAction.Create,
                                                                                this.ColorPickerCaption,
                                                                                null);
                RaiseEvent(eventArgs);
                // Handled without a `Host` is treated the same as unhandled.
                if (!eventArgs.Handled || eventArgs.Host == null)
                {
                    // default behavior
                    _ColorPickerDefaultParent = new Window();
                    _ColorPickerDefaultParent.WindowStyle = WindowStyle.SingleBorderWindow;
                            
                    _ColorPickerDefaultParent.SizeToContent = SizeToContent.WidthAndHeight;

                    _ColorPickerDefaultParent.Title = eventArgs.Caption;

                    _ColorPickerDefaultParent.Content = _ColorPicker;
                    _ColorPickerDefaultParent.Closing += ColorPickerDefaultParent_Closing;

                    // Every instance shares the "ColorPickerWindow" key, so all fallback windows
                    // reopen at the last saved bounds.
                    WindowSettings.RestoreWindowBounds(_ColorPickerDefaultParent, "ColorPickerWindow", true);
                    
                    _ColorPickerDefaultParent.Show();
                }
                else
                {
                    eventArgs.Host.Content = _ColorPicker;
                }

                // These run for both host kinds and on every opening, so the picker starts from
                // the current colour and alpha setting.
                _ColorPicker.IsAlphaSliderVisibleInSolidMode = this.ModifyAlpha;
                _ColorPicker.InitColorPickerBrush = new SolidColorBrush(this.CurrentColor);
                if (_ColorPicker.IsGradientMode)
                    _ColorPicker.LastGradientColorString = this.CurrentColor.ToString();
                else
                    _ColorPicker.LastSolidColorString = this.CurrentColor.ToString();

                return;
            }

            // Closing the fallback window runs `ColorPickerDefaultParent_Closing`, which saves
            // bounds and releases the picker.
            if (_ColorPickerDefaultParent != null)
            {
                _ColorPickerDefaultParent.Close();
            }
            else
            {
                // The query carries the picker's current parent as host; it is raised from that
                // host if there is one, so handlers along the host's route see it, and otherwise
                // from this control.
                ParentControlQueryArgs eventArgs = new ParentControlQueryArgs(ParentControlQuery.QueryParentControlEvent,
                                                                                ParentControlQueryAction.Close,
                                                                                this.ColorPickerCaption,
                                                                                _ColorPicker.Parent as ContentControl);
                var host = _ColorPicker.Parent as ContentControl;
                if (host != null)
                {
                    host.RaiseEvent(eventArgs);
                }
                else
                {
                    RaiseEvent(eventArgs);
                }
            }

            // Cleared on both paths so the next close does not target a window that is already
            // gone.
            _ColorPickerDefaultParent = null;
        }


        /// <summary>
        /// Bounds are saved under the same key used to restore them.
        /// </summary>
        private void ColorPickerDefaultParent_Closing(object sender, CancelEventArgs e)
        {
            if (_ColorPickerDefaultParent != null)
                WindowSettings.SaveWindowBounds(_ColorPickerDefaultParent, "ColorPickerWindow", true);

            Window closingWindow = sender as Window;
            // The picker is removed from a window that really closes, because an element can have
            // only one logical parent and the picker is reused on the next opening; a cancelled
            // close keeps it.
            if (closingWindow != null && !e.Cancel)
                closingWindow.Content = null;
        }

        private void OnColorPickerApply(object sender, System.Windows.RoutedEventArgs e)
        {
            // The picker reports HSB, so it is converted to RGB here; alpha comes separately as a
            // 0–1 fraction.
            RGB rgb = ColorSpaceHelper.HSBtoRGB(_ColorPicker.CurrentColor);

            // The alpha cast truncates, e.g. `Alpha` 0.5 gives 127.5 and then byte 127, while 1.0
            // gives 255.
            this.CurrentColor = Color.FromArgb((byte)(_ColorPicker.Alpha * 255.0),
                                                (byte)rgb.Red,
                                                (byte)rgb.Green,
                                                (byte)rgb.Blue);
        }

        private void OnColorPickerLoadedChanged(object sender, System.Windows.RoutedEventArgs e)
        {
            // Runs on both Loaded and Unloaded of the picker, so the template eyedropper is
            // disabled exactly while the picker is shown.
            _Eyedropper.IsEnabled = !_ColorPicker.IsLoaded;
        }
    }
}
