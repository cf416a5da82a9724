using System.Windows;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.ElromexTools;

namespace Braveren.NGStudio.Editors.SoundstageEditor
{
    /// <summary>
    /// Uses a SoundstageEditorControl as the UIElement, with the model as its DataContext.
    /// </summary>
    public class SoundstageEditorView : EditorView
    {
        private SoundstageEditorControl _viewControl;

        public override string EstoreLink
        {
            get { return "ScoreFitter"; }
        }

        public override string ViewName
        {
            get { return "SoundstageEditor view"; }
        }

        public override FrameworkElement UIElement
        {
            get
            {
                if (null == _viewControl)
                    _viewControl = new SoundstageEditorControl();
                return _viewControl;
            }
        }

        /// <summary>
        /// The control asks the user for the names that the model's Save As requests.
        /// </summary>
        public override IModel Model
        {
            get { return base.Model; }
            set
            {
                SoundstageEditorModel old = base.Model as SoundstageEditorModel;
                if (old != null) old.SaveAsNameRequest -= SoundstageEditorControl.OnSaveAsNameRequest;
                SoundstageEditorModel model = value as SoundstageEditorModel;
                if (model != null) model.SaveAsNameRequest += SoundstageEditorControl.OnSaveAsNameRequest;
                UIElement.DataContext = value;
                base.Model = value;
            }
        }
    }
}
