/*
 * Runs a single shared window that hosts an info and player view. All EnsureVisible overloads end
 * in one method, which either reuses an open window or builds a new one: an InfoPlayerModel is
 * made from the context model and initialized, then wrapped in an InfoPlayerView and placed in a
 * new window with the given or main window as owner. The model, view and window are held in static
 * fields, so only one window exists at a time. The constructor needs _model to be set already,
 * because it subscribes to the model's PropertyChanged. On close, the window bounds are saved, the
 * view and model are shut down, and all three fields are cleared.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Globalization;
using System.ComponentModel;
using System.Windows.Controls;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// Interaction logic for InfoPlayerWindow.xaml
    /// </summary>

    public partial class InfoPlayerWindow : CustomWindowBase
    {
        // member variables
        private static InfoPlayerView _view;
        private static InfoPlayerModel _model;
        private static InfoPlayerWindow _instance;
        Point _dragStartPosition = new Point();
        Size _newSize = Size.Empty;
        bool _resizeAdjustPosition = false;
        /// <summary>
        /// Lower bound for the initial preview size, used on a first run when no saved bounds
        /// exist.
        /// </summary>
        private static int _initPreviewMaxSize = 600;

        private InfoPlayerWindow()
        {
            InitializeComponent();
            _model.PropertyChanged += OnModelPropertyChanged;
            PreviewMouseLeftButtonDown += OnLeftButtonDown;
        }

        /// <summary>
        /// This is the tunnelling preview event, so the press position relative to this window is
        /// recorded even when a child element handles the click.
        /// </summary>
        private void OnLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            _dragStartPosition = e.GetPosition(this);
        }
        
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        public static InfoPlayerWindow EnsureVisible(IModel contextModel, InfoPlayerMode mode)
        {
            return EnsureVisible(contextModel, mode, System.Windows.Application.Current.MainWindow);
        }

        public static InfoPlayerWindow EnsureVisible(IModel contextModel, InfoPlayerMode mode, Window owner)
        {
            return EnsureVisible(contextModel, mode, owner, false);
        }

        /// <summary>
        /// With modalDlg set, any open window is closed first so that a fresh modal one is built.
        /// Otherwise an open window is activated and reused, and playback starts if the mode asks
        /// for the player.
        /// </summary>
        public static InfoPlayerWindow EnsureVisible(IModel contextModel, InfoPlayerMode mode, Window owner, bool modalDlg)
        {
            DebugLog.Traceln(0x28a, 0, "EnsureVisible started", new object[0]);
            if (modalDlg && (_instance != null))
            {
                _instance.Close();
                _instance = null;
            }
            if (_instance != null)
            {
                DebugLog.Traceln(0x28a, 0, "_instance is not null", new object[0]);
                _instance.Activate();
                if ((mode == InfoPlayerMode.InfoAndPlayerAsPlayer) || (mode == InfoPlayerMode.InfoAndPlayerAsFullScreenPlayer))
                {
                    _view.StartPlaying();
                }
                return _instance;
            }
            // The model is built from whichever interface the context model implements. A media
            // library model takes precedence over a navigation model.
            IMediaLibraryModel libraryModel = contextModel as IMediaLibraryModel;
            if (libraryModel != null)
            {
                DebugLog.Traceln(0x28a, 0, "libModel created", new object[0]);
                _model = new InfoPlayerModel(libraryModel, mode);
            }
            else
            {
                IContextNavigationModel navigationModel = contextModel as IContextNavigationModel;
                if (navigationModel != null)
                {
                    _model = new InfoPlayerModel(navigationModel, mode);
                }
            }
            DebugLog.Traceln(0x28a, 0, "Initialize _model", new object[0]);
            _model.Initialize(new MVCInfo());
            using (new GBMess(DebugUser.Perf.Misc.OpenEditor, "Create InfoPlayerView"))
            {
                _view = new InfoPlayerView(_model);
            }
            DebugLog.Traceln(0x28a, 0, "Initialize _view", new object[0]);
            _view.Initialize(new MVCInfo());
            DebugLog.Traceln(0x28a, 0, "Initialize _instance", new object[0]);
            _instance = new InfoPlayerWindow();
            _instance.Owner = (owner != null) ? owner : System.Windows.Application.Current.MainWindow;
            _instance.SizeToContent = SizeToContent.Manual;
            _instance.Content = _view;
            // If no saved bounds exist, the view is flagged as a first run. This later lets the
            // PreviewScaling change fix the window size.
            bool boundsRestored = true;
            if (!WindowSettings.RestoreWindowBounds(_instance, "InfoPlayerWindow", false))
            {
                boundsRestored = false;
                _view.FirstRun = true;
            }
            GBMess gMess = new GBMess(DebugUser.Perf.Misc.OpenEditor, "Show InfoPlayerWindow");
            GBMess.DisposeOnIdle(gMess);
            // ShowDialog blocks until the dialog closes, so the modal path returns null rather
            // than a window.
            if (modalDlg)
            {
                DebugLog.Traceln(0x28a, 0, "Show preview window modal", new object[0]);
                _instance.ShowDialog();
                _instance = null;
                return _instance;
            }
            DebugLog.Traceln(0x28a, 0, "Show preview window", new object[0]);
            _instance.Show();
            // The initial preview max size becomes the larger of MinWidth and 600. For example,
            // MinWidth 400 gives 600, and MinWidth 800 gives 800.
            if (!boundsRestored)
            {
                if (_instance.MinWidth < _initPreviewMaxSize)
                {
                    _model.InitPreviewMaxSize = _initPreviewMaxSize;
                    return _instance;
                }
                _model.InitPreviewMaxSize = _instance.MinWidth;
            }
            return _instance;
        }

        public static void HideWindow()
        {
            if (_instance != null)
            {
                _instance.Close();
            }
        }

        public static bool IsWindowVisible
        {
            get
            {
                if (_instance == null)
                {
                    return false;
                }
                return _instance.IsVisible;
            }
        }

        public static void SwitchToInfo()
        {
            if (IsWindowVisible)
            {
                _view.SwitchPane(InfoPlayerPane.Info, false);
            }
        }

        /// <summary>
        /// Acts only once after a PreviewScaling change. If the new size overflows the right or
        /// bottom edge of the work area, the window is pulled back inside: with a right edge of
        /// 1920, Left 1500 and width 600, Left becomes 1320. A window that already starts past an
        /// edge is left alone on that axis.
        /// </summary>
        void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            if (_resizeAdjustPosition)
            {
                _newSize = e.NewSize;
                if (Left <= SystemParameters.WorkArea.Right)
                {
                    if ((Left + _newSize.Width) > SystemParameters.WorkArea.Right)
                    {
                        Left = SystemParameters.WorkArea.Right - _newSize.Width;
                    }
                }
                if (Top <= SystemParameters.WorkArea.Bottom)
                {
                    if ((Top + _newSize.Height) > SystemParameters.WorkArea.Bottom)
                    {
                        Top = SystemParameters.WorkArea.Bottom - _newSize.Height;
                    }
                }
                _resizeAdjustPosition = false;
            }
        }

        /// <summary>
        /// Bounds are saved under the same key used to restore them. The owner is then activated so
        /// that focus returns to it.
        /// </summary>
        private void OnClosing(object sender, CancelEventArgs e)
        {
            WindowSettings.SaveWindowBounds(this, "InfoPlayerWindow", false);
            if (_instance != null)
            {
                _instance.Owner.Activate();
            }
        }

        /// <summary>
        /// Clearing the static fields makes the next EnsureVisible call build a fresh model, view
        /// and window.
        /// </summary>
        private void OnClosed(object sender, EventArgs e)
        {
            _view.Shutdown();
            _model.Shutdown();
            _view = null;
            _model = null;
            _instance = null;
        }

        /// <summary>
        /// On a PreviewScaling change, the window sizes itself to its content and the next resize
        /// is clamped to the work area. On a first run, the fitted size is then fixed as a manual
        /// size, the player dimensions are reset, and the initial preview max size is set to zero.
        /// </summary>
        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PreviewScaling")
            {
                _resizeAdjustPosition = true;
                SizeToContent = SizeToContent.WidthAndHeight;
                if ((_view != null) && _view.FirstRun)
                {
                    double actualWidth = ActualWidth;
                    double actualHeight = ActualHeight;
                    SizeToContent = SizeToContent.Manual;
                    Width = actualWidth;
                    Height = actualHeight;
                    _view.ResetPlayerDimensions();
                    _model.InitPreviewMaxSize = 0.0;
                }
            }
        }
    }

    /// <summary>
    /// Adds a fixed border to a bound double: 300 with a border of 20 gives 320. The value must be
    /// a boxed double, and ConvertBack throws, so only one-way conversion works.
    /// </summary>
    class MinWidthConverter : IValueConverter
    {
        private readonly double _additionalBorder;

        public MinWidthConverter(double additionalBorder)
        {
            _additionalBorder = additionalBorder;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return (double)value + _additionalBorder;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
