/*
 * An ObjectDataProvider whose initialization does not start the initial query. The constructor
 * turns IsInitialLoadEnabled off, BeginInit then takes a refresh deferral, and EndInit releases
 * that deferral in place of the base end-of-initialization step.
 */
namespace Braveren.AppFramework.WPF
{
    #region Using Directives
    using System;
    using System.Windows.Data;
    using System.Diagnostics.CodeAnalysis;
    #endregion

    public class BraverenObjectDataProvider : ObjectDataProvider
    {
        /// <summary>
        /// Deferral handle from BeginInit; it is non-null only between BeginInit and EndInit, and
        /// only when initial load was disabled.
        /// </summary>
        private IDisposable m_Defer;

        public BraverenObjectDataProvider()
        {
            IsInitialLoadEnabled = false;
        }

        [SuppressMessage(
            "Microsoft.Design", 
            "CA1062:Validate arguments of public methods", 
            MessageId = "0", 
            Justification = "Validation done in base class.")]
        protected override void BeginInit()
        {
            if (!IsInitialLoadEnabled)
            {
                m_Defer = DeferRefresh();
            }
            base.BeginInit();
        }

        [SuppressMessage(
            "Microsoft.Design",
            "CA1062:Validate arguments of public methods",
            MessageId = "0",
            Justification = "Validation done in base class.")]
        protected override void EndInit()
        {
            // When a deferral was taken, base.EndInit is skipped; it runs only if
            // IsInitialLoadEnabled was true when BeginInit ran.
            if (m_Defer != null)
            {
                m_Defer.Dispose();
                m_Defer = null;
            }
            else
            {
                base.EndInit();
            }
        }
    }
}
