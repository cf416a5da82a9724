/*
 * Holds the stereoscopic mode and string collections of feature, product and system information,
 * alongside an action enum of None, Hide and Disable.
 */
using System.Collections.Generic;

namespace Braveren.TaltaNia
{
    public enum ConditionAction
    {
        None = 0,
        Hide = 1,
        Disable = 2
    }

    public interface IConditionEnvironment
    {
        StereoscopicType Stereoscopic { get; set; }
        ICollection<string> FeatureMatrix { get; set; }
        ICollection<string> ProductInfo { get; set; }
        ICollection<string> SystemInfo { get; set; }
    }
}
