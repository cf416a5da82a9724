/*
 * Observable list of ShellItem objects for change-notifying bindings.
 */
using System.Collections.ObjectModel;

namespace Braveren.AppFramework.WPF.Shell
{
    public class ShellItemCollection : ObservableCollection<ShellItem>
    {
        public ShellItemCollection()
        {
        }
    }
}
