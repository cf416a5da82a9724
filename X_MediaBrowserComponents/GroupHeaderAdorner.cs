using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// What BrowserGroupPanel knows of one of its groups: name, key, item counts, collapse state
    /// and the size of its header.
    /// </summary>
    public class BrowserGroupInfo
    {
        public int GroupIndex { get; set; }
        public BrowserSortKey GroupKey { get; set; }
        public string GroupName { get; set; }
        public bool IsCollapsed { get; set; }
        public int Index { get; set; }
        public int ItemCount { get; set; }
        public int SelectedCount { get; set; }
        public Size HeaderSize { get; set; }
    }

    /// <summary>
    /// Draws the header of one group of a BrowserGroupPanel over the panel, as GroupHeader draws
    /// it, from the group's current info.
    /// </summary>
    internal class GroupHeaderAdorner : Adorner
    {
        private readonly BrowserGroupPanel _groupPanel;
        private readonly int _groupIndex;
        private readonly GroupHeader _header = new GroupHeader();
        private BrowserGroupInfo _groupInfo;

        public GroupHeaderAdorner(BrowserGroupPanel groupPanel, int groupIndex)
            : base(groupPanel)
        {
            _groupPanel = groupPanel;
            _groupIndex = groupIndex;
            IsHitTestVisible = false;
            UpdateFromGroupInfo();
        }

        public bool IsPointOverExpandArrow(Point point)
        {
            return _header.IsPointOverExpandArrow(point);
        }

        public void UpdateFromGroupInfo()
        {
            _groupInfo = _groupPanel.GetGroupInfo(_groupIndex);
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext drawingContext)
        {
            if (_groupInfo == null)
                return;
            _header.Draw(drawingContext, _groupInfo.GroupKey, _groupInfo.GroupName, _groupInfo.IsCollapsed,
                         _groupInfo.ItemCount, _groupInfo.SelectedCount, _groupInfo.HeaderSize, 0);
        }
    }
}
