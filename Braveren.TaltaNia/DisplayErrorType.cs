using System;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// None is zero.
    /// </summary>
    public enum DisplayErrorType
    {
        /// <summary>
        /// Zero, the default.
        /// </summary>
        None = 0,
        /// <summary>
        /// Unknown.
        /// </summary>
        Unknown = 1,
        /// <summary>
        /// Exception.
        /// </summary>
        Exception = 2,
        /// <summary>
        /// Plugin load failed.
        /// </summary>
        Smart_PluginLoadingFailed = 3,
        /// <summary>
        /// Plugin initialization failed.
        /// </summary>
        Smart_PluginInitializationFailed = 4,
        /// <summary>
        /// The smart generator could not adjust its parameters to the media.
        /// </summary>
        AdjustmentError = 5
    }
}
