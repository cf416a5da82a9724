using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Model of the overlay that shows the buttons of a disc menu over the player.
    /// </summary>
    public interface IMenuOverlayModel : IModel
    {
    }
}
