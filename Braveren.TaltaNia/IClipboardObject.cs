namespace Braveren.TaltaNia
{
    /// <summary>
    /// Opaque copy of engine objects, handed from a copy to a paste command.
    /// </summary>
    public interface IClipboardObject
    {
    }
}
