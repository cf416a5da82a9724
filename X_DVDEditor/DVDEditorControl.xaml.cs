/*
 * A WPF user control that restores the heights of its two grid rows from persisted settings when
 * constructed and saves them back when Shutdown is called, before shutting down its main canvas.
 * Because heights are saved only in Shutdown, a size change is lost if Shutdown is never called.
 * It also catches Home and End keys and sends them on as a model command.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Diagnostics.CodeAnalysis;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.EditorComponents;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.Editors.DVDEditorNS
{
	/// <summary>
	/// Interaction logic for DVDEditorView.xaml
	/// </summary>
	public partial class DVDEditorControl : UserControl
    {
        private const String SettingsPath = "DVDEditorControl";
        private const double MenuListRowDefnCollapsedHeight = 32.0;

        private ISettings _settings;

        public DVDEditorControl()
        {
            InitializeComponent();

            _settings = PublicInterface.Get<ISettings>();

            //Translate the settings back into usable format.
            UpperRowDefn.Height = new GridLength(_settings.ReadSettingDouble(SettingsPath, "UpperRowDefnHeight", UpperRowDefn.Height.Value), GridUnitType.Star);
            // The current XAML height is the default when nothing is stored. Stored values are
            // applied as star units, so they act as proportions: 2 and 1 give the rows two-thirds
            // and one-third of the space.
            TimelineRowDefn.Height = new GridLength(_settings.ReadSettingDouble(SettingsPath, "TimelineRowDefnHeight", TimelineRowDefn.Height.Value), GridUnitType.Star);
        }

        public void Shutdown()
        { 
            //Save the settings away.
            _settings.WriteSettingDouble(SettingsPath, "UpperRowDefnHeight", UpperRowDefn.Height.Value);
            // Only the number is stored, not its unit, because the constructor always restores it
            // as a star size.
            _settings.WriteSettingDouble(SettingsPath, "TimelineRowDefnHeight", TimelineRowDefn.Height.Value);

            this.MainCanvas.Shutdown();
        }

        /// <summary>
        /// A preview handler gets the key before the focused child control does, and setting
        /// Handled keeps the child from also acting on it.
        /// </summary>
        private void OnViewerPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.End || e.Key == Key.Home)
            {
                e.Handled = true;

                // Home sends "-2" and End sends "2", always with no modifiers, whatever modifier
                // keys are held.
                CommandRegistry.FireModelCommandFromKeys(this, e.Key, ModifierKeys.None,
                                                         e.Key == Key.Home ? "-2" : "2");
            }
        }
    }
}
