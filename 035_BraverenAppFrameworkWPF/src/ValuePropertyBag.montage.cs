using System.Collections.Generic;

namespace Braveren.AppFramework
{
    public partial class ValuePropertyBag
    {
        /// <summary>
        /// The bag's own properties in order, so that callers can walk a bag with foreach.
        /// </summary>
        public IEnumerator<ValuePropertyBase> GetEnumerator()
        {
            return _properties.GetEnumerator();
        }
    }
}
