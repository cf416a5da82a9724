/*
 * Declares the contracts that plug behaviour into the framework's controls: apply/cancel editing,
 * drag sources and drop targets, drawing tools fed by a mouse source, element pooling, text
 * trimming, shell browsing and wave data access. The draw pair works together: an IDrawTools holds
 * an IDrawSource as its DrawTarget. Its three handler methods have the exact signatures of that
 * source's three mouse events, so they can be attached to them directly.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
    public interface IApplyCancel
    {
        bool ApplyChanges();
        bool CancelChanges();
    }

    public interface ICommandTrigger
    {
        void Initialize(FrameworkElement source);
    }

    public interface IDragSourceAdvisor
    {
        UIElement SourceUI { get; set; }
        DragDropEffects SupportedEffects { get; }
        /// <summary>
        /// These members are each called with the element being dragged. GetDataObject supplies the
        /// payload and GetVisualFeedback supplies the element shown during the drag, while
        /// FinishDrag later receives the effect the drop ended with.
        /// </summary>
        DataObject GetDataObject(UIElement draggedElt);
        UIElement GetVisualFeedback(UIElement draggedElt);
        void FinishDrag(UIElement draggedElt, DragDropEffects finalEffects);
        bool IsDraggable(UIElement dragElt);
    }

    public interface IDrawSource
    {
        event MouseButtonEventHandler SourceMouseDown;
        event MouseEventHandler SourceMouseMove;
        event MouseButtonEventHandler SourceMouseUp;
    }

    public interface IDrawTools
    {
        IDrawSource DrawTarget { get; set; }
        void OnTargetMouseDown(object sender, MouseButtonEventArgs e);
        void OnTargetMouseMove(object sender, MouseEventArgs e);
        void OnTargetMouseUp(object sender, MouseButtonEventArgs e);
    }

    public interface IDropTargetAdvisor
    {
        UIElement TargetUI { get; set; }
        bool IsValidDataObject(IDataObject obj);
        void OnDropCompleted(object sender, DragEventArgs args, Point dropPoint);
    }

    public interface IFloatView : INotifyPropertyChanging
    {
        string FloatTitle { get; set; }
        bool IsFloat { get; set; }
        Window FloatWindowOwner { get; set; }
    }

    public interface IFrameworkElementPool
    {
        void AddElement(FrameworkElement elem);
        FrameworkElement NextElement { get; }
    }

    public interface INotifyContainedCollectionChanged
    {
        event ContainedCollectionChangedEventHandler ContainedCollectionChanged;
    }

    public interface IPathTrimmingStrategy
    {
        /// <summary>
        /// Text measurement is passed in as a function, so the strategy can try candidate strings
        /// against targetWidth without knowing the font or culture used to build the FormattedText.
        /// </summary>
        string GetTrimmedText(string text, double targetWidth, Func<string, FormattedText> getFormattedTextFunc);
    }

    public interface IShellBrowseControlHelper
    {
        /// <summary>
        /// Both results come back through out parameters, and a null checkedStatus gives a third
        /// state beside true and false.
        /// </summary>
        void GetDirCheckedStatus(string path, out bool? checkedStatus, out bool directoryEmpty);
    }

    public interface ITimePosition
    {
        TimeSpan StartTime { get; set; }
        TimeSpan EndTime { get; set; }
    }

    public interface IWaveData
    {
        bool GetInfo(double SamplesPerSec, out WaveFormat OutFormat, out int Bytes);
        bool GetAudioDuckingSamples(out WaveFormat OutFormat, long StartSample, long Samples);
        ICacheRequest GetData(ICacheDataTarget Target, WaveFormat OutFormat, long StartSample, long Samples);
        byte[] SamplesData { get; }
    }
}
