/*
 * An editor element for one control: its ControlType, the parameter IDs it edits, a lock ID and
 * string attributes looked up by key.
 */
using System;
using System.Collections.Generic;

namespace Braveren.TaltaNia
{
    public interface IOperatorEditorControlDescription : IOperatorEditorElement
    {
        ControlType Type { get; }
        IList<int> ParameterIDs { get; }
        int LockID { get; }

        string GetAttribute(string key);
        /// <summary>
        /// Turns a ParameterValue into a string.
        /// </summary>
        string TranslateValue(ParameterValue value);
    }
}
