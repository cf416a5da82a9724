using System;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using System.Globalization;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework.WPF.Controls.AudioControls;


namespace Braveren.NGStudio.EditorComponents.Util
{
        /// <summary>
        /// Converter between the CbCr structure embedded in whitebalance property value and the CbCr X/Y position on a circle graph.
        /// </summary>
        [ValueConversion(typeof(WhiteBalanceValue_CBCR), typeof(Point))]
        class WhiteBalanceCBCRToPointConverter : IValueConverter
        {
            /// <summary>
            /// Static field initializers run before this body, so vmin and vmax are already set
            /// here. With -0.25 and 0.25: shift = 0.25 and map = 0.5. Later edits to vmin or vmax
            /// do not update shift or map.
            /// </summary>
            static WhiteBalanceCBCRToPointConverter()
            {
                double CONTROL_MIN = 0;
                double CONTROL_MAX = 1;
                shift = CONTROL_MIN - vmin;
                map = (vmax - vmin) / (CONTROL_MAX - CONTROL_MIN);
            }
            #region IValueConverter Members

            public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var cbcr = value as WhiteBalanceValue_CBCR;
                if (cbcr == null)
                    return new Point(0, 0);

                // Maps CB and CR in [-0.25, 0.25] to [0, 1]. For example, CB -0.25 gives 0, CB 0
                // gives 0.5, and CB 0.25 gives 1. A null or non-CBCR value gives (0,0).
                return new Point((cbcr.CB + shift) / map, (cbcr.CR + shift) / map);
            }

