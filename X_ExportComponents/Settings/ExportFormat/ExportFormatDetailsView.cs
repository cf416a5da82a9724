/*
 * Exposes the selected preset's description as Details for the details control, whose DataContext
 * is this view. Whenever the format model reports a changed preset or changed preset details, it
 * raises a Details change so bindings read the text again through GetPreset. Initialize subscribes
 * to the model and Shutdown unsubscribes.
 */
using System.ComponentModel;
using System.Windows;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat
{
    /// <summary>
    /// Shows the description of the selected preset; the same class serves the main panel and the
    /// advanced dialog, told apart by the view id.
    /// </summary>
    public class ExportFormatDetailsView : View
    {
        /// <summary>
        /// Set once by the constructor and returned as ViewName.
        /// </summary>
        private readonly string _viewId;
        private readonly ExportFormatDetailsControl _userControl = new ExportFormatDetailsControl();

        public ExportFormatDetailsView(string viewId)
        {
            _viewId = viewId;
        }

        public override string ViewName
        {
            get { return _viewId; }
        }

        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        private IExportFormatModel ExportFormatModel
        {
            get { return Model as IExportFormatModel; }
        }

        public string Details
        {
            get
            {
                // Fetched on every read, so it reflects the model's current preset; with no
                // preset, Details is an empty string rather than null.
                IOperatorPreset preset = ExportFormatModel.GetPreset();
                return preset == null ? string.Empty : preset.PresetDescription;
            }
        }

        public override void Initialize(MVCInfo info)
        {
            _userControl.DataContext = this;
            ExportFormatModel.PropertyChanged += OnExportFormatModelPropertyChanged;
            base.Initialize(info);
        }

        public override void Shutdown()
        {
            ExportFormatModel.PropertyChanged -= OnExportFormatModelPropertyChanged;
            base.Shutdown();
        }

        private void OnExportFormatModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Both names can change which description GetPreset yields; any other property change
            // leaves Details alone.
            if (e.PropertyName == "PresetDetailsSettings" || e.PropertyName == "SelectedPreset")
            {
                OnPropertyChanged("Details");
            }
        }
    }
}
