/*
 * An editor element whose own content is a list of child elements.
 */
using System.Collections.Generic;

namespace Braveren.TaltaNia
{
    public interface IOperatorEditorToolsDescription : IOperatorEditorElement
    {
        IList<IOperatorEditorElement> Elements { get; }
    }
}
