using System.Windows;
using System.Resources;
using Braveren.AppFramework.Base;
using Braveren.AppFramework.Data;
using Braveren.AppFramework.WPF.ViewModel;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Holds only a view identifier string and has no behavior of its own.
    /// </summary>
    public class ValuePropertyBagConverterBase
    {
        string _viewGuid;
        public string ViewGuid { get { return _viewGuid; } set { _viewGuid = value; } }
    }
}
