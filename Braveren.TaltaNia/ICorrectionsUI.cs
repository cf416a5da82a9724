using Braveren.AppFramework;
using System.Xml;
using System.Xml.Serialization;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// The XmlDocument is passed by ref, so the callee may replace the caller's document.
    /// </summary>
    public interface ICorrectionsUI : IObjectSnapshot, IQueryInterface
    {
        // for USERCLIP only - returns true if doc was updated
        bool UpdateCorrectionDescription(ref XmlDocument doc, SourceCategories eCat);
    }
}
