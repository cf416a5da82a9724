/*
 * Describes the columns of a media browser: sort keys, a factory delegate that creates column
 * models, the column model itself and a field view. The column model turns a database record into
 * displayed content and keeps width, visibility and sort state.
 */
using System.ComponentModel;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Each key has an explicit number, so reordering members leaves values unchanged; None is zero
    /// and so the value of an unset key.
    /// </summary>
    public enum BrowserSortKey
    {
        None = 0,
        DirectoryName = 1,
        FileName = 2,
        Rating = 3,
        FileSize = 4,
        CreationDate = 5,
        ModifiedDate = 6,
        Tags = 7,
        Collections = 8,
        AssetType = 9,
        FileExtension = 10,
        EffectGroup = 11,
        Duration = 12,
        Usage = 13,
        Library = 14,
        Project = 15,
        CreationTime = 16,
        CreationTimeSubGroup = 17,
        LibrarySubGroup = 18
    }

    public delegate IBrowserColumnModel BrowserColumnModelCreateDelegate();

    public interface IBrowserColumnModel : IModel, INotifyPropertyChanged
    {
        string ColumnName { get; }
        string ColumnLabel { get; }
        bool IsOptional { get; }
        bool IsVisible { get; set; }
        double ColumnWidth { get; set; }
        double DefaultColumnWidth { get; }
        BrowserSortKey SortKey { get; }
        ListSortDirection SortOrder { get; set; }
        bool IsSorting { get; set; }

        /// <summary>
        /// Returns what this column shows for one database record; the object return type lets each
        /// column yield text, numbers or other content.
        /// </summary>
        object GetFieldContent(DbRecord record);

        /// <summary>
        /// IsDirty is a flag that MarkClean resets.
        /// </summary>
        bool IsDirty { get; }
        void MarkClean();
    }

    public interface IBrowserColumnFieldView : IView, INotifyPropertyChanged
    {
        void UpdateContent(IBrowserItemModel itemModel);
    }
}