            public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
            {
                var pt = ((Point)value);
                // Inverse of Convert: X 0.5 gives 0.5 * 0.5 - 0.25 = 0. The value must be a boxed
                // Point.
                return new WhiteBalanceValue_CBCR(pt.X * map - shift, pt.Y * map - shift);
            }
            #endregion
            static double shift = 1.0;
            static double map = 2.0;
            public static double vmin = -0.25;
            public static double vmax = 0.25;
        }

    /// <summary>
    /// Base class of value container for White Balance value controls.
    /// </summary>
    public class WhiteBalanceValue_CBCR
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public WhiteBalanceValue_CBCR(double cb, double cr)
        {
            // Clamped to [-1, 1], which is wider than the ±0.25 range the graph shows.
            _cb = Math.Max(-1, Math.Min(1, cb));
            _cr = Math.Max(-1, Math.Min(1, cr));
        }

        /// <summary>
        /// The Cb component.
        /// </summary>
        public double CB { get { return _cb; } }
        private double _cb;

        /// <summary>
        /// The Cr component.
        /// </summary>
        public double CR { get { return _cr; } }
        private double _cr;
    }

    /// <summary>
    /// Base class of value container for White Balance value controls.
    /// </summary>
    public class WhiteBalanceValue : INotifyPropertyChanged
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public WhiteBalanceValue(double cb, double cr, double rot)
        {
            // Rotation is stored as given, without clamping.
            _cbcr = new WhiteBalanceValue_CBCR(cb, cr);
            _rot = rot;
        }
        /// <summary>
        /// The Cb component.
        /// </summary>
        public double CB { get { return _cbcr.CB; } }

        /// <summary>
        /// The Cr component.
        /// </summary>
        public double CR { get { return _cbcr.CR; } }

        /// <summary>
        /// The rotate value.
        /// </summary>
        public double Rotation { 
            get { return _rot; }
            set
            {
                if (_rot != value)
                {
                    _rot = value;
                    OnPropertyChanged("Rotation");
                }
            }
        }

                /// <summary>
        /// The Cb and Cr components.
        /// </summary>
        public WhiteBalanceValue_CBCR CBCR { 
            get { return _cbcr; }
            set { 
                // A null value is ignored. An instance with equal CB and CR is not stored and
                // raises no change.
                if (value != null) {
                    if(_cbcr.CR != value.CR || _cbcr.CB != value.CB)
                    {
                        _cbcr = value;
                        OnPropertyChanged("CBCR");
                    }
                }
            } 
        }

        #region INotifyPropertyChanged Members

        /// <summary>
        /// Property changed event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propname)
        {
            // Copied to a local so a handler removed between the null check and the call cannot
            // cause a null invoke.
            var temp = PropertyChanged;
            if (temp != null)
            {
                temp(this, new PropertyChangedEventArgs(propname));
            }
        }

        #endregion

        private double _rot;
        private WhiteBalanceValue_CBCR _cbcr;

    }

    /// <summary>
    /// WPF control to graphically manipulate CbCr values and Rotation values of a 2-way RGF scale. The CbCr is displayed in
    /// a circular control similar to the Mini SurroundMixer control that is standard in the shell. Rotation is handled via
    /// a separate slider.
    /// </summary>
    public partial class WhiteBalanceControl : UserControl 
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public WhiteBalanceControl()
        {
            this.InitializeComponent();
            // _background is static, so the bitmap is built by the first instance and shared by
            // all later ones.
            if(_background == null)
            CreateBackGround();
            if (_background != null)
                Balance.Background = _background;

            this.EyeDropper.PropertyChanged += OnEyeDropperPropertyChanged;
        }

        /// <summary>
        /// Create the background image for the CbCr control.
        /// </summary>
        private void CreateBackGround()
        {
            // 100x100 BGRA image, 40000 bytes. Rows step Cr (s) and columns step Cb (t) from vmin
            // to vmax in steps of 0.5 / 100 = 0.005.
            int resolution = 100;
            byte[] pixels = new byte[resolution * resolution * 4];
            uint pix = 0;

            RGB rgb = new RGB(255, 255, 255);
            YUV yuv = ColorSpaceHelper.RGBtoYUV(rgb);
            YUV yuvNorm = new YUV();
            double newmax = WhiteBalanceCBCRToPointConverter.vmax;
            double newmin = WhiteBalanceCBCRToPointConverter.vmin;
            var cbcrstep =  (newmax - newmin) / resolution;
            for (double s = newmin; s < newmax; s += cbcrstep)
            {
                for (double t = newmin; t < newmax; t += cbcrstep)
                {
                    // The offset is scaled by the luma of white, matching the per-luma scaling the
                    // eyedropper reverses.
                    yuvNorm.U = yuv.U + (t * yuv.Y);
                    yuvNorm.V = yuv.V + (s * yuv.Y);
                    yuvNorm.Y = yuv.Y;
                    rgb = ColorSpaceHelper.YUVtoRGB(yuvNorm);
                    // Byte order follows Bgra32: blue, green, red, then alpha 255 for an opaque
                    // pixel.
                    pixels[pix] = (byte)rgb.Blue; pix++;
                    pixels[pix] = (byte)rgb.Green; pix++;
                    pixels[pix] = (byte)rgb.Red; pix++;
                    pixels[pix] = 255; pix++;
                }
            }

            WriteableBitmap wb = new WriteableBitmap(resolution, resolution, 96.0, 96.0, PixelFormats.Bgra32, null);
            // Stride is resolution * 4 = 400 bytes per row.
            wb.WritePixels(new Int32Rect(0, 0, resolution, resolution), pixels, resolution * 4, 0);
            _background = new ImageBrush(wb);
        }

        /// <summary>
        /// Inspecter notification, bound to the graph for double clicks. resets to 0,0
        /// </summary>
        void OnBalanceDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var val = this.DataContext as WhiteBalanceValueProperty;
            if (val == null)
                return;
            // The CBCR setter raises a change only if the value was not already (0,0).
            val.Value.CBCR = new WhiteBalanceValue_CBCR(0, 0);
        }

        private void OnEyeDropperPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var val = DataContext as WhiteBalanceValueProperty;
            var edd = sender as ColorEyeDropper;
            // Acts only once the eyedropper reports Picked. Its other property changes are
            // ignored.
            if (val == null || edd == null || edd.EyeDropperState != ColorEyeDropper.Mode.picked)
                return;
            var rgb = new RGB(edd.CurrentColor.R, edd.CurrentColor.G, edd.CurrentColor.B);
            var yuv = ColorSpaceHelper.RGBtoYUV(rgb);
            double cb = 0.0;
            double cr = 0.0;
            // A picked colour with zero luma resets to (0,0) rather than dividing by zero.
            if (yuv.Y != 0)
            {
                // The current correction is first removed from the picked colour. The remaining
                // chroma per unit of luma is then negated so that colour becomes neutral. Example:
                // Y 0.5, U 0.05, CB 0 gives cb = -0.1.
                var newYuv = new YUV(yuv.Y, yuv.U - (val.Value.CB * yuv.Y), yuv.V - (val.Value.CR * yuv.Y));
                cb = -(newYuv.U / newYuv.Y);
                // Clamped to the graph range, vmin to vmax.
                cb = cb < WhiteBalanceCBCRToPointConverter.vmin ? WhiteBalanceCBCRToPointConverter.vmin : cb > WhiteBalanceCBCRToPointConverter.vmax ? WhiteBalanceCBCRToPointConverter.vmax : cb;
                cr = -(newYuv.V / newYuv.Y);
                cr = cr < WhiteBalanceCBCRToPointConverter.vmin ? WhiteBalanceCBCRToPointConverter.vmin : cr > WhiteBalanceCBCRToPointConverter.vmax ? WhiteBalanceCBCRToPointConverter.vmax : cr;
            }

            val.Value.CBCR = new WhiteBalanceValue_CBCR(cb, cr);
        }

        /// <summary>
        /// Background image brush.
        /// </summary>
        private static ImageBrush _background;
    }

    /// <summary>
    /// Container class for wb values to allow a custom ValueProperty for RGBFScaleControl.
    /// </summary>
    public class WhiteBalanceValueProperty : ValueProperty<WhiteBalanceValue>
    {
        /// <summary>
        /// Equality property for custom white-balance control values.
        /// </summary>
        protected override bool Equal(WhiteBalanceValue v1, WhiteBalanceValue v2)
        {
            // Two nulls compare equal. Exactly one null compares unequal.
            if (v1 == null && v2 == null) // handles Legacy initialization edge case. 
                return true;
            if (v1 == null || v2 == null) // handles Legacy initialization edge case.
                return false;

            // Compares component values, not instances, so a fresh CBCR with the same numbers
            // counts as equal.
            return v1.CB == v2.CB && v1.CR == v2.CR && v1.Rotation == v2.Rotation;
        }

        /// <summary>
        /// Constructor.
        /// </summary>
        public WhiteBalanceValueProperty(string id, string name, string hint, WhiteBalanceValue value)
        {
            CustomizedControlType = "WhiteBalance";
            Name = name;
            Hint = hint;
            ID = id;
            Value = value;
            // The value must be non-null. Only this instance is subscribed.
            Value.PropertyChanged += OnValueChanged;
        }

        /// <summary>
        /// Forwards changes of the current value as a change of this property.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void OnValueChanged(object sender, PropertyChangedEventArgs e)
        {
            // Events from an instance that is no longer Value are dropped.
            if (sender == Value)
            {
                OnChange(this, e.PropertyName);
            }
        }
    }
}
