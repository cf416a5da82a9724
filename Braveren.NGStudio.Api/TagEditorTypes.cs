using System;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Defines which tags are checked in the tag editor.
    /// </summary>
    [Flags]
    public enum TagCheckMode
    {
        /// <summary>
        /// Combinable flags; None leaves no tag checked.
        /// </summary>
        None        = 0x0,
        List        = 0x1,
        All         = 0x2,
        /// <summary>
        /// NotTagged has its own bit, so it can be combined with the other flags.
        /// </summary>
        NotTagged   = 0x4
    }

    /// <summary>
    /// Defines what happens when a tag is created.
    /// </summary>
    public enum TagCreationInfo
    {
        /// <summary>
        /// Create only adds the tag; Apply also puts it on the selected media.
        /// </summary>
        Create,
        Apply
    }

    /// <summary>
    /// Defines how the selected tags filter the media.
    /// </summary>
    public enum TagFilterMode
    {
        /// <summary>
        /// Any matches media with at least one selected tag, All needs every selected tag, NotAny
        /// excludes media having any of them.
        /// </summary>
        Any,
        All,
        NotAny
    }

    /// <summary>
    /// Defines the sorting order of the tag list.
    /// </summary>
    public enum TagListSortOrder
    {
        /// <summary>
        /// Abc sorts alphabetically; Elastic is the other order the tag list offers.
        /// </summary>
        Abc,
        Elastic
    }
}
