using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Diagnostics;
using System.Windows.Interop;



namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents {

    /// <summary>
    /// Interaktionslogik für FullScreenWindow.xaml
    /// </summary>
    public partial class FullScreenWindow : Window {

        /// <summary>
        /// OneWayToSource pushes this window's IsFullScreen, true by default, into IsFullScreen on
        /// the DataContext. It never reads that value back.
        /// </summary>
        public FullScreenWindow() {
            InitializeComponent();
            Loaded+=new RoutedEventHandler(FullScreenWindowLoaded);

            var b=new Binding { 
                Path=new PropertyPath("IsFullScreen"),
                Mode=BindingMode.OneWayToSource,
            };

            SetBinding(IsFullScreenProperty, b);
        }

        /// <summary>
        /// Screen.Bounds is in device pixels and MoveWindow takes pixels, so no conversion to WPF
        /// units is needed.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
        internal static extern bool MoveWindow(IntPtr hwnd,
          int x, int y, int width, int height, bool repaint);

        /// <summary>
        /// Runs on Loaded, when this window already has its HWND. With a single screen the window
        /// stays where it opened.
        /// </summary>
        void FullScreenWindowLoaded(object sender, RoutedEventArgs e) {

            var screens=System.Windows.Forms.Screen.AllScreens;
            System.Windows.Forms.Screen screen=null;
            // if we only have one screen then we do not need to do anything
            if (screens.Length<=1)
                return;

            System.IntPtr handle;

            // This is the application's main window, not this one. The other modes are decided
            // relative to the screen it is on.
            using (System.Diagnostics.Process current=System.Diagnostics.Process.GetCurrentProcess()) {
                handle=current.MainWindowHandle;
            }

            var preview_settings=Braveren.AppFramework.PublicInterface.Get<Braveren.NGStudio.Api.IPreviewSettings>();
            if (preview_settings==null) {
                return;
            }
            Braveren.NGStudio.Api.ShowVideoPreviewMode mode=preview_settings.GetVideoPreviewMode();

            // on a dual screen system, just stay where you are!!!
            if (mode==Braveren.NGStudio.Api.ShowVideoPreviewMode.SameAsApp) {
                screen=System.Windows.Forms.Screen.FromHandle(handle);
            } else

                if ((screens.Length==2)
                    // on a dual screen system, just switch screen
                    && (mode==Braveren.NGStudio.Api.ShowVideoPreviewMode.OtherThanApp)) {
                    screen=System.Windows.Forms.Screen.FromHandle(handle);
                    if (screens[0].DeviceName==screen.DeviceName) {
                        screen=screens[1];
                    } else {
                        screen=screens[0];
                    }
                } else {

                    // user may not choose a screen that does not exist
                    int screen_dist=0;
                    // SecondMonitor to FourthMonitor mean the 1st to 3rd non-primary screen in AllScreens
                    // order. Any other mode keeps 0, which means the primary screen. Too few
                    // screens leaves the window where it is.
                    switch (mode) {
                        case Braveren.NGStudio.Api.ShowVideoPreviewMode.SecondMonitor:
                            screen_dist=1;
                            if (screens.Length<2)
                                return;
                            break;
                        case Braveren.NGStudio.Api.ShowVideoPreviewMode.ThirdMonitor:
                            screen_dist=2;
                            if (screens.Length<3)
                                return;
                            break;
                        case Braveren.NGStudio.Api.ShowVideoPreviewMode.FourthMonitor:
                            screen_dist=3;
                            if (screens.Length<4)
                                return;
                            break;
                    }


                    int i=0;
                    int nonpri_count=1;

                    // The primary screen is neither counted nor chosen when a distance is set. For
                    // example, with [A, primary B, C] and ThirdMonitor (distance 2), A counts as 1, B
                    // is skipped and C matches as 2.
                    for (; i<screens.Length; i++) {
                        if (screens[i].Primary) {
                            // if we want to move to primary screen then go to the primary screen                    
                            if (screen_dist!=0)
                                continue;

                            screen=screens[i];
                            break;
                        }

                        if (nonpri_count==screen_dist) {
                            screen=screens[i];
                            break;
                        }

                        nonpri_count++;
                    }
                }
            // nothing to do
            if (screen==null)
                return;

            var win=new System.Windows.Interop.WindowInteropHelper(this);
            var hwnd=win.Handle;
            // Covers the whole screen Bounds, including the taskbar area, rather than the working
            // area.
            MoveWindow(hwnd, screen.Bounds.Left, screen.Bounds.Top, screen.Bounds.Width, screen.Bounds.Height, true);
        }

        void FullScreenWin_KeyDown(object sender, KeyEventArgs e) {
            if (e.Key==Key.Escape)
                Close();
        }

        public bool IsFullScreen {
            get { return (bool)GetValue(FullScreenWindow.IsFullScreenProperty); }
            set { SetValue(FullScreenWindow.IsFullScreenProperty, value); }
        }

        public static readonly DependencyProperty IsFullScreenProperty =
                               DependencyProperty.Register("IsFullScreen", typeof(bool), typeof(FullScreenWindow), new UIPropertyMetadata(true));
    }
}
