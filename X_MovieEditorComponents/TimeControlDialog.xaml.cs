/*
 * A modal dialog that asks the user for a duration, opened through the static GetDuration call.
 * GetDuration centres the dialog on the mouse over the main window and seeds its time control with
 * the given duration and frame rate. It then logs the mouse, dialog and screen figures and shows
 * the dialog. After OK it returns the entered time aligned to the frame period, or one frame when
 * zero was entered.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Interaction logic for TimeControlDialog.xaml
	/// </summary>
	public partial class TimeControlDialog : BraverenWindow
	{
		public TimeControlDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Gets the duration from the user.
		/// </summary>
		public static MTime GetDuration(MTime duration, double FrameRate)
		{
			TimeControlDialog dlg = new TimeControlDialog();

			Point mousePoint = Screen.PointToNormalizedScreen(Application.Current.MainWindow, Mouse.GetPosition(Application.Current.MainWindow));

			dlg.Owner = Application.Current.MainWindow;
			// Subtracting half the width and height puts the mouse at the dialog's centre; for
			// example, mouse X 800 with width 300 gives Left 650.
			dlg.Left = mousePoint.X - dlg.Width / 2;
			dlg.Top = mousePoint.Y - dlg.Height / 2;
			dlg.timeControl.Time = duration;
			dlg.timeControl.FrameRate = FrameRate;

			DebugLog.Trace(RD.User, RD.MouseStats, "-------------------------TimeControlDialog---------------------------\n");
			DebugLog.Trace(RD.User, RD.MouseStats, "Mouse Position\n");
			DebugLog.Trace(RD.User, RD.MouseStats, string.Format("X={0}\n", mousePoint.X));
			DebugLog.Trace(RD.User, RD.MouseStats, string.Format("Y={0}\n", mousePoint.Y));
			DebugLog.Trace(RD.User, RD.MouseStats, "Dialog Start Position\n");
			DebugLog.Trace(RD.User, RD.MouseStats, string.Format("X={0}\n", dlg.Left));
			DebugLog.Trace(RD.User, RD.MouseStats, string.Format("Y={0}\n", dlg.Top));
			DebugLog.Trace(RD.User, RD.MouseStats, "Screen Resolution\n");
			DebugLog.Trace(RD.User, RD.MouseStats, string.Format("X={0}\n", Screen.FromPoint(mousePoint).Bounds.Width));
			DebugLog.Trace(RD.User, RD.MouseStats, string.Format("Y={0}\n", Screen.FromPoint(mousePoint).Bounds.Height));
			DebugLog.Trace(RD.User, RD.MouseStats, "--------------------------------------------------------------------\n");
			bool? result = dlg.ShowDialog();
			// ShowDialog yields false or null when the window is closed without OK, so only a true
			// result reads the time.
			if(result != null && (bool)result)
			{
				if (dlg.timeControl.Time > (MTime)0.0)
				{
					MTime resultTime = new MTime(dlg.timeControl.Time);
					// The step is one frame period, 0.04 seconds at 25 fps.
					resultTime.Align(1 / FrameRate);
					return resultTime;
				}
				else if (dlg.timeControl.Time == (MTime)0.0)
				{
					// Return a single frame.
					MTime resultTime = new MTime(1 / FrameRate);
					resultTime.Align(1 / FrameRate);
					return resultTime;
				}
			}

			// Reached on cancel or when the entered time is negative.
			return MTime.Unassigned;
		}

		private void Button_Click(object sender, RoutedEventArgs e)
		{
			// In WPF, setting DialogResult closes the modal window and makes ShowDialog return
			// true.
			this.DialogResult = true;
		}

		private void BraverenWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}
	}
}
