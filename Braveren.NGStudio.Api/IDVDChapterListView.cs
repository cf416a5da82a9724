/*
 * A chapter list view that accepts a framework element as an overlay drop control through a
 * write-only property.
 */
using System.ComponentModel;
using Braveren.AppFramework.WPF;
using System.Windows;

namespace Braveren.NGStudio.Api
{
    public interface IDVDChapterListView : IView, INotifyPropertyChanged
    {
        FrameworkElement OverlayDropControl { set; }
    }
}
