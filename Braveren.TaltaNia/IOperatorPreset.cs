/*
 * A stored operator preset: parameter values as strings keyed by parameter ID, name, description
 * and mask strings, and its XML.
 */
using System.Xml;

namespace Braveren.TaltaNia
{
    public interface IOperatorPreset
    {
        string GetParameterValue(int parameterId);
        /// <summary>
        /// Has the same signature as the editor elements' condition check, run against an operator
        /// property at a time position.
        /// </summary>
        ConditionAction CheckConditions(IOperatorProperty iOP, MTime pos, IConditionEnvironment env);

        // internal properties
        int PresetID { get; }
        string PresetName { get; }
        string PresetAspectMask { get; }
        string PresetHostMask { get; }
        string PresetTimecodeMask { get; }
        int PresetEditable { get; }
        string PresetDescription { get; }
        string Group { get; }
        bool ResetToDefault { get; }

        XmlDocument XML { get; }
    }
}
