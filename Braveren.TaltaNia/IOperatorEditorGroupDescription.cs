/*
 * An editor element that nests further elements, with a GroupInitialState and a usage string.
 */
using System.Collections.Generic;

namespace Braveren.TaltaNia
{
    public interface IOperatorEditorGroupDescription : IOperatorEditorElement
    {
        IList<IOperatorEditorElement> Elements { get; }
        GroupInitialState InitialState { get; }
        string usage { get; }
    }
}
