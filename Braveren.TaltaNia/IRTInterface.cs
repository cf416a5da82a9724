namespace Braveren.TaltaNia
{
    /// <summary>
    /// Base of the real-time interfaces a player opens on one of its nodes (titler, effect editor).
    /// </summary>
    public interface IRTInterface
    {
    }
}
