using System;

namespace Braveren.AppFramework
{
    /// <summary>
    /// The error handler (ElromexTools' ErrorHandler publishes it): reports are logged, modal ones
    /// are asked through a message box first; ErrorEntryAdded tells of each logged entry.
    /// </summary>
    public interface IErrorHandler : IPublicInterface
    {
        ErrorModalResponse ReportModalError(object ownerWindow, string category, string errorText, string caption, ErrorModalOptions errorModalOptions, ErrorModalResponse defaultResponce = ErrorModalResponse.None);
        ErrorModalResponse ReportModalError(object ownerWindow, string category, string errorText, string caption, ErrorModalOptions errorModalOptions);
        void ReportModalError(object ownerWindow, string category, string errorText, string caption);
        void ReportWarning(string category, string errorText, string caption);
        void ReportInfo(string category, string errorText, string caption);
        void LogInfo(string category, string errorText);
        event EventHandler<ErrorHandlerEventArgs> ErrorEntryAdded;
    }

    /// <summary>
    /// The kind of a report. The names of one kind stand for the same value.
    /// </summary>
    public enum ErrorType
    {
        Level_Info,
        Level_InfoModal,
        Level_WarningModal,
        Level_ErrorModal,
        UsageInfo,
        Info = Level_Info,
        Warning = Level_WarningModal,
        ErrorTypeWarning = Level_WarningModal,
        Failure = Level_ErrorModal,
        ErrorTypeError = Level_ErrorModal
    }

    /// <summary>
    /// The buttons a modal report offers; NoModal (None) only logs it.
    /// </summary>
    [Flags]
    public enum ErrorModalOptions
    {
        NoModal = 0,
        None = NoModal,
        OK = 1,
        Ok = OK,
        Cancel = 2,
        OKCancel = OK | Cancel,
        YesNo = 4,
        YesNoOptions = YesNo,
        YesNoCancel = YesNo | Cancel,
        RetryCancel = 8 | Cancel,
        ConfirmationDialog = 16
    }

    public enum ErrorModalResponse
    {
        None,
        Ok,
        Cancel,
        Yes,
        No,
        Retry
    }

    /// <summary>
    /// One logged report.
    /// </summary>
    public class ErrorEntry
    {
        public DateTime dtDate;
        public string componentName;
        public ErrorType errorType;
        public string errorText;
        public string caption;
        public ErrorModalOptions errorModal;
        public ErrorModalResponse modalResponse;
    }

    public class ErrorHandlerEventArgs : EventArgs
    {
        public ErrorHandlerEventArgs(ErrorEntry entry)
        {
            Entry = entry;
        }

        public ErrorEntry Entry { get; private set; }
    }
}
