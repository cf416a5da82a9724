/*
 * Resizes a WPF Grid's column collection to a requested count, appending Auto-width columns when
 * there are too few and trimming from the end when there are too many, so existing leading columns
 * keep their widths.
 */
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    class GridColumnHelper
    {


        // Adds or removes columns in a grid to make its count match the specified count
        //
        public static void SyncHeaderGridColumnCount(Grid grid, int newColumnCount)
        {
            // A null grid is ignored without error.
            if (grid != null)
            {
                var oldColumnCount = grid.ColumnDefinitions.Count;
                // Example: 3 columns and a request for 5 give delta 2, so two columns are added; a
                // request for 1 gives delta -2, so RemoveRange(1, 2) drops the last two.
                var delta = newColumnCount - oldColumnCount;
                if (delta > 0)
                {
                    // Add
                   for (int i=0 ; i<delta ; i++)
                    {
                        var defn = new ColumnDefinition();
                        defn.Width =  System.Windows.GridLength.Auto;
                        grid.ColumnDefinitions.Add(defn);
                    }
                }
                else if (delta < 0)
                {
                    // Remove
                    grid.ColumnDefinitions.RemoveRange(oldColumnCount+delta, -delta);
                }
            }
        }
    }
}
