using System.Linq;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Interface for the client of the export plugin used to process Feature Activation requests from the export plugin.
    /// </summary>
    public interface IFeatureActivationProgress
    {
        /// <summary>
        /// Called from the export plugin when it requests Feature Activation.
        /// </summary>
        /// <param name="args"><see cref="FeatureActivationEventArgs"/> containing ID and show UI flag</param>
        void OnFeatureActivation(FeatureActivationEventArgs args);
    }

}
