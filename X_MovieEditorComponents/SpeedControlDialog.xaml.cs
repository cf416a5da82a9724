/*
 * Modal window that edits the speed of one clip on one track through its embedded speed control.
 * RunDialog builds it, passes on the caller's data context, makes the main window its owner and
 * blocks in ShowDialog until a button sets DialogResult. OK applies the speed effect as a
 * committed edit, Cancel closes without applying, and Reset only resets the control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Interaction logic for SpeedControlDialog.xaml
    /// </summary>
    public partial class SpeedControlDialog : BraverenWindow
    {
        public SpeedControlDialog(UInt32 trackIndex, UInt32 clipIndex)
        {
            InitializeComponent();

            speedControl.TrackIndex = (int)trackIndex;
            speedControl.ClipIndex = (int)clipIndex;
        }

        #region Public Methods

        static public void RunDialog(object dataContext, UInt32 trackIndex, UInt32 clipIndex)
        {
            SpeedControlDialog dialog = new SpeedControlDialog(trackIndex, clipIndex);
            dialog.DataContext = dataContext;
            dialog.Owner = Application.Current.MainWindow;
            dialog.ShowDialog();
        }

        #endregion

        #region Internal Methods

        void Cancel()
        {
            this.DialogResult = false;
        }

        void DoIt()
        {
            // The effect is applied before DialogResult is set, because setting DialogResult on a
            // modal window closes it.
            speedControl.ApplySpeedEffect(EditActionType.doIt);
            this.DialogResult = true;
        }

        #endregion

        #region Event Handlers

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            DoIt();
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            Cancel();
        }

        #endregion

        private void resetButton_Click(object sender, RoutedEventArgs e)
        {
            speedControl.Reset();
        }
    }
}
