using System.Collections.Generic;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// An engine object that is a list of other engine objects.
    /// </summary>
    public interface IObjectList<T> : IList<T>, IObjectSnapshot
    {
    }
}
