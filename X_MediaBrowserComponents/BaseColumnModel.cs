/*
 * Holds the display state of one media browser column: its visibility, width, sort direction and
 * whether the view sorts by it. Each setter raises a property change. Each setter also sets a
 * dirty flag, which stays set until MarkClean is called. A caller can therefore tell whether any
 * column setting changed since it last applied or saved them.
 */
using Braveren.AppFramework.WPF;
using System.ComponentModel;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    public class BaseColumnModel : Model
    {
        public bool IsVisible
        {
            get { return _isVisible; }
            set
            {
                // The setter does not compare old and new values, so assigning the current value
                // still marks the column dirty and raises the change.
                this._isVisible = value; MarkDirty(); OnPropertyChanged("IsVisible");
            }
        }
        /// <summary>
        /// This is a fixed value and is not used to initialize ColumnWidth.
        /// </summary>
        public double DefaultColumnWidth { get { return 100; } }
        public double ColumnWidth
        {
            get { return _width; }
            set { this._width = value; MarkDirty(); OnPropertyChanged("ColumnWidth"); }
        }

        /// <summary>
        /// Get or set the sort order of the underlying view
        /// </summary>
        public ListSortDirection SortOrder
        {
            get { return this._sortOrder; }
            set { this._sortOrder = value; MarkDirty(); OnPropertyChanged("SortOrder"); }
        }

        /// <summary>
        /// Get or set that the view is sorting by this column.
        /// </summary>
        public bool IsSorting
        {
             get { return _isSorting; }
             set{ this._isSorting = value; MarkDirty(); OnPropertyChanged("IsSorting");}
        } 
        public bool IsDirty { get { return _isDirty; } }
        public void MarkClean() { _isDirty = false; }
        private void MarkDirty() { _isDirty = true; }
        public bool IsOptional 
        { 
            get { return true; }
        }
        #region private members

        bool _isSorting;
        /// <summary>
        /// A new column starts visible and unsorted, with a width of 0 rather than
        /// DefaultColumnWidth.
        /// </summary>
        bool _isVisible = true;
        double _width;
        ListSortDirection _sortOrder;
        bool _isDirty;
        #endregion private members
    }
}
