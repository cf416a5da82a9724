#pragma warning disable 1591

namespace Braveren.AppFramework.WPF {
    using System;
    using System.Collections.ObjectModel;
    using System.Collections.Specialized;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Data;
    using System.Windows.Input;
    using System.Windows.Media;
    using System.Windows.Media.Animation;
    
    
    /// <summary>
    /// BraverenColorPicker
    /// </summary>
    public partial class BraverenColorPicker : System.Windows.Controls.UserControl, System.ComponentModel.INotifyPropertyChanged, System.Windows.Markup.IComponentConnector {
        
        #region BraverenColorPicker IsAllowGradientMode
        
        /// <summary>
        /// Defaults to true. When false, OnGradientsButtonClick does nothing, and while the picker
        /// is already in gradient mode both the Apply handler and the canvas mouse-up skip
        /// RaiseColorChangedEvent.
        /// </summary>
        public static readonly System.Windows.DependencyProperty IsAllowGradientModeProperty = System.Windows.DependencyProperty.Register(
            "IsAllowGradientMode", typeof(bool), typeof(BraverenColorPicker), 
        new System.Windows.FrameworkPropertyMetadata(true));
        
        public bool IsAllowGradientMode
        {
            get {return (bool)this.GetValue(BraverenColorPicker.IsAllowGradientModeProperty); }
            set {this.SetValue(BraverenColorPicker.IsAllowGradientModeProperty, value);}
        }
        #endregion //IsAllowGradientMode
        
        private bool _alphaButtonPressed;

        /// <summary>
        /// Opacity from 0.0 to 1.0. The Alpha setter clamps it to that range and snaps it to 1/255
        /// steps, so it always matches a byte alpha channel exactly.
        /// </summary>
        private double _alpha = 1.0;

        private bool _Sliding;
        /// <summary>
        /// Only stored and reported through the CanGradients property; no other shown code reads
        /// it.
        /// </summary>
        private bool _CanGradients = true;

        /// <summary>
        /// The single working color. Every colorspace field below is derived from it on demand, and
        /// CurrentColorHex and the solid output brush are computed from it together with Alpha.
        /// </summary>
        private HSB _currentColor;

        /// <summary>
        /// Remembered colors for RevertToLastColor and for the Solid button. Both start as opaque
        /// blue (alpha FF, red 0, green 0, blue FF), which matches the constructor's default solid
        /// brush.
        /// </summary>
        private Color _lastSolidColor = Color.FromArgb(0xFF, 0x00, 0x00, 0xFF);
        private Color _lastGradientColor = Color.FromArgb(0xFF, 0x00, 0x00, 0xFF);

        // Editing Mode
        private ColorModelEnum colorModel;

        // The different Colorspaces
        private RGB rgb;
        /// <summary>
        /// Per-model copies of CurrentColor that back the slider properties. Only the copy for the
        /// active ColorModel is refreshed when CurrentColor changes, so the others can be stale
        /// until the user switches to that model.
        /// </summary>
        private HSB hsb;
        private CIELab lab;
        private CMYK cmyk;

        /// <summary>
        /// Holds the gradient being edited. Its stops are cleared and re-added from
        /// CurrentGradientBrushStopsObservable each time that collection changes.
        /// </summary>
        private LinearGradientBrush _currentGradientBrush = new LinearGradientBrush();
        private LinearGradientBrush _previewGradientBrush = new LinearGradientBrush();

        /// <summary>
        /// While the eyedropper is picking, Sliding stays true so that no ApplyButtonClick is
        /// raised for every pixel the pointer passes over. When picking ends, Sliding is cleared
        /// and the active model is refreshed, which raises the event if HasColorPickerChanged is
        /// set.
        /// </summary>
        private void OnEyeDropperPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e) {
            if (e.PropertyName == "EyeDropperState") {
                if (EyeDropper.EyeDropperState == ColorEyeDropper.Mode.picking) {
                    // mouse-eyedroppertool-form is shown
                    Sliding                                         = true;
                    // The preview swatch starts transparent and is filled by the CurrentColorHex
                    // setter as colors arrive.
                    EyeDropperSelection.Fill                        = new SolidColorBrush(System.Windows.Media.Colors.Transparent);
                    EyeDropperSelectionBorder.Visibility            = Visibility.Visible;
                } else {
                    Sliding                                         = false;
                    EyeDropperSelectionBorder.Visibility            = Visibility.Collapsed;
                    // Runs after Sliding has been cleared, so UpdateCommon inside it can raise the
                    // change event for the picked color.
                    UpdateCurrentModeSlider();
                }
            }
            else if (e.PropertyName == "CurrentColor") {
                // Goes through the CurrentColorHex setter. While picking, that setter only refills
                // the preview swatch; when the eyedropper is not picking, it refreshes all
                // sliders.
                CurrentColorHex                                     = EyeDropper.CurrentColor.ToString();
            }
        }

        // This flag is to make sure that the color is only updated when the slider movement or the eyedroppertool is finished 
        // (prevents the receiver from processing the color until its finished/stops dragging)
        public bool Sliding {
            get {
                return _Sliding;
            }
            set {
                if (_Sliding != value) {
                    _Sliding = value;
                    OnPropertyChanged("Sliding");
                }
            }
        }

        //Slider changes this. 
        private void OnSliderCapturedMouse(object sender, DependencyPropertyChangedEventArgs e) {
            // Sliding mirrors the slider's IsMouseCaptured, so it is true only while a thumb is
            // being dragged. Senders that are not a Slider are ignored.
            Slider s = sender as Slider;
            if (s is null) return;
            Sliding = s.IsMouseCaptured;
        }

