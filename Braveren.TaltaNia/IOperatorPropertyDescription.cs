using System.Collections.Generic;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Caption and detail lines for displaying an operator.
    /// </summary>
    public interface IOperatorPropertyDescription
    {
        // Informational attributes of the op.
        string Caption { get; }
        IList<string> Details { get; }
    }
}
