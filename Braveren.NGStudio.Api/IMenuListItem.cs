using System.ComponentModel;
using System.Windows.Media;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// One DVD menu in the menu list; it raises PropertyChanged when a value changes.
    /// </summary>
    public interface IMenuListItem : INotifyPropertyChanged
    {
        ID PageRendererID { get; set; }
        uint Index { get; set; }
        string Name { get; set; }
        ID ObjectId { get; set; }
        IImageSource MenuThumbnail { get; set; }
        SolidColorBrush Color { get; set; }
        bool IsReachable { get; set; }
        bool IsSelected { get; set; }
        bool IsButtonTarget { get; set; }
        eNextPreviousButtonState NextButtonState { get; set; }
        eNextPreviousButtonState PreviousButtonState { get; set; }
        bool IsPartOfSceneSelection { get; set; }
        bool IsAutoMode { get; set; }
        bool IsLoading { get; set; }
        bool IsReloading { get; set; }

        void UpdateGroupLinkVisible();
    }
}
