/*
 * Attaches a message hook to a WPF window's Win32 handle and takes the window out of the maximized
 * state. The window is re-centered within the bounds of the screen it is on. Bounds are cached
 * from each WM_GETMINMAXINFO message. The hook is removed and references are dropped when the
 * window unloads.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using System.Runtime.InteropServices;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.ElromexTools
{
    public class Win7AeroSnap
    {
        private const int SW_RESTORE = 9;
        private const int WM_GETMINMAXINFO = 0x24;

        private Rect scrBounds;
        private HwndSource _hwndSource;
        private Window _wnd;

        public Win7AeroSnap( Window wnd )
        {
            if ( wnd == null )
                throw new ArgumentNullException( "wnd null" );

            _wnd = wnd;
            _wnd.Unloaded += new RoutedEventHandler( wnd_Unloaded );

            // The window must already have a presentation source, i.e. be shown; otherwise the
            // constructor throws InvalidOperationException.
            _hwndSource = PresentationSource.FromVisual( _wnd ) as HwndSource;
            if ( _hwndSource == null )
                throw new InvalidOperationException( "hwnd source" );

            _hwndSource.AddHook( new HwndSourceHook( WndProc ) );
        }

        private void wnd_Unloaded( object sender, RoutedEventArgs e )
        {
            _wnd.Unloaded -= new RoutedEventHandler( wnd_Unloaded );

            // A new delegate over the same method and target compares equal, so this removes the
            // hook added in the constructor.
            _hwndSource.RemoveHook( new HwndSourceHook( WndProc ) );

            _hwndSource = null;
            _wnd = null;
        }
        
        private IntPtr WndProc( IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled )
        {
            // Runs on any message while maximized. With bounds 0 to 1920 wide and a bottom edge at
            // 1080, an 800-wide, 600-high window gets Left 560 and Top 240.
            if ( _wnd.WindowState == WindowState.Maximized )
            {
                _wnd.WindowState = WindowState.Normal;

                double w = Double.IsNaN( _wnd.Width ) ? _wnd.ActualWidth : _wnd.Width;
                _wnd.Left = scrBounds.BottomLeft.X + ( scrBounds.BottomRight.X - scrBounds.BottomLeft.X - w ) / 2;
                _wnd.Top = ( scrBounds.BottomRight.Y - _wnd.ActualHeight ) / 2;
            }

            if ( msg == WM_GETMINMAXINFO )
            {
                Screen scr = Screen.FromHandle( hwnd );
                scrBounds = scr.Bounds;
            }
            // handled is left false, so every message still reaches normal processing.
            return IntPtr.Zero;
        }

        [DllImport( "user32.dll" )]
        static extern bool ShowWindow( IntPtr hWnd, int nCmdShow );
    }
}
