/*
 * Scrolls a tab strip one whole tab at a time instead of by a fixed line amount. Both line methods
 * find the first tab whose left edge is inside the ScrollViewer, then set the horizontal offset to
 * the panel-relative left edge of the tab before or after it.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Braveren.AppFramework.WPF
{
    public class ExtendedTabScrollInfo : SoftScrollInfo
    {
        private static Point _zero = new Point(0, 0);

        /// <summary>
        /// Example: tabs at X 0, 100 and 200 with the strip scrolled to 100; the tab at 100 is
        /// first visible (index 1), so the offset becomes 0. At index 0 or -1 nothing changes.
        /// </summary>
        public override void LineLeft()
        {
            var tabPanel = ContentElement as TabPanel;
            if ( tabPanel != null && tabPanel.Children.Count > 0 )
            {
                // Find first visible TabItem
                int firstVisibleTabItem = GetFirstVisibleTabItemIndex();
                if ( firstVisibleTabItem > 0 )
                {
                    Point point = (tabPanel.Children[firstVisibleTabItem - 1] as TabItem).TranslatePoint(_zero, tabPanel as UIElement);
                    SetHorizontalOffset( point.X );
                }
            }
        }

        public override void LineRight()
        {
            var tabPanel = ContentElement as TabPanel;
            if ( tabPanel != null && tabPanel.Children.Count > 0 )
            {
                int firstVisibleTabItem = GetFirstVisibleTabItemIndex();
                // Does nothing when no tab starts inside the viewer (-1) or the first visible tab
                // is already the last one.
                if ( firstVisibleTabItem != -1 && firstVisibleTabItem < tabPanel.Children.Count - 1 )
                {
                    Point point = (tabPanel.Children[firstVisibleTabItem + 1] as TabItem).TranslatePoint(_zero, tabPanel as UIElement);
                    SetHorizontalOffset( point.X );
                }
            }
        }

        /// <summary>
        /// Returns the index of the first TabItem that is entirely visible in the ScrollViewer.
        /// </summary>
        private int GetFirstVisibleTabItemIndex()
        {
            // A tab counts once its left edge, translated into ScrollOwner coordinates, is at X 0
            // or more. Children are taken in panel order, and -1 comes back when every tab starts
            // to the left of the viewer.
            TabPanel tabPanel = ContentElement as TabPanel;
            int index = 0;
            foreach ( TabItem tabItem in tabPanel.Children )
            {
                if ( tabItem.TranslatePoint( _zero, ScrollOwner ).X >= 0 ) 
                {
                    return index;
                }
                index++;
            }
            return -1;
        }
    }
}
