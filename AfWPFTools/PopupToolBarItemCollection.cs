/*
 * Names an observable list of PopupToolBarItem as its own type, so PopupToolBar can hook its
 * change events as ItemsSource; each constructor hands the given items to ObservableCollection's
 * matching base constructor.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Braveren.AppFramework.WPF
{
    public class PopupToolBarItemCollection : ObservableCollection<PopupToolBarItem>
    {
        public PopupToolBarItemCollection()
            : base()
        { }

        public PopupToolBarItemCollection(IEnumerable<PopupToolBarItem> collection)
            : base(collection)
        { }

        public PopupToolBarItemCollection(List<PopupToolBarItem> list)
            : base(list)
        { }
    }
}