        /// <summary>
        /// Property names are plain strings, so a name that does not match a real property gives
        /// bindings nothing to refresh.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName) {
            if (PropertyChanged != null) {
                PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The setter raises no notification and recomputes nothing; callers must follow it with
        /// UpdateFromSlider, UpdateCurrentModeSlider or a colorspace update.
        /// </summary>
        public HSB CurrentColor {
            get {
                return _currentColor;
            }
            set {
                _currentColor = value;
            }
        }

        // set from outside
        public double Alpha {
            get {
                return _alpha;
            }
            set {
                // The value is clamped before it is snapped. For example, 1.7 becomes 1.0, and 0.5
                // becomes (byte)127.5 = 127, giving 127/255 ≈ 0.498. Only a value that differs
                // from the stored one triggers notifications and a slider refresh.
                if (value != _alpha) {
                    _alpha = Math.Min(1.0, value);
                    _alpha = Math.Max(_alpha, 0.0);
                    _alpha = (byte)(_alpha * 255) / 255.0;
                    OnPropertyChanged("Alpha");
                    OnPropertyChanged("CurrentColorHex");
                    UpdateFromSlider();
                }
            }
        }
        /// <summary>
        /// The setter recomputes the active model and raises notifications even when the value is
        /// unchanged. The PickerMode_* handlers skip the call when the model is already selected.
        /// </summary>
        public ColorModelEnum ColorModel {
            get {
                return colorModel;
            }
            set {

                colorModel = value;
                UpdateCurrentModeSlider();

                OnPropertyChanged("ModeRGB");
                OnPropertyChanged("RgbVisibility");

                OnPropertyChanged("ModeCMYK");
                OnPropertyChanged("HsbVisibility");

                OnPropertyChanged("ModeHSB");
                OnPropertyChanged("CmykVisibility");

                OnPropertyChanged("ModeLAB");
                OnPropertyChanged("LabVisibility");
            }
        }

        // WPF trouble when using Enums for CheckedButton-ColorMode-Display
        public int ModeRGB {
            // These return 1 for the active model and 0 otherwise, so multi-state buttons can bind
            // to an int.
            get {
                return (ColorModel == ColorModelEnum.rgb) ? 1 : 0;
            }
        }
        public int ModeCMYK {
            get {
                return (ColorModel == ColorModelEnum.cmyk) ? 1 : 0;
            }
        }
        public int ModeHSB {
            get {
                return (ColorModel == ColorModelEnum.hsb) ? 1 : 0;
            }
        }
        public int ModeLAB {
            get {
                return (ColorModel == ColorModelEnum.lab) ? 1 : 0;
            }
        }

        // Multi-State Buttons for selecting between different editor modes
        public Visibility RgbVisibility {
            // Only the editor panel for the active model is Visible; the others are Collapsed so
            // they take no layout space.
            get {
                return (ColorModel == ColorModelEnum.rgb) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public Visibility HsbVisibility {
            get {
                return (ColorModel == ColorModelEnum.hsb) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public Visibility CmykVisibility {
            get {
                return (ColorModel == ColorModelEnum.cmyk) ? Visibility.Visible : Visibility.Collapsed;
            }
        }
        public Visibility LabVisibility {
            get {
                return (ColorModel == ColorModelEnum.lab) ? Visibility.Visible : Visibility.Collapsed;
            }
        }

        /// <summary>
        /// These properties forward to the named mode buttons. The getter is true only for Visible,
        /// so a button set to Hidden elsewhere reads as false.
        /// </summary>
        public bool ShowRGBButton {
            get {
                return RgbButton.Visibility == Visibility.Visible;
            }
            set {
                if (value) RgbButton.Visibility = Visibility.Visible;
                else RgbButton.Visibility = Visibility.Collapsed;
            }
        }
        public bool ShowHSBButton {
            get {
                return HsbButton.Visibility == Visibility.Visible;
            }
            set {
                if (value) HsbButton.Visibility = Visibility.Visible;
                else HsbButton.Visibility = Visibility.Collapsed;
            }

        }
        public bool ShowCMYKButton {
            get {
                return CmykButton.Visibility == Visibility.Visible;
            }
            set {
                if (value) CmykButton.Visibility = Visibility.Visible;
                else CmykButton.Visibility = Visibility.Collapsed;
            }
        }
        public bool ShowLABButton {
            get {
                return LabButton.Visibility == Visibility.Visible;
            }
            set {
                if (value) LabButton.Visibility = Visibility.Visible;
                else LabButton.Visibility = Visibility.Collapsed;
            }
        }

        // This Flag is a cheap way to check wether the Parent needs be updated with new Color-Data.
        //  SetBrush on ColorPicker sets this flag to false, so that only USER-Changes make the Parent aware that something has changed. 
        //  The Flag has to be set true again, when a user chooses Apply
        private bool _hasColorPickerChanged;
        /// <summary>
        /// The setter raises PropertyChanged on every assignment, even if the value did not change.
        /// RaiseColorChangedEvent clears this flag, and user actions on the canvas or the gradient
        /// list box set it.
        /// </summary>
        public bool HasColorPickerChanged {
            get {
                return _hasColorPickerChanged;
            }
            set {
                _hasColorPickerChanged = value;
                OnPropertyChanged("HasColorPickerChanged");
            }
        }

        /// <summary>
        /// Defaults to true. When true, initializing through InitColorPickerBrush or
        /// InitGradientAngle ends by setting HasColorPickerChanged to false.
        /// </summary>
        public bool AllowInitToSetChanged {
            get {
                return (bool)this.GetValue(AllowInitToSetChangedProperty);
            }
            set {
                this.SetValue(AllowInitToSetChangedProperty, value);
            }
        }
        public static readonly DependencyProperty AllowInitToSetChangedProperty = DependencyProperty.Register("AllowInitToSetChanged",
            typeof(bool), typeof(BraverenColorPicker), new UIPropertyMetadata(true));

        /// <summary>
        /// Read together with IsGradientMode by UpdateAlphaSliderVisibility; this flag applies only
        /// while in solid mode.
        /// </summary>
        public bool IsAlphaSliderVisibleInSolidMode {
            get {
                return (bool)GetValue(IsAlphaSliderVisibleInSolidModeProperty);
            }
            set { 
                SetValue(IsAlphaSliderVisibleInSolidModeProperty, value);
            }
        }
        public static readonly DependencyProperty IsAlphaSliderVisibleInSolidModeProperty = DependencyProperty.Register("IsAlphaSliderVisibleInSolidMode",
            typeof(bool), typeof(BraverenColorPicker), new UIPropertyMetadata(true, OnIsAlphaSliderVisibleChanged));

        /// <summary>
        /// The gradient-mode counterpart of IsAlphaSliderVisibleInSolidMode; both are registered
        /// with the same change callback.
        /// </summary>
        public bool IsAlphaSliderVisibleInGradientMode {
            get {
                return (bool)GetValue(IsAlphaSliderVisibleInGradientModeProperty);
            }
            set {
                SetValue(IsAlphaSliderVisibleInGradientModeProperty, value);
            }
        }
        public static readonly DependencyProperty IsAlphaSliderVisibleInGradientModeProperty = DependencyProperty.Register("IsAlphaSliderVisibleInGradientMode",
            typeof(bool), typeof(BraverenColorPicker), new UIPropertyMetadata(true, OnIsAlphaSliderVisibleChanged));

        /// <summary>
        /// Shared by both alpha-visibility properties; it forwards to the instance so the slider
        /// follows whichever flag changed.
        /// </summary>
        private static void OnIsAlphaSliderVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            (d as BraverenColorPicker).UpdateAlphaSliderVisibility();
        }

        private void UpdateAlphaSliderVisibility() {
            // For example, in gradient mode with IsAlphaSliderVisibleInGradientMode false, the
            // slider is collapsed whatever the solid-mode flag says.
            bool showAlpha = (IsGradientMode && IsAlphaSliderVisibleInGradientMode) || (IsSolidMode && IsAlphaSliderVisibleInSolidMode);
            AlphaSlider.Visibility = showAlpha ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Raises CanGradients only on a real change.
        /// </summary>
        public bool CanGradients {
            get {
                return _CanGradients;
            }
            set {
                if (_CanGradients != value) {
                    _CanGradients = value;
                    OnPropertyChanged("CanGradients");
                }
            }
        }

        // Follow Color-Detail slider
        public double Xpos {
            // Saturation maps to the x axis. For a canvas 200 wide and saturation 0.25 the getter
            // gives 50; setting 100 on that canvas gives saturation 0.5. Hue and brightness are
            // kept.
            get {
                return DetailSliderCanvas.ActualWidth * CurrentColor.Saturation;
            }
            set {
                CurrentColor = new HSB(CurrentColor.Hue, value / DetailSliderCanvas.ActualWidth, CurrentColor.Brightness);
                UpdateFromSlider();
                OnPropertyChanged("Xpos");
            }
        }
        public double Ypos {
            get {
                // Brightness runs upward, so y is inverted. On a canvas 100 high, brightness 0.8
                // gives y = 20, and setting y = 20 gives brightness back as 1 − 20/100 = 0.8.
                return DetailSliderCanvas.ActualHeight * (1.0 - CurrentColor.Brightness);
            }
            set {
                CurrentColor = new HSB(CurrentColor.Hue, CurrentColor.Saturation, 1.0 - value / DetailSliderCanvas.ActualHeight);
                UpdateFromSlider();
                OnPropertyChanged("Ypos");
            }
        }

        // Follow Hue-slider
        public double Huepos {
            // The hue slider reads and writes CurrentColor.Hue directly. The setter pushes the new
            // hue through the active model's update and notifications.
            get {
                return CurrentColor.Hue;
            }
            set {
                CurrentColor = new HSB(value, CurrentColor.Saturation, CurrentColor.Brightness);
                UpdateFromSlider();
                OnPropertyChanged("Huepos");
            }
        }

        // color for the color-detail slider ..should be bindable, however when I change the ControlTemplate, the Bindings are Lost
        public string HueColor {
            get {
                // Fully saturated, full-brightness color at the current hue, formatted as a color
                // string for the detail canvas background.
                return ColorSpaceHelper.HSBtoColor(new HSB(CurrentColor.Hue, 1.0, 1.0)).ToString();
            }
        }

        // Editing Colorspaces, HSB is a special case since its primery color system
        public double hsb_h {
            // Each setter edits the hsb copy and makes it the working color. forceUpdate is true
            // when no drag is in progress, so a typed or stepped change raises ApplyButtonClick at
            // once.
            get {
                return hsb.Hue;
            }
            set {
                hsb.Hue = value;
                CurrentColor = hsb;
                UpdateHSB(!Sliding); //Color is being changed, let the SliderUpdate raise the change!
            }
        }
        public double hsb_s {
            get {
                return hsb.Saturation;
            }
            set {
                hsb.Saturation = value;
                CurrentColor = hsb;
                UpdateHSB(!Sliding);  //Color is being changed, let the SliderUpdate raise the change!
            }
        }
        public double hsb_b {
            get {
                return hsb.Brightness;
            }
            set {
                hsb.Brightness = value;
                CurrentColor = hsb;
                UpdateHSB(!Sliding);  //Color is being changed, let the SliderUpdate raise the change!
            }
        }

        // Color-min-Color-max DisplayProperties
        public string hsb_s_min {
            get {
                // These four strings give the slider track endpoints: the current color with
                // saturation, or brightness, forced to 0 or to 1.
                return ColorSpaceHelper.HSBtoColor(new HSB(hsb.Hue, 0, hsb.Brightness)).ToString();
            }
        }
        public string hsb_s_max {
            get {
                return ColorSpaceHelper.HSBtoColor(new HSB(hsb.Hue, 1.0, hsb.Brightness)).ToString();
            }
        }
        public string hsb_b_min {
            get {
                return ColorSpaceHelper.HSBtoColor(new HSB(hsb.Hue, hsb.Saturation, 0)).ToString();
            }
        }
        public string hsb_b_max {
            get {
                return ColorSpaceHelper.HSBtoColor(new HSB(hsb.Hue, hsb.Saturation, 1.0)).ToString();
            }
        }
        public int rgb_r {
            get {
                // Each RGB setter changes one channel of the rgb copy and converts the whole copy
                // back to HSB for CurrentColor, so the other channels stay as they were.
                return rgb.Red;
            }
            set {
                rgb.Red = value;
                CurrentColor = ColorSpaceHelper.RGBtoHSB(rgb);
                UpdateRGB(!Sliding); //Color is being changed, let the SliderUpdate raise the change!
            }
        }
        public int rgb_g {
            get {
                return rgb.Green;
            }
            set {
                rgb.Green = value;
                CurrentColor = ColorSpaceHelper.RGBtoHSB(rgb);
                UpdateRGB(!Sliding); //Color is being changed, let the SliderUpdate raise the change!
            }
        }
        public int rgb_b {
            get {
                return rgb.Blue;
            }
            set {
                rgb.Blue = value;
                CurrentColor = ColorSpaceHelper.RGBtoHSB(rgb);
                UpdateRGB(!Sliding); //Color is being changed, let the SliderUpdate raise the change!
            }
        }

        // Color-min-Color-max DisplayProperties
        public Color rgb_r_min {
            // Track endpoints for the RGB sliders: the current color with one channel forced to 0
            // or to 255 and the other two cast to byte.
            get { return Color.FromRgb(0, (byte)rgb.Green, (byte)rgb.Blue); }
        }
        public Color rgb_r_max {
            get { return Color.FromRgb(255, (byte)rgb.Green, (byte)rgb.Blue); }
        }
        public Color rgb_g_min {
            get { return Color.FromRgb((byte)rgb.Red, 0, (byte)rgb.Blue); }
        }
        public Color rgb_g_max {
            get { return Color.FromRgb((byte)rgb.Red, 255, (byte)rgb.Blue); }
        }
        public Color rgb_b_min {
            get { return Color.FromRgb((byte)rgb.Red, (byte)rgb.Green, 0); }
        }
        public Color rgb_b_max {
            get { return Color.FromRgb((byte)rgb.Red, (byte)rgb.Green, 255); }
        }
        public double lab_l {
            get {
                // Each Lab setter converts Lab to RGB and then to HSB to update the working color.
                // It also notifies the track endpoints of the two other axes, because those depend
                // on the axis that changed.
                return lab.L;
            }
            set {
                lab.L = value;
                CurrentColor = ColorSpaceHelper.RGBtoHSB(ColorSpaceHelper.LabtoRGB(lab));
                UpdateLAB(!Sliding); //Color is being changed, let the SliderUpdate raise the change!

                OnPropertyChanged("lab_a_min");
                OnPropertyChanged("lab_a_max");
                OnPropertyChanged("lab_b_min");
                OnPropertyChanged("lab_b_max");
            }
        }
        public double lab_a {
            get {
                return lab.A;
            }
            set {
                lab.A = value;
                CurrentColor = ColorSpaceHelper.RGBtoHSB(ColorSpaceHelper.LabtoRGB(lab));
                UpdateLAB(!Sliding); //Color is being changed, let the SliderUpdate raise the change!

                OnPropertyChanged("lab_l_min");
                OnPropertyChanged("lab_l_max");

                OnPropertyChanged("lab_b_min");
                OnPropertyChanged("lab_b_max");
            }
        }
        public double lab_b {
            get {
                return lab.B;
            }
            set {
                lab.B = value;
                CurrentColor = ColorSpaceHelper.RGBtoHSB(ColorSpaceHelper.LabtoRGB(lab));
                UpdateLAB(!Sliding); //Color is being changed, let the SliderUpdate raise the change!

                OnPropertyChanged("lab_l_min");
                OnPropertyChanged("lab_l_max");

                OnPropertyChanged("lab_a_min");
                OnPropertyChanged("lab_a_max");
            }
        }

        // Color-min-Color-max DisplayProperties
        public Color lab_l_min {
            get {
                // Track endpoints for the Lab sliders: L runs from 0 to 100, and A and B run from
                // −127 to 127, with the other two axes held at their current values.
                return ColorSpaceHelper.RGBToColor(ColorSpaceHelper.LabtoRGB(new CIELab(0, lab.A, lab.B)));
            }
        }
        public Color lab_l_max {
            get {
                return ColorSpaceHelper.RGBToColor(ColorSpaceHelper.LabtoRGB(new CIELab(100.0, lab.A, lab.B)));
            }
        }
        public Color lab_a_min {
            get {
                return ColorSpaceHelper.RGBToColor(ColorSpaceHelper.LabtoRGB(new CIELab(lab.L, -127.0, lab.B)));
            }
        }
        public Color lab_a_max {
            get {
                return ColorSpaceHelper.RGBToColor(ColorSpaceHelper.LabtoRGB(new CIELab(lab.L, 127.0, lab.B)));
            }
        }
        public Color lab_b_min {
            get {
                return ColorSpaceHelper.RGBToColor(ColorSpaceHelper.LabtoRGB(new CIELab(lab.L, lab.A, -127.0)));
            }
        }
        public Color lab_b_max {
            get {
                return ColorSpaceHelper.RGBToColor(ColorSpaceHelper.LabtoRGB(new CIELab(lab.L, lab.A, 127.0)));
            }
        }
        public double cmyk_c {
            get {
                // Each CMYK setter converts the whole cmyk copy to a Color and then to HSB, so all
                // four channels take part in the new working color.
                return cmyk.Cyan;
            }
            set {
                cmyk.Cyan = value;
                CurrentColor = ColorSpaceHelper.RGBtoHSB(ColorSpaceHelper.CMYKtoColor(cmyk));
                UpdateCMYK(!Sliding); //Color is being changed, let the SliderUpdate raise the change!
            }
        }
        public double cmyk_m {
            get {
                return cmyk.Magenta;
            }
            set {
                cmyk.Magenta = value;
                CurrentColor = ColorSpaceHelper.RGBtoHSB(ColorSpaceHelper.CMYKtoColor(cmyk));
                UpdateCMYK(!Sliding); //Color is being changed, let the SliderUpdate raise the change!
            }
        }
        public double cmyk_y {
            get {
                return cmyk.Yellow;
            }
            set {
                cmyk.Yellow = value;
                CurrentColor = ColorSpaceHelper.RGBtoHSB(ColorSpaceHelper.CMYKtoColor(cmyk));
                UpdateCMYK(!Sliding); //Color is being changed, let the SliderUpdate raise the change!
            }
        }
        public double cmyk_k {
            get {
                return cmyk.Black;
            }
            set {
                cmyk.Black = value;
                CurrentColor = ColorSpaceHelper.RGBtoHSB(ColorSpaceHelper.CMYKtoColor(cmyk));
                UpdateCMYK(!Sliding); //Color is being changed, let the SliderUpdate raise the change!
            }
        }

        // Color-min-Color-max DisplayProperties
        public Color cmyk_c_min {
            get {
                // Track endpoints for the CMYK sliders: one channel forced to 0.0 or 1.0 with the
                // other three kept.
                return ColorSpaceHelper.CMYKtoColor(new CMYK(0.0, cmyk.Magenta, cmyk.Yellow, cmyk.Black));
            }
        }
        public Color cmyk_c_max {
            get {
                return ColorSpaceHelper.CMYKtoColor(new CMYK(1.0, cmyk.Magenta, cmyk.Yellow, cmyk.Black));
            }
        }
        public Color cmyk_m_min {
            get {
                return ColorSpaceHelper.CMYKtoColor(new CMYK(cmyk.Cyan, 0.0, cmyk.Yellow, cmyk.Black));
            }
        }
        public Color cmyk_m_max {
            get {
                return ColorSpaceHelper.CMYKtoColor(new CMYK(cmyk.Cyan, 1.0, cmyk.Yellow, cmyk.Black));
            }
        }
        public Color cmyk_y_min {
            get {
                return ColorSpaceHelper.CMYKtoColor(new CMYK(cmyk.Cyan, cmyk.Magenta, 0.0, cmyk.Black));
            }
        }
        public Color cmyk_y_max {
            get {
                return ColorSpaceHelper.CMYKtoColor(new CMYK(cmyk.Cyan, cmyk.Magenta, 1.0, cmyk.Black));
            }
        }
        public Color cmyk_k_min {
            get {
                return ColorSpaceHelper.CMYKtoColor(new CMYK(cmyk.Cyan, cmyk.Magenta, cmyk.Yellow, 0.00));
            }
        }
        public Color cmyk_k_max {
            get {
                return ColorSpaceHelper.CMYKtoColor(new CMYK(cmyk.Cyan, cmyk.Magenta, cmyk.Yellow, 1.00));
            }
        }
        public string CurrentColorHex {
            // Built from CurrentColor plus Alpha, not from the per-model copies, so it always
            // shows the working color, even in hex mode where those copies are not refreshed.
            get {
                // is backed by HSB, not the current state!
                Color c = Color.FromArgb((byte)(Alpha * 255), (byte)ColorSpaceHelper.HSBtoRGB(CurrentColor).Red,
                                                              (byte)ColorSpaceHelper.HSBtoRGB(CurrentColor).Green,
                                                              (byte)ColorSpaceHelper.HSBtoRGB(CurrentColor).Blue);
                return c.ToString();
            }
            set {
                // The hex string is parsed twice: once to set the working color and once to read
                // its alpha channel. For example, an alpha byte of 128 gives 128/255 ≈ 0.502,
                // which the Alpha setter snaps back to exactly 128/255.
                CurrentColor = ColorSpaceHelper.RGBtoHSB(ColorSpaceHelper.HexToColor(value));
                Color c = ColorSpaceHelper.HexToColor(value);
                // The Alpha setter refreshes sliders only when alpha actually changes. The
                // explicit notification below keeps the hex text in step even when only the RGB
                // part changed.
                Alpha = (double)c.A / 255.0;

                // HEX should stay in ColorString
                OnPropertyChanged("CurrentColorHex");

                // While the eyedropper is picking, only the preview swatch is recolored; otherwise
                // the active model's sliders are rebuilt, and that also updates the selected
                // gradient stop and the output brush.
                if (EyeDropper.EyeDropperState == ColorEyeDropper.Mode.picking) {
                    EyeDropperSelection.Fill = new SolidColorBrush(c);
                }
                else {
                    // other Values!
                    UpdateCurrentModeSlider();
                }
            }
        }

        public string LastColorString {
            get {
                // Chooses the stored color that matches the current mode; RevertToLastColor uses
                // the same choice.
                return IsGradientMode ? LastGradientColorString : LastSolidColorString;
            }
        }

        public string LastSolidColorString {
            get {
                return _lastSolidColor.ToString();
            }
            set {
                // Setting either last-color string also notifies LastColorString, because
                // LastColorString depends on both values.
                _lastSolidColor = ColorSpaceHelper.HexToColor(value);
                OnPropertyChanged("LastSolidColorString");
                OnPropertyChanged("LastColorString");
            }
        }

        public string LastGradientColorString {
            get {
                return _lastGradientColor.ToString();
            }
            set {
                _lastGradientColor = ColorSpaceHelper.HexToColor(value);
                OnPropertyChanged("LastGradientColorString");
                OnPropertyChanged("LastColorString");
            }
        }

        // Common Control Update
        private void UpdateCommon(bool forceUpdate = false) {
            // Every colorspace update ends here. It refreshes the shared displays, copies the
            // color into the selected gradient stop and rebuilds the output brush, and only after
            // that decides whether to raise ApplyButtonClick.
            OnPropertyChanged("CurrentColorHex");

            OnPropertyChanged("Huepos");
            OnPropertyChanged("HueColor");

            UpdateDetailSliderCanvas();

            UpdateCurrentGradientStop();
            UpdateCurrentColorPickerBrush();

            // The event is raised when the caller forces it, or when no drag is in progress and a
            // user change is pending. The single | evaluates both operands.
            if ((!Sliding && HasColorPickerChanged) | forceUpdate) {
                RaiseColorChangedEvent();
            }
        }

        private void UpdateDetailSliderCanvas() {
            OnPropertyChanged("Xpos");
            OnPropertyChanged("Ypos");
        }
        private void UpdateFromSlider() {
            // Used by the Alpha and canvas setters. Its steps match UpdateCurrentModeSlider; in
            // hex mode both do nothing, so slider displays are not refreshed there.
            switch (colorModel) {
                case ColorModelEnum.hex:
                    // Do nothing, this isn't synced now for now ..the Empty thumb is only shown when hex is added
                    break;
                case ColorModelEnum.rgb:
                    rgb = ColorSpaceHelper.HSBtoRGB(CurrentColor);
                    UpdateRGB();
                    break;
                case ColorModelEnum.hsb:
                    hsb = CurrentColor;
                    UpdateHSB();
                    break;
                case ColorModelEnum.cmyk:
                    cmyk = ColorSpaceHelper.HSBtoCMYK(CurrentColor);
                    UpdateCMYK();
                    break;
                case ColorModelEnum.lab:
                    lab = ColorSpaceHelper.RGBtoLab(ColorSpaceHelper.HSBtoRGB(CurrentColor));
                    UpdateLAB();
                    break;
            }
        }
        /* Colorspace-Specific Update Calls for Sliders */
        private void UpdateHSB(bool forceUpdate = false) {
            // Notifies the values and track endpoints of the HSB sliders, then passes forceUpdate
            // on to UpdateCommon.
            OnPropertyChanged("hsb_h");
            OnPropertyChanged("hsb_s");
            OnPropertyChanged("hsb_b");
            OnPropertyChanged("hsb_b_min");
            OnPropertyChanged("hsb_b_max");
            OnPropertyChanged("hsb_s_min");
            OnPropertyChanged("hsb_s_max");
            UpdateCommon(forceUpdate);
        }
        private void UpdateRGB(bool forceUpdate = false) {
            OnPropertyChanged("rgb_r");
            OnPropertyChanged("rgb_g");
            OnPropertyChanged("rgb_b");
            OnPropertyChanged("rgb_r_min");
            OnPropertyChanged("rgb_r_max");
            OnPropertyChanged("rgb_g_min");
            OnPropertyChanged("rgb_g_max");
            OnPropertyChanged("rgb_b_min");
            OnPropertyChanged("rgb_b_max");
            UpdateCommon(forceUpdate);
        }
        private void UpdateCMYK(bool forceUpdate = false) {
            OnPropertyChanged("cmyk_c");
            OnPropertyChanged("cmyk_m");
            OnPropertyChanged("cmyk_y");
            OnPropertyChanged("cmyk_k");
            OnPropertyChanged("cmyk_c_min");
            OnPropertyChanged("cmyk_c_max");
            OnPropertyChanged("cmyk_m_min");
            OnPropertyChanged("cmyk_m_max");
            OnPropertyChanged("cmyk_y_min");
            OnPropertyChanged("cmyk_y_max");
            OnPropertyChanged("cmyk_k_min");
            OnPropertyChanged("cmyk_k_max");
            UpdateCommon(forceUpdate);
        }
        private void UpdateLAB(bool forceUpdate = false) {
            OnPropertyChanged("lab_l");
            OnPropertyChanged("lab_a");
            OnPropertyChanged("lab_b");
            OnPropertyChanged("lab_l_min");
            OnPropertyChanged("lab_l_max");
            OnPropertyChanged("lab_a_min");
            OnPropertyChanged("lab_a_max");
            OnPropertyChanged("lab_b_min");
            OnPropertyChanged("lab_b_max");
            UpdateCommon(forceUpdate);
        }
        private void UpdateCurrentModeSlider() {
            // Rebuilds the active model's copy from CurrentColor with forceUpdate false, so the
            // event fires only if a change is pending and no drag is running.
            switch (colorModel) {
                case ColorModelEnum.hex:
                    // Do nothing, this isn't synced now for now ..the Empty thumb is only shown when hex is added
                    break;
                case ColorModelEnum.hsb:
                    hsb = CurrentColor;
                    UpdateHSB(false);
                    break;
                case ColorModelEnum.cmyk:
                    cmyk = ColorSpaceHelper.HSBtoCMYK(CurrentColor);
                    UpdateCMYK(false);
                    break;
                case ColorModelEnum.rgb:
                    rgb = ColorSpaceHelper.HSBtoRGB(CurrentColor);
                    UpdateRGB(false);
                    break;
                case ColorModelEnum.lab:
                    lab = ColorSpaceHelper.RGBtoLab(ColorSpaceHelper.HSBtoRGB(CurrentColor));
                    UpdateLAB(false);
                    break;
            }
        }

        /* PickerStateButtons Actions */
        private void PickerMode_RGB(object sender, RoutedEventArgs e) {
            // The guard keeps a repeated click on the selected mode from re-running the full
            // ColorModel refresh.
            if (ColorModel != ColorModelEnum.rgb) {
                this.ColorModel = ColorModelEnum.rgb;
            }
        }

        private void PickerMode_HSB(object sender, RoutedEventArgs e) {
            if (ColorModel != ColorModelEnum.hsb) {
                this.ColorModel = ColorModelEnum.hsb;
            }
        }

        private void PickerMode_LAB(object sender, RoutedEventArgs e) {
            if (ColorModel != ColorModelEnum.lab) {
                this.ColorModel = ColorModelEnum.lab;
            }
        }

        private void PickerMode_CMYK(object sender, RoutedEventArgs e) {
            if (ColorModel != ColorModelEnum.cmyk) {
                this.ColorModel = ColorModelEnum.cmyk;
            }
        }

        private void PickerMode_HEX(object sender, RoutedEventArgs e) {
            if (ColorModel != ColorModelEnum.hex) {
                this.ColorModel = ColorModelEnum.hex;
            }
        }

        private void RevertToLastColor(object sender, RoutedEventArgs e) {
            // Going through CurrentColorHex restores alpha as well and refreshes every dependent
            // display.
            if (IsGradientMode) {
                CurrentColorHex = LastGradientColorString;
            }
            else {
                CurrentColorHex = LastSolidColorString;
            }
        }

        // Start color capture with small transition to non-raising-color-changed slider update mode
        private void OnDetailSliderCanvasMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
            // Capture comes first so that moves outside the canvas still arrive. Xpos and Ypos are
            // set before Sliding becomes true, so the click position is applied before later moves
            // are held back.
            DetailSliderCanvas.CaptureMouse();
            Xpos = e.GetPosition(DetailSliderCanvas).X;
            Ypos = e.GetPosition(DetailSliderCanvas).Y;
            HasColorPickerChanged = true;
            Sliding = true;
            e.Handled = true;
        }
        private void OnDetailSliderCanvasMouseLeftMouseUp(object sender, MouseButtonEventArgs e) {
            // Sliding is cleared before the checks, so a later non-drag update can raise the event
            // even when this handler returns early.
            DetailSliderCanvas.ReleaseMouseCapture();
            Sliding = false;
            if (!(sender is FrameworkElement)) {
                return;
            }
            if (!IsAllowGradientMode && IsGradientMode) return;
            RaiseColorChangedEvent();
            e.Handled = true;
        }
        private void OnDetailSliderCanvasMouseMove(object sender, MouseEventArgs e) {
            // Moves only count while the canvas holds capture, which means only between its own
            // mouse-down and mouse-up.
            if (DetailSliderCanvas.IsMouseCaptured) {
                Xpos = e.GetPosition(DetailSliderCanvas).X;
                Ypos = e.GetPosition(DetailSliderCanvas).Y;
            }
        }

        /// <summary>
        /// A bubbling routed event, so containers above the picker can handle it without
        /// subscribing to the picker directly.
        /// </summary>
        public static readonly RoutedEvent ApplyButtonClickEvent = EventManager.RegisterRoutedEvent(
            "ApplyButtonClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(BraverenColorPicker));

        public void RaiseColorChangedEvent() {
            // The flag is cleared before handlers run, so a handler that sets
            // HasColorPickerChanged again keeps its value.
            HasColorPickerChanged = false;
            this.RaiseEvent(new RoutedEventArgs(BraverenColorPicker.ApplyButtonClickEvent));
        }

        #region BraverenColorPicker
        private void Handle_LeftMouseButtonDown(object sender, MouseEventArgs e) {
            // Marking the press handled stops it from bubbling past the control.
            e.Handled = true;
        }
        #endregion //BraverenColorPicker



        public BraverenColorPicker() {
            // Must run before anything below, because the named elements used here, such as
            // GradientListBox and EyeDropper, are created by it.
            this.InitializeComponent();

            // Setting an arrow as the cursor on usercontrol level. Gets overridden by children if they change it
            this.Cursor = System.Windows.Input.Cursors.Arrow;

            // Set Default-Color
            SetCurrentColorPickerBrush(new SolidColorBrush(System.Windows.Media.Colors.Blue));
            // The default gradient has two stops and runs horizontally from (0,0) to (1,0).
            CurrentGradientBrush = new LinearGradientBrush(ColorSpaceHelper.HexToColor("FF0000FF"), ColorSpaceHelper.HexToColor("FFFFFFFF"), new Point(0, 0), new Point(1, 0));

            this.GradientListBox.SelectionChanged += new SelectionChangedEventHandler(GradientListBoxSelectionChanged);
            this.GradientListBox.ListBoxChanged += new RoutedEventHandler(OnGradientListBoxListBoxChanged);

            // The observable collection is filled from the brush's current stops, so both start
            // with the same GradientStop objects.
            CurrentGradientBrushStopsObservable = new ObservableCollection<GradientStop>(CurrentGradientBrush.GradientStops);
            CurrentGradientBrushStopsObservable.CollectionChanged += new NotifyCollectionChangedEventHandler(OnCurrentGradientBrushObsCollectionChanged);

            // Subscribes to eyedropper state and color so that picking can drive the hex value and
            // the Sliding flag.
            EyeDropper.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(OnEyeDropperPropertyChanged);
        }

        // ApplyButton-Control
        private bool _ShowApplyButton;
        /// <summary>
        /// Raises ShowApplyButton only on a real change.
        /// </summary>
        public bool ShowApplyButton {
            get {
                return _ShowApplyButton;
            }
            set {
                if (_ShowApplyButton != value) {
                    _ShowApplyButton = value;
                    OnPropertyChanged("ShowApplyButton");
                }
            }
        }

        /* Events */
        public event RoutedEventHandler ApplyButtonClick {
            // Adding or removing a handler goes through the routed event system, so handlers also
            // receive instances that bubble up from this element.
            add {
                this.AddHandler(BraverenColorPicker.ApplyButtonClickEvent, value);
            }
            remove {
                this.RemoveHandler(BraverenColorPicker.ApplyButtonClickEvent, value);
            }
        }



        /* UI-Event Handling */
        private void OnApplyButtonClick(object sender, RoutedEventArgs e) {
            // While the picker is in gradient mode, apply does nothing if gradients are not
            // allowed.
            if (!IsAllowGradientMode && IsGradientMode) return;

            RaiseColorChangedEvent();
            e.Handled = true;
        }
        private void OnGradientsButtonClick(object sender, RoutedEventArgs e) {
            // Does nothing if gradients are not allowed or gradient mode is already active.
            // Otherwise it enters gradient mode and raises the event once the brush is rebuilt.
            if (!IsAllowGradientMode) return;
            if (IsGradientMode) return;
            IsGradientMode = true;

            // set Default-Selection to first item
            if (GradientListBox != null && GradientListBox.Items != null) {
                // A first stop is selected only when nothing is selected yet, so the color editor
                // always has a stop to edit.
                if (GradientListBox.SelectedIndex == -1 && GradientListBox.Items.Count > 0) {
                    GradientListBox.SelectedIndex = 0;
                }
            }

            // Loads the selected stop's color into the editor before the output brush is rebuilt
            // as a gradient.
            this.UpdateCurrentColorFromSelectedGradientStop();
            UpdateCurrentColorPickerBrush();

            RaiseColorChangedEvent();

        }
        private void SolidButtonClick(object sender, RoutedEventArgs e) {
            // Does nothing if already in solid mode. Otherwise it restores the last solid color,
            // including alpha, and raises the change.
            if (!IsGradientMode) return;
            IsGradientMode = false;

            CurrentColorHex = LastSolidColorString;
            UpdateCurrentColorPickerBrush();
            RaiseColorChangedEvent();
        }

        /* Gradient Backend */
        private void GradientListBoxSelectionChanged(object sender, SelectionChangedEventArgs e) {
            // Selecting another stop loads its color into the editor. Through UpdateCommon, that
            // color is written back to the same stop.
            UpdateCurrentColorFromSelectedGradientStop();
        }

        private void OnGradientListBoxListBoxChanged(object sender, RoutedEventArgs e) {
            // Any edit reported by the list box marks a pending user change, so the next non-drag
            // update raises ApplyButtonClick.
            this.HasColorPickerChanged = true;
        }

        private void UpdateCurrentColorFromSelectedGradientStop() {
            // Returns when nothing is selected; the selected item is expected to be a
            // GradientStop.
            if (this.GradientListBox.SelectedItem == null) return;

            Color selectedGradientStopColor = (this.GradientListBox.SelectedItem as GradientStop).Color;

            // This updates the GradientStopColor aswell (see property CurrentColorHex 'set' for details)
            CurrentColorHex = selectedGradientStopColor.ToString();
        }

        /// <summary>
        /// Runs on every change to the stop collection. It rebuilds CurrentGradientBrush's stops in
        /// the observable collection's order. On an add, it also recolors the new stop from its
        /// nearest neighbours: it interpolates when stops exist on both sides and copies the
        /// neighbour's color when only one side has a stop.
        /// </summary>
        private void OnCurrentGradientBrushObsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e) {

            // if NewItems != null, the collection is a AddItemsInCollection! ..which must be handled specific
            bool addingNewStopInExistingGradient = true;
            double givenGradientStopOffset = double.NaN;
            // determine Left Item for interpolation
            double leftItemOffset1 = double.NaN;
            System.Windows.Media.Color leftItemColor1 = new System.Windows.Media.Color();
            double rightItemOffset1 = double.NaN;
            System.Windows.Media.Color rightItemColor1 = new System.Windows.Media.Color();

            bool hasLeftItem = false;
            bool hasRightItem = false;

            // check whether a GradientStopColor should be added to an existing Collection, or if its creating a new Gradient
            if (e.NewItems == null) {
                addingNewStopInExistingGradient = false;
            }
            else {
                // Get offset from New Item
                givenGradientStopOffset = (e.NewItems[0] as GradientStop).Offset;
                // A new stop whose offset is NaN ends the handler before the brush's stops are
                // cleared.
                if (double.IsNaN(givenGradientStopOffset)) return;
            }

            // clear & add Items, with new Order (and interpolation, when adding new item)
            CurrentGradientBrush.GradientStops.Clear();

            // On a reset or removal, NewItems is null, so the loop below only re-adds stops and
            // does not interpolate.
            if (CurrentGradientBrush != null &&
                CurrentGradientBrushStopsObservable != null &&
                CurrentGradientBrushStopsObservable.Count > 0) {
                // Every stop, including the new one, is added to the brush exactly once. Stops
                // with offsets equal to the new offset are not used as neighbours.
                foreach (GradientStop gradientStop in CurrentGradientBrushStopsObservable) {
                    // get leftmost / right stops offset for interpolate a new color (used later on)
                    if (addingNewStopInExistingGradient) {
                        // The left neighbour is the stop with the largest offset below the new
                        // offset; the right neighbour is the stop with the smallest offset above
                        // it.
                        if (gradientStop.Offset < givenGradientStopOffset) {
                            if (Double.IsNaN(leftItemOffset1) || gradientStop.Offset > leftItemOffset1) {
                                leftItemColor1 = gradientStop.Color;
                                leftItemOffset1 = gradientStop.Offset;
                                hasLeftItem = true;
                                CurrentGradientBrush.GradientStops.Add(gradientStop);
                                // This continue skips the Add at the end of the loop because the
                                // stop was just added here.
                                continue;
                            }
                        }
                        else if (gradientStop.Offset > givenGradientStopOffset) {
                            if (Double.IsNaN(rightItemOffset1) || gradientStop.Offset < rightItemOffset1) {
                                rightItemColor1 = gradientStop.Color;
                                rightItemOffset1 = gradientStop.Offset;
                                hasRightItem = true;
                            }
                        }
                    }
                    CurrentGradientBrush.GradientStops.Add(gradientStop);
                }
                if (addingNewStopInExistingGradient) {
                    // Handle Initializing
                    if (!hasLeftItem && !hasRightItem) {
                        // Thrown when no other stop lies on either side of the new offset, for
                        // example when the new stop is the only one, or when all stops share its
                        // offset.
                        throw new ArgumentNullException("null", "GradientStopCollection is empty");
                    }
                    else if (!hasLeftItem) {
                        // only Item right to this one.. (no interpolation, copy the color of the right sticker)
                        (e.NewItems[0] as GradientStop).Color = rightItemColor1;
                    }
                    else if (!hasRightItem) {
                        // only Item left to this one..(no interpolation, just straight copy the color of the left sticker)
                        (e.NewItems[0] as GradientStop).Color = leftItemColor1;
                    }
                    else {
                        // Stickers left and right exists - do the interpolation between these:
                        double deltaFirstStep = rightItemOffset1 - leftItemOffset1;
                        // For example, a left stop at 0.2 with red 0 and a right stop at 0.6 with
                        // red 200, plus a new stop at 0.3, give dIn = 0.1/0.4 = 0.25 and d = 0.75,
                        // so the new red is 0.75·0 + 0.25·200 = 50. Alpha, green and blue are
                        // mixed the same way and truncated to bytes.
                        double dIn = (givenGradientStopOffset - leftItemOffset1) / deltaFirstStep; // progress from 0.0 to 1.0
                        double d = Math.Abs(1.0 - dIn);

                        double pdA = d * leftItemColor1.A + dIn * rightItemColor1.A;

                        double pdR = d * leftItemColor1.R + dIn * rightItemColor1.R;
                        double pdG = d * leftItemColor1.G + dIn * rightItemColor1.G;
                        double pdB = d * leftItemColor1.B + dIn * rightItemColor1.B;

                        (e.NewItems[0] as GradientStop).Color = System.Windows.Media.Color.FromArgb((byte)pdA, (byte)pdR, (byte)pdG, (byte)pdB);
                    }
                }
            }
            // The output brush is rebuilt after every collection change, including a Clear.
            UpdateCurrentColorPickerBrush();
        }

        // Container for the currently edited brush 
        public LinearGradientBrush CurrentGradientBrush {
            get {
                return _currentGradientBrush;
            }
            set {
                // Replacing the brush also notifies PreviewGradientBrush, because that preview is
                // derived from this brush's stops.
                _currentGradientBrush = value;
                OnPropertyChanged("CurrentGradientBrush");

                // PreviewBrush will also be updated here, since the Angle is being Bind.
                OnPropertyChanged("PreviewGradientBrush");
            }
        }

        public LinearGradientBrush PreviewGradientBrush {
            get {
                // A new horizontal brush is built from the current stops on each read. It is
                // rotated by the negated GradientAngleProperty around its centre (0.5, 0.5); for
                // example, an angle of 90 rotates it by −90 degrees.
                LinearGradientBrush brush = new LinearGradientBrush(CurrentGradientBrush.GradientStops, new Point(0, 0), new Point(1, 0));
                RotateTransform rotateTransform = new RotateTransform(-GradientAngleProperty, 0.5, 0.5);
                brush.RelativeTransform = rotateTransform;
                return brush;
            }

        }

        // Container for the stops (used in UI)
        private ObservableCollection<GradientStop> _currentGradientBrushStopsObservable;
        public ObservableCollection<GradientStop> CurrentGradientBrushStopsObservable {
            get {
                return _currentGradientBrushStopsObservable;
            }
            set {
                // Assigning a new collection does not subscribe to it; callers attach
                // OnCurrentGradientBrushObsCollectionChanged themselves, as the constructor and
                // InitColorPickerGradientBrush do.
                _currentGradientBrushStopsObservable = value;
                UpdateAlphaSliderVisibility();
                OnPropertyChanged("CurrentGradientBrushStopsObservable");

                OnPropertyChanged("CurrentGradientBrush");
            }
        }

        // Solid/Gradients-Control
        private bool _isGradientMode;

        public bool IsGradientMode {
            get {
                return _isGradientMode;
            }
            set {
                // Switching mode re-evaluates alpha slider visibility and notifies both
                // IsGradientMode and IsSolidMode.
                _isGradientMode = value;
                UpdateAlphaSliderVisibility();
                OnPropertyChanged("IsGradientMode");
                OnPropertyChanged("IsSolidMode");
            }
        }

        public bool IsSolidMode
        {
            // Always the opposite of IsGradientMode, so it needs no storage of its own.
            get { return !IsGradientMode; }
        }

        /* Color-Initialization, DependencyProperty, WPF-Binding works with it, while ObservableProperty didn't */
        public Brush InitColorPickerBrush {
            get {
                return (Brush)this.GetValue(InitColorPickerBrushProperty);
            }
            set {
                this.SetValue(InitColorPickerBrushProperty, value);
            }
        }

        public static readonly DependencyProperty InitColorPickerBrushProperty = DependencyProperty.Register("InitColorPickerBrush",
                                                                                    typeof(Brush), typeof(BraverenColorPicker),
                                                                                        new FrameworkPropertyMetadata(null, OnInitColorPickerBrushChanged, OnInitColorPickerBrushCoerce));

        /// <summary>
        /// Initialization runs in this coerce callback rather than in the change callback, which is
        /// empty. It runs whenever WPF coerces a Brush value, and the value is returned unchanged.
        /// </summary>
        private static object OnInitColorPickerBrushCoerce(DependencyObject d, object newValue) {
            if (newValue is Brush) {
                ((BraverenColorPicker)d).OnInitColorPickerBrushChanged((Brush)newValue);
            }
            return newValue;
        }

        /// <summary>
        /// Left empty; OnInitColorPickerBrushCoerce does the work.
        /// </summary>
        private static void OnInitColorPickerBrushChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        }

        protected virtual void OnInitColorPickerBrushChanged(Brush newValue) {

            // Linear gradients switch the picker into gradient mode and solid brushes into solid
            // mode; any other brush type changes neither mode nor color.
            if (newValue is LinearGradientBrush) {
                InitColorPickerGradientBrush(newValue as LinearGradientBrush);
            }
            else if (newValue is SolidColorBrush) {
                InitColorPickerSolidBrush(newValue as SolidColorBrush);
            }

            // The output brush is rebuilt for whatever mode the branch above set.
            this.UpdateCurrentColorPickerBrush();


            // dont trigger changes when we put a brush in
            if (AllowInitToSetChanged) {
                // Clears the change flag raised by loading the brush, so the load itself does not
                // count as a user edit.
                HasColorPickerChanged = false;
            }
        }


        protected virtual void InitColorPickerGradientBrush(LinearGradientBrush brush) {
            if (brush == null) return;

            IsGradientMode = true;

            // The caller's stops are cloned, so later edits in the picker do not change the brush
            // that was passed in.
            GradientStopCollection gsc = brush.GradientStops.Clone();
            if (CurrentGradientBrushStopsObservable != null) {
                // Clear pre-Populated Gradient-Data
                CurrentGradientBrushStopsObservable.Clear();
                // Clear raises a Reset while the handler is still attached, so the handler runs
                // with NewItems null and empties the old brush's stops. Only after that is the
                // handler detached from the old collection.
                CurrentGradientBrushStopsObservable.CollectionChanged -= new NotifyCollectionChangedEventHandler(OnCurrentGradientBrushObsCollectionChanged);
            }

            CurrentGradientBrushStopsObservable = new ObservableCollection<GradientStop>(gsc);
            CurrentGradientBrushStopsObservable.CollectionChanged += new NotifyCollectionChangedEventHandler(OnCurrentGradientBrushObsCollectionChanged);

            // Built with angle 0; the displayed angle comes separately from GradientAngleProperty.
            CurrentGradientBrush = new LinearGradientBrush(gsc, (0));
            if (CurrentGradientBrush.GradientStops.Count > 0) {
                // For some Gradients not all rectangle areas are filled with color,
                //  so a manual selection of the first stop is recommended..Force color-update
                Color col = CurrentGradientBrush.GradientStops[0].Color;
                // The first stop becomes the working color and the remembered gradient color.
                // CurrentColorHex then also carries that stop's alpha and refreshes the sliders.
                CurrentColor = ColorSpaceHelper.RGBtoHSB(col);
                LastGradientColorString = col.ToString();
                CurrentColorHex = col.ToString();
            }
        }

        protected virtual void InitColorPickerSolidBrush(SolidColorBrush brush) {
            if (brush == null) return;

            // Solid mode is set before the color so that the following updates rebuild a solid
            // output brush.
            IsGradientMode = false;
            CurrentColor = ColorSpaceHelper.RGBtoHSB(brush.Color);
            LastSolidColorString = brush.Color.ToString();
            CurrentColorHex = brush.Color.ToString();
        }

        /* Initialize Gradient Angle */
        public double InitGradientAngle {
            get {
                return (double)this.GetValue(InitGradientAngleProperty);
            }
            set {
                this.SetValue(InitGradientAngleProperty, value);
            }
        }

        /// <summary>
        /// Like InitColorPickerBrush, this property does its work in the coerce callback.
        /// </summary>
        public static readonly DependencyProperty InitGradientAngleProperty = DependencyProperty.Register("InitGradientAngle",
                                                                                    typeof(double), typeof(BraverenColorPicker),
                                                                                        new FrameworkPropertyMetadata(0.0, OnInitGradientAngleChanged, OnInitGradientAngleCoerce));

        private static object OnInitGradientAngleCoerce(DependencyObject d, object newValue) {
            if (newValue is double) {
                ((BraverenColorPicker)d).OnInitGradientAngleChanged((double)newValue);
            }
            return newValue;
        }

        private static void OnInitGradientAngleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
        }

        protected virtual void OnInitGradientAngleChanged(double newValue) {
            // Assigning GradientAngleProperty refreshes the preview and the output brush.
            GradientAngleProperty = newValue;

            // dont trigger changes when we put a brush in
            if (AllowInitToSetChanged) {
                HasColorPickerChanged = false;
            }
        }

        /// <summary>
        /// Read-only from outside; only SetCurrentColorPickerBrush, through the private key, can
        /// replace the value.
        /// </summary>
        public Brush CurrentColorPickerBrush {
            get {
                return (Brush)this.GetValue(CurrentColorPickerBrushProperty);
            }
        }

        protected void SetCurrentColorPickerBrush(Brush value) {
            // Only this method can write the read-only property, because it alone uses the private
            // key.
            this.SetValue(CurrentColorPickerBrushPropertyKey, value);
        }

        private static readonly DependencyPropertyKey CurrentColorPickerBrushPropertyKey = DependencyProperty.RegisterReadOnly("CurrentColorPickerBrush",
                                                                                typeof(Brush), typeof(BraverenColorPicker), new FrameworkPropertyMetadata(null));
        public static readonly DependencyProperty CurrentColorPickerBrushProperty = CurrentColorPickerBrushPropertyKey.DependencyProperty;

        // Called when other Objects change and need a reflection
        private void UpdateCurrentGradientStop() {
            // Does nothing in solid mode or when no gradient list exists.
            if (!IsGradientMode) return;
            if (GradientListBox == null) return;

            // Writes the current hex color, including alpha, into the selected stop, so each
            // slider edit recolors that stop.
            if (GradientListBox.SelectedIndex != -1) {
                (GradientListBox.SelectedItem as GradientStop).Color = ColorSpaceHelper.HexToColor(CurrentColorHex);
            }
        }

        // Called when color is updated
        private void UpdateCurrentColorPickerBrush() {
            if (IsGradientMode) {
                UpdateCurrentColorPickerBrushToGradient();
            }
            else {
                UpdateCurrentColorPickerBrushToSolidColor();
            }
        }

        /// <summary>
        /// If the output brush is already a LinearGradientBrush, its stops are replaced with
        /// CurrentGradientBrush's stops. Otherwise, for example after solid mode, a new brush with
        /// angle 0 is installed.
        /// </summary>
        private void UpdateCurrentColorPickerBrushToGradient() {
            // Build Gradient from Stops
            if (CurrentColorPickerBrush is LinearGradientBrush) {
                (CurrentColorPickerBrush as LinearGradientBrush).GradientStops = CurrentGradientBrush.GradientStops;
            }
            else {
                Brush brush = new LinearGradientBrush(CurrentGradientBrush.GradientStops, 0);
                SetCurrentColorPickerBrush(brush);
            }
        }

        private void UpdateCurrentColorPickerBrushToSolidColor() {
            // Build Solid Color, with current calculated HSBA
            RGB colorRGB = ColorSpaceHelper.HSBtoRGB(CurrentColor);
            // Alpha is truncated to a byte, so an alpha of 0.5 would give 127; the Alpha setter
            // keeps values on exact 1/255 steps.
            Color colorHSB = Color.FromArgb((byte)(Alpha * 255), (byte)colorRGB.Red, (byte)colorRGB.Green, (byte)colorRGB.Blue);

            // An existing solid brush is recolored in place; any other brush is replaced through
            // the read-only key.
            if (CurrentColorPickerBrush is SolidColorBrush) {
                (CurrentColorPickerBrush as SolidColorBrush).Color = colorHSB;
            }
            else {
                System.Windows.Media.Brush brush = new SolidColorBrush(colorHSB);
                SetCurrentColorPickerBrush(brush);
            }
        }



        /* Initialize Gradient Angle */
        public double GradientAngleProperty {
            get {
                return _gradientAngleProperty;
            }
            set {
                // Every assignment refreshes the preview binding and the output brush, even if the
                // angle is unchanged.
                _gradientAngleProperty = value;
                OnPropertyChanged("GradientAngleProperty");

                // PreviewBrush will also be updated here, since the Angle is being bind.
                OnPropertyChanged("PreviewGradientBrush");

                UpdateCurrentColorPickerBrush();
            }
        }
        private double _gradientAngleProperty;

        /* Some UI-Validation */
        private void OnGradientAngleTextBoxKeyDown(object sender, KeyEventArgs e) {
            // Only Return commits the text. Before that, text that cannot be parsed as a double is
            // replaced with "0", so the binding always receives a number.
            if (e.Key == Key.Return) {
                TextBox tb = sender as TextBox;
                if (tb is null) return;
                double angle;
                if (!Double.TryParse(tb.Text, out angle)) {
                    tb.Text = "0";
                }
                BindingExpression b = tb.GetBindingExpression(TextBox.TextProperty);
                // Pushes the text to the bound source explicitly, so the angle applies as soon as
                // Return is pressed.
                if (b != null) b.UpdateSource();
            }
        }

        /// <summary>
        /// The canvas size is only known after load, so Xpos and Ypos are notified again to place
        /// the marker correctly.
        /// </summary>
        private void OnDetailSliderCanvasLoaded(object sender, RoutedEventArgs e) {
            this.UpdateDetailSliderCanvas();
        }
    }
}
