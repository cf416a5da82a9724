/*
 * Exposes an operator's initialization data as an XML document.
 */
using System.Xml;

namespace Braveren.TaltaNia
{
    public interface IOperatorInitializationData
    {
        XmlDocument XML { get; }
    }
}
