/*
 * An editor element for one tool: its ToolType, the parameter IDs it edits and string attributes
 * looked up by key.
 */
using System;
using System.Collections.Generic;

namespace Braveren.TaltaNia
{
    public interface IOperatorEditorToolDescription : IOperatorEditorElement
    {
        ToolType Type { get; }
        IList<int> ParameterIDs { get; }

        string GetAttribute(string key);
    }
}
