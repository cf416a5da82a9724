/*
 * Observable list of chapter items that also lets callers raise two parameterless notifications to
 * subscribed handlers: one for z-order updates and one for a full refresh.
 */
using System.Collections.ObjectModel;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    public class ChapterListCollection : ObservableCollection<IChapterListItem>
    {
        #region Events
        public event ListUpdateZOrderHandler ListUpdateZOrder = null;
        public event ListRefreshHandler ListRefresh = null;
        #endregion // Events

        #region Event Handling

        /// <summary>
        /// Does nothing when no handler is attached; otherwise every subscriber runs synchronously,
        /// in subscription order, before this call returns.
        /// </summary>
        public void UpdateZOrder()
        {
            if(null != ListUpdateZOrder)
            {
                ListUpdateZOrder();
            }
        }
        
        public void Refresh()
        {
            if(null != ListRefresh)
            {
                ListRefresh();
            }
        }

        #endregion Event Handling
    }
}
