/*
 * A menu list model for the DVD editor. It holds an observable collection of menu items, supports
 * selection and appending or inserting menus built from database objects, and has a delete
 * command. It links to chapter list and timeline models set from outside.
 */
using System.Windows.Input;
using System.ComponentModel;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework;
using System.Collections.ObjectModel;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia;
using System.Collections.Generic;
using System.Windows.Media;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.Api
{
    public interface IDVDMenuListModel : IModel, INotifyPropertyChanged, IBaseDVDEditorComponentsModel
    {
        int GetSelectedMenuIndex();
        SolidColorBrush SelectedMenuColor { get; }
        event MenuListActivatedDelegate MenuListActivated;
        bool IsMenuListEmpty { get; }
        void AppendMenuToList(IList<IDbObject> dbObjects);
        /// <summary>
        /// Inserts at InsertIndex, while AppendMenuToList adds at the end.
        /// </summary>
        void AddMenuCommand(IList<IDbObject> DbObjects, int InsertIndex);
        ICommand DeleteMenuCommand { get;}
        /// <summary>
        /// ObservableCollection raises change notifications on add and remove, so bound views
        /// follow the list.
        /// </summary>
        ObservableCollection<IMenuListItem> MenuList { get; }
        void SelectMenusCommand(IList<int> SelectedIndexes, SelectionType SelectionType);
        IDVDChapterListModel ChapterListModel { set; }
        IDVDTimelineModel TimelineModel { set; }
    }
}
