/*
 * Passes a read-only show-settings flag to handlers and lets them report cancellation through
 * UserCancelled, which starts false.
 */
using System;

namespace Braveren.TaltaNia
{
    public class QuerySettingsEventArgs :EventArgs
    {
        public QuerySettingsEventArgs(bool querySettings)
        {
            ShowAfterExportSettings = querySettings;
            UserCancelled =false ;
        }

        public bool ShowAfterExportSettings
        {
            get; private set;
        }

        public bool UserCancelled
        {
            get; set;
        }
    }
}
