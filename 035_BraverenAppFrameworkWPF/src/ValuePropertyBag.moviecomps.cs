using System.Linq;

namespace Braveren.AppFramework
{
    public partial class ValuePropertyBag
    {
        /// <summary>
        /// Takes over the values of the other bag's properties that this bag has (bags below
        /// merged the same way); with addMissing the properties it lacks are added as they are.
        /// </summary>
        public void Merge(ValuePropertyBag other, bool addMissing)
        {
            if (other == null || other == this)
                return;

            foreach (ValuePropertyBase otherProperty in other._properties.ToArray())
            {
                ValuePropertyBase property = GetProperty(otherProperty.ID);
                if (property == null)
                {
                    if (addMissing)
                        AddProperty(otherProperty);
                    continue;
                }

                ValuePropertyBag bag = property as ValuePropertyBag;
                ValuePropertyBag otherBag = otherProperty as ValuePropertyBag;
                if (bag != null && otherBag != null)
                    bag.Merge(otherBag, addMissing);
                else if (bag == null && otherBag == null)
                    property.TextToValue(otherProperty.ValueToText());
            }
        }
    }
}
