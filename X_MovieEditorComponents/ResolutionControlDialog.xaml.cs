/*
 * Modal dialog for picking a video format with an embedded ResolutionControl. RunDialog preloads
 * the control with the given format and shows the dialog over the main window. It returns the
 * control's selection only when the dialog closes with true; cancelling or closing the window
 * returns the passed format unchanged.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

using Braveren.TaltaNia;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Interaction logic for ResolutionControlDialog.xaml
	/// </summary>
	public partial class ResolutionControlDialog
	{
		public ResolutionControlDialog(IModel model)
		{
			// The model is set as DataContext before InitializeComponent, so the XAML bindings
			// find it when they are first evaluated.
			this.DataContext = model;
			InitializeComponent();
		}

		public ResolutionControl ResolutionControl
		{
			get { return resolutionControl; }
		}

		public static VideoFormat RunDialog(VideoFormat videoFormat, IModel model)
		{
			VideoFormat result = videoFormat;

			ResolutionControlDialog dialog = new ResolutionControlDialog(model);
			dialog.Owner = System.Windows.Application.Current.MainWindow;
			dialog.resolutionControl.SelectedVideoFormat = videoFormat;

			// ShowDialog returns a nullable bool. Ok and Cancel set DialogResult, which closes the
			// window with true or false.
			bool? dr = dialog.ShowDialog();
			if (dr.HasValue && dr.Value == true)
			{
				// Save the selected format
				result = dialog.resolutionControl.SelectedVideoFormat;
			}
			return result;
		}

		private void Ok_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = true;
		}

		private void Cancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
		}

		private void BraverenWindow_Closing(object sender, CancelEventArgs e)
		{
		}
	}
}
