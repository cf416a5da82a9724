// Stand-in for the native media engine, which is outside this code: the rendering of one frame of
// a sequence into an image file (the movie editor's snapshots). A renderer is not rebuilt: the
// stand-in renders no frame, so every snapshot fails.
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public class SequenceToSnapshot : ISequenceToSnapshot
    {
        public string Description
        {
            get { return "SequenceToSnapshot"; }
        }

        public bool CreateSnapshot(ID seqID, double pos, string filePath)
        {
            return false;
        }
    }
}
