namespace Braveren.TaltaNia
{
    /// <summary>
    /// All of the information for a particular local render.  Clients should not
    /// create these directly, as the engine will be the one passing them back and
    /// forth through its interface.
    /// </summary>
    public class RenderInfo
    {
        public string Name;
        public double RenderTime;
        public string Details;
    }
}
