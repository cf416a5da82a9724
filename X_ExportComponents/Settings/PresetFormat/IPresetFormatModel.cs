/*
 * Shows the preset format model's settings in an inspector frame whose DataContext is the model's
 * property bag, replaced each time the model reports a PropertyBag change. The factory ranks this
 * view a good match for PresetFormatModel and its subclasses and a mismatch for any other model.
 * The interface itself declares only Interpolation, which takes an action array and a commit flag.
 */
using System.ComponentModel;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.Export.Settings.PresetFormat
{
    /// <summary>
    /// The current transformer's settings as an editable property bag.
    /// </summary>
    public interface IPresetFormatModel : INotifyPropertyChanged
    {
        void Interpolation(OperatorInterpolationAction[] actions, bool commit);
    }

    /// <summary>
    /// Shows the preset format model's property bag.
    /// </summary>
    public class PresetFormatView : View
    {
        public const string ViewId = "PresetFormatView";

        private readonly InspectorFrame _userControl = new InspectorFrame();

        public override string ViewName
        {
            get { return ViewId; }
        }

        public override System.Windows.FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        /// <summary>
        /// Cast to the class rather than IPresetFormatModel because PropertyBag is read from it;
        /// null for any other model.
        /// </summary>
        private PresetFormatModel PresetFormatModel
        {
            get { return Model as PresetFormatModel; }
        }

        public override void Initialize(MVCInfo info)
        {
            PresetFormatModel.PropertyChanged += OnPresetFormatModelPropertyChanged;
            // A model with no bag yet leaves the inspector empty (null DataContext) until a
            // PropertyBag change arrives.
            _userControl.DataContext = PresetFormatModel.PropertyBag == null ? null : PresetFormatModel.PropertyBag.TheBag;
            base.Initialize(info);
        }

        public override void Shutdown()
        {
            PresetFormatModel.PropertyChanged -= OnPresetFormatModelPropertyChanged;
            base.Shutdown();
        }

        private void OnPresetFormatModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "PropertyBag")
            {
                // Here TheBag is read without the null check used in Initialize, so the model is
                // expected to hold a bag when it raises this change.
                _userControl.DataContext = PresetFormatModel.PropertyBag.TheBag;
            }
        }
    }

    public class PresetFormatViewFactory : IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new PresetFormatView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // IsAssignableFrom on the runtime type, so subclasses of PresetFormatModel match too;
            // model must not be null.
            return typeof(PresetFormatModel).IsAssignableFrom(model.GetType()) ? MvRanking.GoodMatch : MvRanking.MisMatch;
        }
    }
}
