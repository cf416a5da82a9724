/*
 * Abstract event data about a locked media item; handlers read its details and write only whether
 * use is permitted.
 */
using System;

namespace Braveren.TaltaNia
{
    /// <summary>
	/// Summary description for LockedMediaUsageEventArgs .
	/// </summary>
    public abstract class LockedMediaUsageEventArgs : EventArgs
    {
        public abstract Guid MediaGuid { get; }
        
        public abstract string FeatureName { get; }

        public abstract String FeatureUsage { get; }

        public abstract bool Permitted { set; }
    }
}
