/*
 * Binds a voice-over panel control to an IVoiceOverModel and turns its record button into a
 * start/stop toggle. The control's DataContext is the view itself, so its bindings reach the model
 * through the view's Model property, to FileName and Directory. A click starts recording when the
 * model is idle and otherwise stops it and picks a fresh default name. A VoiceOverException from
 * the model is shown in a message box, and the button's checked state is then set from the model's
 * state either way. The factory matches only models that implement IVoiceOverModel.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The voice-over panel: the record button starts the recording and stops it (the narration
    /// is then inserted), the file name box names the next recording, the directory shows where
    /// it goes.
    /// </summary>
    public class VoiceOverView : View
    {
        private VoiceOverControl _userControl;

        public VoiceOverView()
        {
            _userControl = new VoiceOverControl();
            _userControl.DataContext = this;
            // Two-way, so a name typed into the box becomes the model's FileName, which
            // StartRecording uses for the next file.
            _userControl.NewFileNameTextBlock.SetBinding(TextBox.TextProperty, new Binding("Model.FileName") { Mode = BindingMode.TwoWay });
            _userControl.NewDirectoryTextBlock.SetBinding(TextBlock.TextProperty, new Binding("Model.Directory"));
            _userControl.recordButton.Click += OnRecordClick;
        }

        public override string ViewName
        {
            get { return "VoiceOverView"; }
        }

        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        private IVoiceOverModel VoiceOverModel
        {
            get { return Model as IVoiceOverModel; }
        }

        public override IModel Model
        {
            set
            {
                base.Model = value;
                // A model with no name yet gets a free one at once, so the box never starts empty.
                if (VoiceOverModel != null && string.IsNullOrEmpty(VoiceOverModel.FileName))
                    VoiceOverModel.SetDefaultFileName();
            }
        }

        public void SetDefaultFileName()
        {
            if (VoiceOverModel != null)
                VoiceOverModel.SetDefaultFileName();
        }

        private void OnRecordClick(object sender, RoutedEventArgs e)
        {
            IVoiceOverModel model = VoiceOverModel;
            if (model == null)
                return;
            try
            {
                if (model.State == VoiceOverState.Idle)
                    model.StartRecording();
                else
                {
                    model.StopRecording();
                    // VoiceOverModel.StopRecording sets FileName to null, so a new free name is
                    // picked for the next take. If the stop throws, this step is skipped.
                    model.SetDefaultFileName();
                }
            }
            catch (VoiceOverException ex)
            {
                BraverenMessageBox.Show(ex.Message, StringTranslator.GetString("MECNS.VoiceOver.ErrorCaption"));
            }
            // Runs after success and after a caught error alike, so the button shows checked
            // exactly while the model is recording or paused.
            _userControl.recordButton.State = (int)(model.State == VoiceOverState.Idle ? StateButton.States.UnChecked : StateButton.States.Checked);
        }

        public override void Shutdown()
        {
            if (_userControl != null)
            {
                _userControl.recordButton.Click -= OnRecordClick;
                _userControl.DataContext = null;
                BindingOperations.ClearAllBindings(_userControl);
                _userControl = null;
            }
            base.Shutdown();
        }
    }

    public class VoiceOverViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new VoiceOverView { Model = model };
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            return model is IVoiceOverModel ? MvRanking.PerfectMatch : MvRanking.MisMatch;
        }
    }
}
