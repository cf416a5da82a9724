using System.ComponentModel;
using System.Windows.Media.Imaging;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Entry in the transition library; raises property-change notifications so bound views update.
    /// </summary>
    public interface ITransitionItem : INotifyPropertyChanged
    {
        string Name { get; }
        OperatorId TransitionID { get; }
        int PresetID { get; }
        EffectUsage Usage { get; }
        SourceCategories Category { get; }
        /// <summary>
        /// Amount holds the transition's strength parameter; Parameters holds the full parameter
        /// set.
        /// </summary>
        ValuePropertyDouble Amount { get; }

        ValuePropertyBag Parameters { get; }
        BitmapSource Preview { get; }
        /// <summary>
        /// Operator property that UpdateParameters and ResetToDefault act on.
        /// </summary>
        IOperatorProperty TransitionProperty { get; set; }

        bool IsActive { get; set; }

        /// <summary>
        /// Raised when the transition's parameters change.
        /// </summary>
        event EffectParametersChangedEventHandler TransitionParametersChanged;

        //perform some updates neccesary for nested libraries
        void UpdateParameters(IOperatorProperty iOperatorProperty);

        // resets the parameters of the current transition to the default values
        void ResetToDefault();
    }
}
