using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Result of an edit action. ErrorResult and SuccessResult hand out a new result each time,
    /// because the edit action handlers set CanDo on the result they got.
    /// </summary>
    public class EditActionResultBase : IEditActionResult, IEditActionErrorProcessor
    {
        public EditActionResultBase(bool canDo)
        {
            CanDo = canDo;
        }

        public static IEditActionResult ErrorResult
        {
            get { return new EditActionResultBase(false); }
        }

        public static IEditActionResult SuccessResult
        {
            get { return new EditActionResultBase(true); }
        }

        public bool CanDo { get; set; }

        public IEditActionErrorProcessor GetProcessor()
        {
            return this;
        }

        /// <summary>
        /// A plain failure has no message of its own.
        /// </summary>
        public virtual void ProcessError()
        {
        }
    }

    /// <summary>
    /// A failed edit action whose error is told to the user, e.g. an insert onto a locked track.
    /// Without an error type there is nothing to tell.
    /// </summary>
    public class EditActionMessageError : EditActionResultBase
    {
        public EditActionMessageError()
            : base(false)
        {
        }

        public EditActionMessageError(EditActionErrorTypes errorType, EditActions action)
            : base(false)
        {
            ErrorType = errorType;
            Action = action;
        }

        public EditActionErrorTypes? ErrorType { get; private set; }
        public EditActions Action { get; private set; }

        public override void ProcessError()
        {
            if (ErrorType == null)
                return;

            var errorHandler = PublicInterface.Get<IErrorHandler>();
            if (errorHandler == null)
                return;

            string caption = StringTranslator.GetString("MECNS.BasicTimelineControl.ErrorCaption");
            string actionName = EditActionsHelper.EditActionToString(Action);
            if (!string.IsNullOrEmpty(actionName))
                caption = caption + " - " + actionName;
            errorHandler.ReportModalError(Application.Current != null ? Application.Current.MainWindow : null, "MovieEditor",
                StringTranslator.GetString("MECNS.BasicTimelineControl.TrackLock"), caption);
        }
    }

    /// <summary>
    /// A transition that can't be inserted, e.g. onto a locked track.
    /// </summary>
    public class EditActionTransitionInsertMessageError : EditActionMessageError
    {
        public EditActionTransitionInsertMessageError(EditActionErrorTypes errorType)
            : base(errorType, EditActions.insertTransition)
        {
        }
    }
}
