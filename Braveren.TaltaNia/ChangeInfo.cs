/*
 * Two classes with identical fields carry list element changes and element ID substitutions, one
 * for tracks and one for sequences.
 */
namespace Braveren.TaltaNia
{
    public class TrackChangeInfo
    {
        public ListElementChangeInfo[] Changes;
        public UInt32Vector[] ElementIdSubstitutions;
    }

    public class SequenceChangeInfo
    {
        public ListElementChangeInfo[] Changes;
        public UInt32Vector[] ElementIdSubstitutions;
    }
}
