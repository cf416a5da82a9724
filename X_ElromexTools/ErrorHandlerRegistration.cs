/*
 * Registers the error handling extender: it declares IControlPanel and IPixieHandler as
 * dependencies and IErrorHandler as what it publishes. Init registers the view factory, adds the
 * handler's model to the control panel when one is available, and publishes the single
 * ErrorHandler. ErrorHandler passes every report to its ErrorHandlerMainModel with an ErrorType
 * chosen by the calling method. It then raises ErrorEntryAdded with the entry the model returned.
 */
using System.Windows;

namespace Braveren.NGStudio.ElromexTools
{
    using System;

    using Api;
    using AppFramework;
    using AppFramework.WPF;

    using StringTranslator = AppFramework.WPF.StringTranslator;


    public class ErrorHandlerRegistration : ExtenderRegistration
    {
        /// <summary>
        /// Interface names returned by GetDependencies; both arrays are shared static instances,
        /// not copies.
        /// </summary>
        private static readonly string[] dependon = new string[] { "IControlPanel", "IPixieHandler" };
        private static readonly string[] publish = new string[] { "IErrorHandler" };

        /// <summary>
        /// Assigned in Init from ErrorHandler.Instance and used for the control panel entry and the
        /// published interface.
        /// </summary>
        static ErrorHandler _errorHandler = null;

        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;

            return Error.NoError;
        }
        public override Error Init()
        {
            ModelViewManager.RegisterView(new ErrorHandlerViewFactory());
            _errorHandler = ErrorHandler.Instance;

            IControlPanel controlPanel = PublicInterface.Get<IControlPanel>();
            // Without a published control panel the entry is skipped, but the handler is still
            // published below.
            if ( null != controlPanel)
            {
                string GetString = StringTranslator.GetString("ElromexTools.ErrorHandling");
                controlPanel.Register(100, GetString, "", 0, _errorHandler.Model, "", null);
            }

            PublicInterface.Publish<IErrorHandler>(_errorHandler);

            return Error.NoError;
        }

        public override Error PostInit()
        {
            return Error.NoError;
        }

        public override Error ShutDown()
        {
            return base.ShutDown();
        }
    }

    /// <summary>
    /// Only one instance exists: the constructor is private and the static initializer creates the
    /// instance; every report method ends in Model.Report.
    /// </summary>
    public sealed class ErrorHandler : IErrorHandler
    {
        public ErrorHandlerMainModel Model
        {
            get
            {
                return _model;
            }
        }

        public static ErrorHandler Instance
        {
            get { return _instance; }
        }


        static readonly ErrorHandler _instance = new ErrorHandler();
        ErrorHandlerMainModel _model = new ErrorHandlerMainModel();

        private ErrorHandler()
        {
        }

        #region IErrorHandler Members

        public string Description
        {
            get { return "Error Handler"; }
        }

        public ErrorModalResponse ReportModalError(object ownerWindow, string category, string errorText, string caption, ErrorModalOptions errorModalOptions, ErrorModalResponse defaultResponce = ErrorModalResponse.None)
        {
            ErrorEntry errorEntry = null;
            // The owner is cast with as, so an owner that is not a Window reaches the model as
            // null.
            ErrorModalResponse errorModalResponse = Model.Report(ownerWindow as Window, category, ErrorType.Failure, errorText, caption, errorModalOptions, out errorEntry, defaultResponce);
            // The event is raised only when there are subscribers, after Model.Report returns,
            // with the entry Model.Report set through its out parameter.
            if (ErrorEntryAdded != null)
                ErrorEntryAdded(this, new ErrorHandlerEventArgs(errorEntry));
            return errorModalResponse;
        }

        /// <summary>
        /// Same as the full overload with ErrorModalResponse.None as the default response.
        /// </summary>
        public ErrorModalResponse ReportModalError(object ownerWindow, string category, string errorText, string caption, ErrorModalOptions errorModalOptions)
        {
            return ReportModalError(ownerWindow, category, errorText, caption, errorModalOptions, ErrorModalResponse.None);
        }

        /// <summary>
        /// Uses Ok options with Ok as the default response and discards the returned response.
        /// </summary>
        public void ReportModalError(object ownerWindow, string category, string errorText, string caption)
        {
            ReportModalError(ownerWindow, category, errorText, caption, ErrorModalOptions.Ok, ErrorModalResponse.Ok);
        }


        public void ReportWarning(string category, string errorText, string caption)
        {
            Report(category, ErrorType.Warning, errorText, caption);
        }

        public void ReportInfo(string category, string errorText, string caption)
        {
            Report(category, ErrorType.Info, errorText, caption);
        }

        public void LogInfo(string category, string errorText)
        {
            // Logged as UsageInfo with an empty caption.
            Report(category, ErrorType.UsageInfo, errorText, "");
        }

        /// <summary>
        /// Shared path for non-modal reports: it passes no owner window and ErrorModalOptions.None,
        /// and ignores the response the model returns.
        /// </summary>
        private void Report(string category, ErrorType errorType, string errorText, string caption)
        {
            ErrorEntry errorEntry = null;
            Model.Report(null, category, errorType, errorText, caption, ErrorModalOptions.None, out errorEntry, ErrorModalResponse.None);
            if (ErrorEntryAdded != null)
                ErrorEntryAdded(this, new ErrorHandlerEventArgs(errorEntry));
        }

        public event EventHandler<ErrorHandlerEventArgs> ErrorEntryAdded;

        #endregion
    }

}
