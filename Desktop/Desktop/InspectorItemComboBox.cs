/*
 * Fills the template's duration combo box from the shared Durations list and selects the first
 * entry when nothing is selected yet.
 */
using System.Windows.Controls;

namespace Desktop
{
    public class InspectorItemComboBox:Control
    {
        public override void OnApplyTemplate()
        {
            var durationCombobox = GetTemplateChild("DurationCombobox") as ComboBox;
            if (durationCombobox != null)
            {
                durationCombobox.Items.Clear();
                foreach (var duration in DesktopNS.ProjectSettingsInspectorControlPanelModel.Durations)
                {
                    // Each duration gets ":00" appended, so a duration whose text is 5 appears as
                    // "5:00".
                    durationCombobox.Items.Add(duration.ToString() + ":00");
                }

                if (durationCombobox.SelectedIndex == -1 && durationCombobox.Items.Count > 0)
                {
                    //select first because otherwise the user cannot select the first item without first
                    //selecting another one.
                    durationCombobox.SelectedIndex = 0;
                }
            }
        }
    }
}
