using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    //IEffectInterpolationCommand
    /// <summary>
    /// The command to change the keyframes of an effect: each action adds, modifies or removes a
    /// keyframe of one of the effect's parameters.
    /// </summary>
    public interface IEffectInterpolationCommand : ICommand
    {
        /// <summary>
        /// The keyframe actions, carried out in order.
        /// </summary>
        void SetActions(OperatorInterpolationAction[] actions);

        /// <summary>
        /// The ID of the effect whose keyframes change. This object must be obtained through the Object Model.
        /// </summary>
        ID EffectId { set; }

        /// <summary>
        /// Duration of the effect; keyframe times lie between zero and this duration.
        /// </summary>
        MTime EffectDuration { set; }

        /// <summary>
        /// A new keyframe within this distance of an existing one replaces it instead of being added.
        /// </summary>
        MTime KeySnapTolerance { set; }

    } // interface IEffectInterpolationCommand
}
