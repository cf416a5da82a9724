using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Editors.SoundstageExtEditor
{
    /// <summary>
    /// Uses a SoundstageExtEditorControl as the UIElement.
    /// </summary>
    public class SoundstageExtEditorView : EditorView
    {
        private SoundstageExtEditorControl _viewControl;

	    /// <summary>
	    /// Link name handed to the base view; only the returned string is defined here.
	    /// </summary>
	    public override string EstoreLink
	    {
		    get { return "ScoreFitter"; }
	    }

        /// <summary>
        /// Script-edit name of IView
        /// </summary>
        public override string ViewName
        {
            get { return "SoundstageExtEditor view"; }
        }

		/// <summary>
		/// The UI element, created on first access.
		/// </summary>
		public override FrameworkElement UIElement
        {
            // Created lazily so the Model setter can assign a DataContext even before the view is
            // shown.
            get
            {
                if (null == _viewControl)
                    _viewControl = new SoundstageExtEditorControl();
                return _viewControl;
            }
        }        
        
        /// <summary>
        /// Overridden to set the model as the DataContext for the user control.
        /// </summary>
        public override IModel Model
        {
            get
            {
                return base.Model;
            }
            set
            {
                // Goes through UIElement so the control exists before its DataContext is set; this
                // runs before the base class stores the model.
                UIElement.DataContext = value;
                base.Model = value;
            }
        }


		/// <summary>
		/// Activates the external UI of the model.
		/// </summary>
		public override void Initialize(MVCInfo info)
        {
			base.Initialize(info);
            // Assumes the model is a SoundstageExtEditorModel; any other model makes this throw a
            // NullReferenceException.
            SoundstageExtEditorModel ssExtEditor = Model as SoundstageExtEditorModel;
            ssExtEditor.ExtUiActivate();
		}

		/// <summary>
		/// Deactivates the external UI of the model.
		/// </summary>
        public override void Shutdown()
        {
            // The external UI is deactivated before base shutdown, while the model is still
            // attached.
            SoundstageExtEditorModel ssExtEditor = Model as SoundstageExtEditorModel;
            ssExtEditor.ExtUiDeactivate();

            base.Shutdown();
        }


    }
}
