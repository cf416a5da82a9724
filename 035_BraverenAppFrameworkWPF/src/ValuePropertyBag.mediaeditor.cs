using System.Collections;

namespace Braveren.AppFramework
{
    /// <summary>
    /// A bag is a list of its properties: a view can show them as items (the crop's inspector).
    /// </summary>
    public partial class ValuePropertyBag : IEnumerable
    {
        /// <summary>
        /// The bag's property at the position.
        /// </summary>
        public ValuePropertyBase this[int index]
        {
            get { return _properties[index]; }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _properties.GetEnumerator();
        }
    }

    /// <summary>
    /// A value property kept within a range.
    /// </summary>
    public interface ValuePropertyRange<TValue, TRange>
    {
        TValue Value { get; set; }
        TRange MinRange { get; }
        TRange MaxRange { get; }
    }
}
