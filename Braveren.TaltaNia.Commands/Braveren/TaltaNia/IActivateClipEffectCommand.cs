using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// The command to activate or deactivate an effect of a clip.
    /// </summary>
    public interface IActivateClipEffectCommand : ICommand
    {
    }
}
