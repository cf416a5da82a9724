/*
 * A chapter list model for the DVD editor. It receives its timeline and player models through
 * write-only setters, reports whether a chapter or return chapter lies under the playhead, and
 * exposes add and delete commands for chapters and returns. It also raises RequestMenuView.
 */
using System.ComponentModel;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using ICommand = System.Windows.Input.ICommand;

namespace Braveren.NGStudio.Api
{
    public interface IDVDChapterListModel : IModel, INotifyPropertyChanged, IBaseDVDEditorComponentsModel
    {
        IDVDTimelineModel TimelineModel { set; }
        IBasePlayerModel TimelinePlayerModel { set; }
        bool IsChapterUnderPlayhead { get; }
        bool IsReturnChapterUnderPlayhead { get; }
        ICommand AddChapterCommand { get; }
        ICommand DeleteChapterCommand { get; } 
        ICommand CreateReturnCommand { get; }
        ICommand DeleteReturnCommand { get; } 

        event RequestMenuViewDelegate RequestMenuView;  
        int ChapterCount { get; } 
        /// <summary>
        /// Nullable, so it may hold no menu index at all.
        /// </summary>
        uint? TargetMenuIndexOfSelectedReturn { get; } 
    }
}
