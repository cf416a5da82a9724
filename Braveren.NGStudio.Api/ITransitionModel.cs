using System;
using Braveren.TaltaNia;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using System.Windows;
using Braveren.TaltaNia.Commands.Sequence;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Property model of a single transition on the timeline, combining effect properties with
    /// command-sequence handling.
    /// </summary>
    public interface ITransitionModel : IEffectPropertyModel, IPublicInterface, ICommandSequenceHolder
    {
        /// <summary>
        /// Sets whether and how keyframes may be edited for this transition.
        /// </summary>
        EffectModelKeyframeMode AllowKeyframes { get; set; }
        bool ExtendedParameters { get; set; }
        ITransition TheTransition { get; set; }
        IOperatorProperty TheTransitionProperty { get; set; }
        SourceCategories TransitionCategory { get; }
        /// <summary>
        /// Re-reads the displayed values from the current transition property.
        /// </summary>
        void UpdateValues();

        /// <summary>
        /// Duration and FrameLength use MTime, so length can be expressed in frames.
        /// </summary>
        MTime Duration { get; set; }
        MTime FrameLength { get; set; }

        IConditionEnvironment Environment { get; set; }

        /// <summary>
        /// Maps a bag entry back to the numeric parameter id of the operator.
        /// </summary>
        int GetParameterIDForValueProperty(ValuePropertyBase BagItem);
        event EventHandler QueryCustomUI;

        event EventHandler ChangingProperties;

        event EventHandler QueryAuto;
        event EventHandler QueryActivateTool;

        /// <summary>
        /// When the edit transition popup is opened
        /// from a MediaItem in the library for preview
        /// then we don't want to reset the precise
        /// values to Center or reset (or apply) the 
        /// Preset.
        /// </summary>
        bool DisableResetPresetOnParamChange { get; set; }

        /// <summary>
        /// True when the feature matrix enables this effect.
        /// </summary>
        bool FeatureMatrixEffectActivate { get; }
    }
}
