/*
 * Places a Win32-hosted inlay inside an aspect-ratio border in a named grid, and links the host to
 * whichever InlayEditorModel is the DataContext. The host's handle, size, loaded state and input
 * reach the model only through one-way-to-source bindings. The aspect ratio and cursor come back
 * through a PropertyChanged handler, which is moved to each new model. Inject lets other code lay
 * elements over the inlay in the same grid.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace Braveren.NGStudio.Editors.InlayEditor
{
    /// <summary>
    /// The inlay in its aspect ratio. The Win32 host's window, size, loaded state and input go to
    /// the model (the DataContext); the model's aspect ratio and cursor come back to the border
    /// and the host.
    /// </summary>
    public class InlayEditorControl : UserControl
    {
        /// <summary>
        /// Inject compares its target against this name.
        /// </summary>
        private readonly Grid _inlayGrid = new Grid { Name = "InlayGrid" };
        private readonly AspectRatioBorder _border = new AspectRatioBorder();
        private readonly Win32Host _host = new Win32Host();
        private InlayEditorModel _model;

        public InlayEditorControl()
        {
            // The bindings have no Source, so they resolve against the DataContext and start
            // writing once a model is set. One-way-to-source means model values are never pushed
            // into the host.
            ToSource(Win32Host.Win32HandleProperty, "Win32Handle", null);
            ToSource(Win32Host.InlaySizeProperty, "InlaySize", null);
            ToSource(Win32Host.IsInlayLoadedProperty, "IsInlayLoaded", null);
            // A mouse value that the rule rejects is not written to the model's setter, so no
            // event is raised for it.
            ToSource(Win32Host.MouseMoveProperty, "MouseMove", new MouseDataValidationRule());
            ToSource(Win32Host.MouseUpProperty, "MouseUp", new MouseDataValidationRule());
            ToSource(Win32Host.MouseDownProperty, "MouseDown", new MouseDataValidationRule());
            ToSource(Win32Host.MouseDoubleDownProperty, "MouseDoubleDown", new MouseDataValidationRule());
            ToSource(Win32Host.NCHITTestProperty, "NCHITTest", new MouseDataValidationRule());
            ToSource(Win32Host.Win32KeyDownProperty, "KeyDown", null);
            ToSource(Win32Host.Win32KeyUpProperty, "KeyUp", null);

            _border.Child = _host;
            _inlayGrid.Children.Add(_border);
            Content = _inlayGrid;
            DataContextChanged += OnDataContextChanged;
        }

        /// <summary>
        /// Adds the element to the grid of the inlay when the target names it.
        /// </summary>
        public bool Inject(FrameworkElement element, string target)
        {
            // For any other target, the grid is left unchanged and the caller gets false.
            if (target != _inlayGrid.Name)
            {
                return false;
            }
            _inlayGrid.Children.Add(element);
            return true;
        }

        private void ToSource(DependencyProperty property, string path, ValidationRule rule)
        {
            Binding binding = new Binding(path) { Mode = BindingMode.OneWayToSource };
            if (rule != null)
            {
                binding.ValidationRules.Add(rule);
            }
            _host.SetBinding(property, binding);
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (_model != null)
            {
                // Detaching from the old model stops its changes from reaching this control.
                _model.PropertyChanged -= OnModelPropertyChanged;
            }
            _model = DataContext as InlayEditorModel;
            if (_model != null)
            {
                _model.PropertyChanged += OnModelPropertyChanged;
                // Applies the new model's current values at once, because PropertyChanged only
                // reports later changes.
                OnModelPropertyChanged(_model, new PropertyChangedEventArgs("AspectRatio"));
                OnModelPropertyChanged(_model, new PropertyChangedEventArgs("Cursor"));
            }
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A zero-height ratio is ignored, so the border keeps its last ratio. The int casts
            // truncate: 16 x 9 stays 16 x 9, but 1.85 x 1 becomes 1 x 1.
            if (e.PropertyName == "AspectRatio" && _model.AspectRatio.Height > 0)
            {
                _border.SetAspectRatio((int)_model.AspectRatio.Width, (int)_model.AspectRatio.Height);
            }
            else if (e.PropertyName == "Cursor")
            {
                _host.SetCursor(_model.Cursor);
            }
        }
    }
}
