using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    public enum DisplayInfoDetailLevel
    {
        Basic,
        Advanced
    }

    /// <summary>
    /// Describes an object of the engine (an asset DB object, a clip, ...) for an inspector, as
    /// XML: a root element whose Prop children each hold one value as text, with the attributes
    /// Name, and optionally Unit, TypeHint (e.g. "rating", "Tags", "EditBox", "Header") and
    /// EditHint (the field an edit writes to). Basic gives the main facts, Advanced all of them.
    /// </summary>
    public interface IObjectToDisplayInfo : IPublicInterface
    {
        string GetDisplayInfoXml(object obj, DisplayInfoDetailLevel level);
    }
}
