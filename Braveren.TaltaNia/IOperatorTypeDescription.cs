using System;
using System.Collections.Generic;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Static type information for an operator, taken from its effect description file.
    /// </summary>
    public interface IOperatorTypeDescription
    {
        // Basic properties of the op.
        OperatorId ID { get; }
        string name { get; }
        string description { get; }

        // The basic operator type.
        OperatorUsage Usage { get; }

        OperatorCategory Category { get; }

        // The user interface group that this
        // operator belongs to.
        string group { get; }

        // The user interface order index for
        // this operator amongst other operiators 
        // within the same group.
        int order { get; }

        /// <summary>
        /// Names and positions an icon inside an icon strip. piconindex is the slot and piconwitdh
        /// is the width of one slot.
        /// </summary>
        string piconname { get; }
        int piconindex { get; }
        int piconwitdh { get; }

        // The effect's runtime range
        MTime Start { get; }
        MTime End { get; }

        /// <summary>
        /// Thumbnail positions inside the effect's runtime range, from Start to End.
        /// </summary>
        MTime ThumbnailPosition { get; }
        MTime ThumbnailInPosition { get; }
        MTime ThumbnailOutPosition { get; }

        // [Suggestion] The intended flow of group information to the effect.
        SourceCategories SupportedSourceCategories { get; }

        // Additional data files included in the distribution.
        // A list of file paths relative to the effect file.
        IList<string> ExternalSourceFiles { get; }

        // A string identifying the engine runtime required by this effect.
        string Host { get; }

        // Timestamp of the last modification of the effect file.
        DateTime TimeStamp { get; }

        IList<string> Presets { get; }

        /// <summary>
        /// Returns the icon file for one preset. The preset id must be one known to this operator
        /// type.
        /// </summary>
        string GetPresetPiconFilename(int PresetID);

        string ExclusivePresenterName { get; }
        string XMLPath { get; }
		DateTime CreationTime { get; }
        string ExternalHelp { get; }
        IList<string> SystemTags{ get; }
    }
}
