/*
 * Describes an operator's inputs as XML plus queries by uint index, along with section times
 * within a mark range and channel flags per int input ID.
 */
using System.Xml;

namespace Braveren.TaltaNia
{
    public interface IOperatorInputs
    {
        bool HasRandomAccess { get; }
        XmlDocument XML { get; }
        uint InputCount { get; }
        bool IsRequired(uint index);
        string DefaultPath(uint index);
        string Name(uint index);
        int Id(uint index);

        MTime[] SectionTimes(MTime MarkIn, MTime MarkOut);
        /// <summary>
        /// Both flags are passed by ref, so callers must assign them before the call.
        /// </summary>
        bool GetChannels(int InputID,
            ref bool bVideo,
            ref bool bAudio);
        bool GetSectionAdjustable(int sectionID);
    }
}
