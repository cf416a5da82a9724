using System.Collections.Generic;
using System.Windows.Threading;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.Smart
{
    /// <summary>
    /// The smart model as the bar tool creates it: a model that notifies on the UI dispatcher.
    /// </summary>
    public interface ISmartModel : IModel
    {
        Dispatcher UiDispatcher { get; set; }
    }

    /// <summary>
    /// Smart movie: video and pictures, made into a movie.
    /// </summary>
    public interface IMovieSmartModel : ISmartModel
    {
    }

    /// <summary>
    /// Smart slideshow: pictures, made into a slideshow.
    /// </summary>
    public interface ISlideSmartModel : ISmartModel
    {
    }

    /// <summary>
    /// Controls that follow the bar tool's opening and closing.
    /// </summary>
    public interface IToolObserver
    {
        void Opening();
        void Closing();
    }

    /// <summary>
    /// What the user asked of the smart project: the output actions of the bar tool, and a clip's
    /// own preview.
    /// </summary>
    public enum OutAction
    {
        Preview,
        Editor,
        Export,
        Save,
        PreviewClip,
    }

    public enum TransformationResult
    {
        Success,
        Error,
        Cancel,
    }

    /// <summary>
    /// State of the generated movie: Empty while the project has no video, NotReady until it is
    /// generated, Ready when it matches the project, ParametersChanged when only the theme
    /// settings changed since.
    /// </summary>
    public enum SmartDocumetState
    {
        NotReady,
        Empty,
        Transforming,
        Ready,
        ParametersChanged,
    }

    public enum ModelStates
    {
        NeedInit,
        Inited,
    }

    public enum MediaObjectsChangedState
    {
        None,
        Moved,
        Deleted,
    }

    /// <summary>
    /// The zones the Tab key steps through, in this order.
    /// </summary>
    public enum FocusedZone
    {
        MediaSelector,
        PreviewButton,
        EditButton,
        ExportButton,
        ThemeSettings,
        VideoSettings,
        ClearButton,
    }

    /// <summary>
    /// What the bar tool opens once it is closed.
    /// </summary>
    public enum ClosingState
    {
        None,
        Export,
        EditMore,
    }

    public enum MediaSelectorType
    {
        Media,
        Audio,
    }

    /// <summary>
    /// The stages of the progress display, and the generator's stages they stand for.
    /// </summary>
    public class SmartProgress
    {
        public enum Stage
        {
            None,
            Transforming,
            AnalyzingMedia,
            CreatingMovie,
            Completed,
            Canceled,
            Failure,
        }

        public static Stage GetStageFromThemeProgress(UpdateEventArgs.SMARTStage smartStage)
        {
            switch (smartStage)
            {
                case UpdateEventArgs.SMARTStage.Transforming: return Stage.Transforming;
                case UpdateEventArgs.SMARTStage.AnalyzingMedia: return Stage.AnalyzingMedia;
                case UpdateEventArgs.SMARTStage.EDLCreation:
                case UpdateEventArgs.SMARTStage.EDLCompilation: return Stage.CreatingMovie;
                case UpdateEventArgs.SMARTStage.Completed: return Stage.Completed;
                case UpdateEventArgs.SMARTStage.Canceled: return Stage.Canceled;
                case UpdateEventArgs.SMARTStage.Failure: return Stage.Failure;
            }
            return Stage.None;
        }
    }

    /// <summary>
    /// An output action of the bar tool: the button the library bar shows for it.
    /// </summary>
    public class SmartToolAction
    {
        public SmartToolAction(int id, OutAction action, string label, string toolTip)
        {
            Id = id;
            Action = action;
            Label = label;
            ToolTip = toolTip;
        }

        public int Id { get; private set; }
        public OutAction Action { get; private set; }
        public string Label { get; private set; }
        public string ToolTip { get; private set; }
    }

    public static class SmartActionsUtil
    {
        public static readonly List<SmartToolAction> SmartToolActions = new List<SmartToolAction>
        {
            new SmartToolAction(1, OutAction.Preview, "Preview", "Make the movie and play it"),
            new SmartToolAction(2, OutAction.Editor, "Edit", "Make the movie and open it in the movie editor"),
            new SmartToolAction(3, OutAction.Export, "Export", "Make the movie and export it"),
        };
    }
}
