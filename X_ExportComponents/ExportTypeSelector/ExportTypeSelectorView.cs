/*
 * Lists the export targets as localized label/id pairs for the selector control, whose DataContext
 * is this view, and passes the chosen target straight through to the model. It mirrors the model's
 * TargetType changes into its own change notification. It also keeps the static smartFlag in step
 * with whether the file target is chosen. Initialize fills the list and subscribes to the model;
 * Shutdown unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.EditorComponents.Export.ExportTypeSelector.Uc;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.Export.ExportTypeSelector
{
    /// <summary>
    /// The list of export targets.
    /// </summary>
    public class ExportTypeSelectorView : View, IViewEnableState
    {
        /// <summary>
        /// Returned as ViewName; public and const so the id can be named without an instance.
        /// </summary>
        public const string ViewId = "ExportTypeSelectorView";

        /// <summary>
        /// Set while the file target is selected, the one the smart export is offered for.
        /// </summary>
        public static bool smartFlag;

        private readonly ExportTypeSelectorControl _userControl = new ExportTypeSelectorControl();
        /// <summary>
        /// Filled in Initialize; the key is the localized label shown, the value the target id
        /// written to the model.
        /// </summary>
        private readonly List<KeyValuePair<string, Guid>> _targets = new List<KeyValuePair<string, Guid>>();
        /// <summary>
        /// Starts enabled; the setter raises a change only when the value really differs.
        /// </summary>
        private bool _isViewEnabled = true;

        public override string ViewName
        {
            get { return ViewId; }
        }

        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        /// <summary>
        /// The view expects its model to implement IExportTypeSelectorModel; the cast gives null
        /// otherwise.
        /// </summary>
        private IExportTypeSelectorModel ExportTypeSelectorModel
        {
            get { return Model as IExportTypeSelectorModel; }
        }

        public IList<KeyValuePair<string, Guid>> Targets
        {
            get { return _targets; }
        }

        /// <summary>
        /// Reads and writes the model directly; the view's own TargetType notification comes from
        /// the model's PropertyChanged handler, not from this setter.
        /// </summary>
        public Guid TargetType
        {
            get { return ExportTypeSelectorModel.TargetType; }
            set { ExportTypeSelectorModel.TargetType = value; }
        }

        /// <summary>
        /// The list, smartFlag and DataContext are set before subscribing and before
        /// base.Initialize. Each call appends one entry per target to _targets without clearing it.
        /// </summary>
        public override void Initialize(MVCInfo info)
        {
            // Reads the static Targets of the model class, not an instance member; their order is
            // the order shown.
            foreach (Guid target in ExportTypeSelector.ExportTypeSelectorModel.Targets)
            {
                // The resource key is the namespace prefix plus TargetName's short name, e.g. the
                // web target reads
                // "Braveren.NGStudio.EditorComponents.Export.ExportTypeSelector/Web".
                _targets.Add(new KeyValuePair<string, Guid>(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.ExportTypeSelector/" + TargetName(target)), target));
            }
            // Set here as well because the model may already hold a target before any change event
            // arrives.
            smartFlag = TargetType == ExporterDefines.FileTargetGuid;
            _userControl.DataContext = this;
            ExportTypeSelectorModel.PropertyChanged += OnExportTypeSelectorModelPropertyChanged;
            base.Initialize(info);
        }

        public override void Shutdown()
        {
            ExportTypeSelectorModel.PropertyChanged -= OnExportTypeSelectorModelPropertyChanged;
            base.Shutdown();
        }

        /// <summary>
        /// Any id other than the disc, device or web id maps to "File", so an unknown target gets
        /// the file label.
        /// </summary>
        private static string TargetName(Guid target)
        {
            return target == ExporterDefines.DvdTargetGuid ? "Disc" : target == ExporterDefines.DeviceTargetGuid ? "Device"
                : target == ExporterDefines.WebTargetGuid ? "Web" : "File";
        }

        private void OnExportTypeSelectorModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "TargetType")
            {
                // Updated before the view raises its own change, so handlers of that change see
                // the new flag.
                smartFlag = TargetType == ExporterDefines.FileTargetGuid;
                OnPropertyChanged("TargetType");
            }
        }

        public bool IsViewEnabled
        {
            get { return _isViewEnabled; }
            set
            {
                if (value != _isViewEnabled)
                {
                    _isViewEnabled = value;
                    OnPropertyChanged("IsViewEnabled");
                }
            }
        }
    }
}
