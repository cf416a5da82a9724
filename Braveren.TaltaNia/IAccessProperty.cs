/*
 * Gives access to an operator's property, inputs, initialization data and editor description, and
 * to its full property set as XML. Each call picks its data by a SourceCategories value.
 */
using System.Xml;

namespace Braveren.TaltaNia
{
    public interface IAccessProperty : IObjectSnapshot, IQueryInterface
    {
        IOperatorProperty GetProperty(SourceCategories type);
        IOperatorInputs GetInputs(SourceCategories type);
        IOperatorInitializationData GetInitializationData(SourceCategories type);
        IOperatorEditorDescription GetEditorDescription(SourceCategories type);
        XmlDocument GetFullPropertyXML(SourceCategories type);
    }
}
