using System;
using System.Globalization;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// Window utility class used by dialogs to restore a window's state between invocations.
	/// Generally the flow is to create settings, register for the accelerator notifier and save 
	/// settings only when we're closed via the accelerator.
	/// </summary>
	public class WindowSettings
	{
		private static ISettings _settings = null;

		/// <summary>
		/// Sets up the settings tree by using the monitor name the main window was detected on
		/// </summary>
		private static void DetectMainWindow(ref string settingsPath)
		{
			Screen mainScreen = Screen.FromVisual(Application.Current.MainWindow);

			if ( mainScreen != null )
			{
				// Keys are stored per monitor of the main window; backslashes in the device name
				// become underscores.
				settingsPath = String.Format( "{0}_{1}", settingsPath, mainScreen.DeviceName );
				settingsPath = settingsPath.Replace("\\", "_");
			}
		}

		public static bool SettingsExist( string settingsPath )
		{
			// An empty stored string, as written by ClearWindowSettings, counts as no settings.
			string restoreString = Settings.ReadSettingString( settingsPath,
															   "WindowBounds", "" );
			if ( restoreString.Length > 0 )
				return true;
			return false;
		}

		/// <summary>
		/// Save the bounds of this window to the profile settings.
		/// Window must be based on a parent that implements IUIRequest.
		/// </summary>
		public static void SaveWindowBounds( Window w, string settingsPath, bool detectMainWindowMonitor )
		{
			if ( detectMainWindowMonitor ) DetectMainWindow( ref settingsPath );

			Settings.WriteSettingString( settingsPath,
										 "WindowBounds", w.RestoreBounds.ToString( CultureInfo.InvariantCulture ) );
		}

		/// <summary>
		/// Save settings related to the states of this window
		/// Window must be based on a parent that implements IUIRequest.
		/// </summary>
		public static void SaveWindowState( Window w, string settingsPath )
		{
			Settings.WriteSettingBool( settingsPath,
									   "WindowMaximized", ( w.WindowState == WindowState.Maximized ) );
		}

		/// <summary>
		/// Restore the bounds of this window to the profile settings.
		/// Window must be based on a parent that implements IUIRequest.
		/// </summary>
		public static bool RestoreWindowBounds( Window w, string settingsPath, bool detectMainWindowMonitor )
		{
			if ( detectMainWindowMonitor ) DetectMainWindow( ref settingsPath );

			// Centres on screen unless stored bounds are applied below, which switch to manual
			// placement.
			w.WindowStartupLocation = WindowStartupLocation.CenterScreen;
			bool retVal = false;
			Rect bounds = new Rect( w.Left, w.Top, w.Width, w.Height );
			string restoreString = Settings.ReadSettingString( settingsPath,
															   "WindowBounds", "" );
			if ( restoreString.Length > 0 )
			{
				// True whenever a string was stored, even if it parses to an empty rect and the
				// current bounds are kept.
				retVal = true;
				// Parse the display area for the output window
				Rect testBounds = Rect.Parse( restoreString );
				if ( !testBounds.IsEmpty )
				{
					bounds = testBounds;
				}
				w.Left = bounds.Left;
				w.Top = bounds.Top;
				w.Width = bounds.Width;
				w.Height = bounds.Height;
				w.WindowStartupLocation = WindowStartupLocation.Manual;
			}

			// Display in the primary monitor if no bound information is retrieved
			Rect fitBounds = Screen.GetVirtualWorkArea( bounds );
			// The size is capped to the work area before any position is corrected.
			if ( w.Width > fitBounds.Width ) w.Width = fitBounds.Width;
			if ( w.Height > fitBounds.Height ) w.Height = fitBounds.Height;

			// If top or left are set to double.NaN, this means we don't need to worry about making sure we're on a screen because
			// that means the window is going to be showing on the same screen as the parent off to it's bottom right.
			if ( !double.IsNaN( w.Left ) )
			{
				// Position is moved only when the left edge lies outside the work area; a window
				// starting inside but running past the right edge stays.
				if ( w.Left >= fitBounds.Right || w.Left < fitBounds.Left )
				{
					if ( w.Left + w.Width > fitBounds.Right )
					{
						w.Left = fitBounds.Right - w.Width;
					}
					else if ( w.Left < fitBounds.Left )
					{
						w.Left = fitBounds.Left;
					}
				}
			}

			if ( !double.IsNaN( w.Top ) )
			{
				if ( w.Top >= fitBounds.Bottom || w.Top < fitBounds.Top )
				{
					if ( w.Top + w.Height > fitBounds.Bottom )
					{
						w.Top = fitBounds.Bottom - w.Height;
					}
					else if ( w.Top < fitBounds.Top )
					{
						w.Top = fitBounds.Top;
					}
				}
			}

			return retVal;
		}

		/// <summary>
		/// Restore the window's states
		/// </summary>
		public static void RestoreWindowState( Window w, string settingsPath )
		{
			// Without a stored value the window is set to Normal.
			bool isMaximized =
				Settings.ReadSettingBool( settingsPath, "WindowMaximized", false );

			w.WindowState = isMaximized ? WindowState.Maximized : WindowState.Normal;
		}

		public static void ClearWindowSettings( string settingsPath )
		{
			Settings.WriteSettingString( settingsPath, "WindowBounds", "" );
			Settings.WriteSettingBool( settingsPath, "WindowMaximized", false );
		}

		/// <summary>
		/// Returns an ISettings object to read/write settings from/to.
		/// </summary>
		private static ISettings Settings
		{
			get
			{
				if ( _settings == null )
				{
					_settings = PublicInterface.Get<ISettings>();
				}
				return _settings;
			}
		}

	};
}
