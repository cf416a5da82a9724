/*
 * An enumerable sequence of items that also reports its count.
 */
using System.Collections.Generic;

namespace Braveren.TaltaNia
{
    public interface IItemList<T> : IEnumerable<T>
    {
        int Count { get; }
    }
}
