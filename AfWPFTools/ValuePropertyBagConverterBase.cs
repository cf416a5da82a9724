/*
 * Holds only a view identifier string as a settable property, with no other behavior.
 */
using System.Windows;
using System.Resources;

namespace Braveren.AppFramework.WPF
{
    public class ValuePropertyBagConverterBase
    {
        string _viewGuid;
        public string ViewGuid { get { return _viewGuid; } set { _viewGuid = value; } }
    }
}
