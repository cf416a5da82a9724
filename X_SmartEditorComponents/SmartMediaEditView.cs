/*
 * Shows the smart model's video list in a media editor bottom strip and keeps the editor on the
 * clip the user picks. Initialize wires the control to the model and subscribes to the selection
 * model's SelectionChangeEnded. Shutdown undoes these steps in reverse order, so the two calls
 * must be paired.
 */
using System;
using System.Windows;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Smart.Controls;

namespace Braveren.NGStudio.EditorComponents.Smart
{
    /// <summary>
    /// The smart project as the navigator of an editor opened from it: a strip of the project's
    /// clips; picking one moves the editor to that clip.
    /// </summary>
    public class SmartMediaEditView : View
    {
        private readonly MediaEditorBottomControl _control = new MediaEditorBottomControl();

        public SmartModel SmartModel
        {
            get { return Model as SmartModel; }
        }

        public override FrameworkElement UIElement
        {
            get { return _control; }
        }

        public override string ViewName
        {
            get { return "SmartMediaEditView"; }
        }

        public override void Initialize(MVCInfo info)
        {
            _control.DataContext = Model;
            base.Initialize(info);
            _control.Clips = SmartModel.VideoList;
            _control.InitSelectionLogic();
            SmartModel.SelectionVideoModel.SelectionChangeEnded += OnSelectionChangeEnded;
        }

        public override void Shutdown()
        {
            SmartModel.SelectionVideoModel.SelectionChangeEnded -= OnSelectionChangeEnded;
            _control.DeinitSelectionLogic();
            _control.DataContext = null;
            base.Shutdown();
        }

        private void OnSelectionChangeEnded(object sender, EventArgs e)
        {
            // Only a single selected clip moves the editor. With none or several selected, the
            // editor stays where it is.
            if (SmartModel.SelectedVideoItems.Count != 1)
                return;
            uint index = SmartModel.SelectedVideoItems[0];
            SmartModel.OnEditingObjectChanged(index, false);
            // Scrolls the strip so the chosen clip sits in its middle.
            _control.CenterItemHorizontally(index);
        }
    }
}
