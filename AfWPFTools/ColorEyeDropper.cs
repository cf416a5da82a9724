using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// A button that picks a colour from the screen: pressing it starts picking, dragging samples
    /// the pixel under the cursor into CurrentColor, and releasing the mouse takes that colour
    /// (EyeDropperState goes to picked, then back to disabled). Losing the mouse capture cancels.
    /// </summary>
    public class ColorEyeDropper : Button, INotifyPropertyChanged
    {
        public enum Mode
        {
            disabled,
            picking,
            picked
        }

        public enum MouseStateEnum
        {
            mouseUp,
            mouseDown
        }

        private Mode _eyeDropperState = Mode.disabled;
        private MouseStateEnum _mouseState = MouseStateEnum.mouseUp;
        private Color _currentColor = Colors.Transparent;

        public event PropertyChangedEventHandler PropertyChanged;

        public ColorEyeDropper()
        {
            ClickMode = ClickMode.Press;
        }

        public Mode EyeDropperState
        {
            get { return _eyeDropperState; }
            private set
            {
                if (_eyeDropperState != value)
                {
                    _eyeDropperState = value;
                    OnPropertyChanged("EyeDropperState");
                }
            }
        }

        public MouseStateEnum MouseState
        {
            get { return _mouseState; }
            private set
            {
                if (_mouseState != value)
                {
                    _mouseState = value;
                    OnPropertyChanged("MouseState");
                }
            }
        }

        public Color CurrentColor
        {
            get { return _currentColor; }
            private set
            {
                if (_currentColor != value)
                {
                    _currentColor = value;
                    OnPropertyChanged("CurrentColor");
                }
            }
        }

        protected override void OnClick()
        {
            base.OnClick();
            MouseState = MouseStateEnum.mouseDown;
            EyeDropperState = Mode.picking;
            Mouse.Capture(this);
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (EyeDropperState == Mode.picking)
            {
                CurrentColor = ColorAt(PointToScreen(e.GetPosition(this)));
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            if (EyeDropperState == Mode.picking)
            {
                Color picked = ColorAt(PointToScreen(e.GetPosition(this)));
                MouseState = MouseStateEnum.mouseUp;
                CurrentColor = picked;
                EyeDropperState = Mode.picked;
                EyeDropperState = Mode.disabled;
                ReleaseMouseCapture();
                e.Handled = true;
                return;
            }
            base.OnMouseLeftButtonUp(e);
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            if (EyeDropperState == Mode.picking)
            {
                MouseState = MouseStateEnum.mouseUp;
                EyeDropperState = Mode.disabled;
            }
        }

        private static Color ColorAt(Point screenPoint)
        {
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(1, 1))
            {
                using (System.Drawing.Graphics graphics = System.Drawing.Graphics.FromImage(bitmap))
                {
                    graphics.CopyFromScreen((int)screenPoint.X, (int)screenPoint.Y, 0, 0, new System.Drawing.Size(1, 1));
                }
                System.Drawing.Color pixel = bitmap.GetPixel(0, 0);
                return Color.FromArgb(255, pixel.R, pixel.G, pixel.B);
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
