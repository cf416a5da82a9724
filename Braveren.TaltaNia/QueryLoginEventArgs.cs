/*
 * Carries login prompt options and results between the raiser and handlers through settable
 * properties, plus a public Login field.
 */
using System;

namespace Braveren.TaltaNia
{
    public class QueryLoginEventArgs : EventArgs
    {
        /// <summary>
        /// Create this instance.
        /// </summary>
        public QueryLoginEventArgs()
        {
            ShowRememberMe = false;
            ShowKeepMeSignedIn = false;
            ForceLogin = false;
            UserCancelled = false;
        }

        public IUploadLogin Login;

        public bool IsULLogin
        { get; set; }

        public string ProviderName
        { get; set; }

        public string StorageCookie
        { get; set; }

        public string URL
        { get; set; }

        public string UserName
        { get; set; }

        public string Password
        { get; set; }

        public string CopyrightText
        { get; set; }

        public string GetAccountURL
        { get; set; }

        public string PasswordHelpURL
        { get; set; }

        public string CopyRightURL
        { get; set; }

        public string TermsOfUseURL
        { get; set; }

        public bool ShowRememberMe
        { get; set; }

        public bool ShowKeepMeSignedIn
        { get; set; }

        public bool ForceLogin
        { get; set; }

        public bool ShowLoginFailed
        { get; set; }

        public bool UserCancelled
        { get; set; }
    }
}
