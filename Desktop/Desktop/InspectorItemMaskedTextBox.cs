/*
 * Hosts a TimeControl named tcDuration from its template and rejects an accepted time whose
 * Seconds value is zero. On rejection it shows a translated message and puts the TimeControl back
 * into edit mode.
 */
using System.Windows;
using System.Windows.Controls;

using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Util;

namespace Desktop
{
    public class InspectorItemMaskedTextBox : Control
    {
        static InspectorItemMaskedTextBox()
        {
            // Makes WPF look up this control's default style by its own type instead of using the
            // style for Control.
            DefaultStyleKeyProperty.OverrideMetadata(typeof(InspectorItemMaskedTextBox), new FrameworkPropertyMetadata(typeof(InspectorItemMaskedTextBox)));
        }

        public override void OnApplyTemplate()
        {
            // If the template has no TimeControl under that name, no handler is attached and the
            // zero check never runs.
            var timeControl = GetTemplateChild("tcDuration") as TimeControl;
            if(timeControl != null)
            {
                timeControl.TimeAccepted += OnTimeAccepted;
            }
        }

        private void OnTimeAccepted(object sender, System.EventArgs e)
        {
            if (sender is TimeControl)
            {
                var timeControl = (sender as TimeControl);
                if (timeControl.Time.Seconds == 0)
                {
                    string msg = StringTranslator.GetString(@"Desktop.ProjectSettings.Message");
                    // Restore previous value by putting the TimeControl into edit mode
                    BraverenMessageBox.Show(Application.Current.MainWindow, msg, @"", MessageBoxButton.OK);
                    timeControl.IsInEditMode = true;
                }
            }
        }
    }
}
