using System;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Event arguments that are part of the <c>OnFeatureActivation</c> event (of the interface <see cref="IOperatorExport"/>).
    /// </summary>
    public class FeatureActivationEventArgs : EventArgs
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="FeatureActivationEventArgs"/> class.
        /// </summary>
        /// <param name="featureId">The feature id.</param>
        /// <param name="showUI">if set to <c>true</c> [show UI].</param>
        public FeatureActivationEventArgs(uint featureId, bool showUI)
        {
            // Both values are fixed at construction; only Activated can change afterwards.
            FeatureId = featureId;
            // The handler reads this to decide whether to show the activation dialog.
            ShowUI = showUI;
        }

        /// <summary>
        /// Gets the feature id.
        /// </summary>
        /// <value>The feature id.</value>
        public uint FeatureId { get; private set; }

        /// <summary>
        /// Gets a value indicating whether to show the feature activation dialog.
        /// </summary>
        /// <value><c>true</c> to show the feature activation dialog; otherwise, <c>false</c>.</value>
        public bool ShowUI { get; private set; }
        
        
        /// <summary>
        /// Gets or sets a value indicating whether the feature has been activated (successgully) or not.
        /// </summary>
        /// <value><c>true</c> if [activated]; otherwise, <c>false</c>.</value>
        public bool Activated { get; set; }
    }
}
