/*
 * Dialog whose four checkbox states are read back through read-only properties once OK sets
 * DialogResult to true; the first option starts out checked, so a caller that changes nothing gets
 * ChangeTargetDisc as true.
 */
using System.Windows;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Export.Controls
{
    public partial class NoEnoughSpaceMessage : BraverenWindow
    {

        public bool ChangeTargetDisc
        {
            // Each getter reads IsChecked.Value, so the checkbox must hold true or false rather
            // than null.
            get{ return ChangeTargetDiscCtrl.IsChecked.Value; }
        }

        public bool AdjustSettingsAuto
        {
            get { return AdjustSettingsAutoCtrl.IsChecked.Value; }
        }

        public bool AdjustSettingsManually
        {
            get { return AdjustSettingsManuallyCtrl.IsChecked.Value; }
        }

        public bool TrimVideo
        {
            get { return TrimVideoCtrl.IsChecked.Value; }
        }

        public NoEnoughSpaceMessage()
        {
            InitializeComponent();
            ChangeTargetDiscCtrl.IsChecked = true;
        }

        private void OnOkClick(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

    }

}
