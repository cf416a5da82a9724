/*
 * Declares an effect editing model built on IEffectPropertyModel with its own command sequence.
 * TheEffect receives user input, TheEffectProperty holds the current settings, and UpdateValues
 * passes the final settings to the effect. For timeline use it adds a duration, frame length and
 * condition environment for keyframing. Plain EventHandler events let it ask for custom UI, auto,
 * stabilize or tool activation.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
	public interface IEffectModel : IEffectPropertyModel, ICommandSequenceHolder
	{
		EffectModelKeyframeMode AllowKeyframes { get; set; }
		bool ExtendedParameters { get; set; }

		// EFFECT SPECIFIC
		IEffect TheEffect { get; set; } // recipient of user input
		IOperatorProperty TheEffectProperty { get; set; } // current effect settings
		SourceCategories EffectCategory { get; }
		/// <summary>
		/// This parameterless UpdateValues sits beside the inherited overload that takes an
		/// IOperatorProperty, so both forms are available on an effect model.
		/// </summary>
		void UpdateValues(); // pass final settings to effect
		
		// TIMELINE SPECIFIC (Keyframing and Filter bits)
		MTime Duration { get; set; }
		MTime FrameLength { get; set; }
		IConditionEnvironment Environment { get; set; }

		int GetParameterIDForValueProperty(ValuePropertyBase BagItem);

		event System.EventHandler QueryCustomUI;
		event System.EventHandler QueryCustomUIModeless;
		event System.EventHandler ChangingProperties;
		event System.EventHandler QueryAuto;
		event System.EventHandler QueryStabilize;
		event System.EventHandler QueryActivateTool;
        
		bool DisableResetPresetOnParamChange { get; set; }
	}
}
