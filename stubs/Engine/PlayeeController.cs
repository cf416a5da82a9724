// Stand-in for the native media engine, which is outside this code: its playee controller, which
// makes the playable views of media and of the inputs of an effect (the montage drop zones'
// pictures). Playees are rendered by the engine: the stand-in makes none, so a drop zone shows no
// picture.
using System;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public class PlayeeController : IPlayeeController
    {
        public string Description
        {
            get { return "PlayeeController"; }
        }

        public IPlayee CreateEWPInputPlayee(ID ewpID, ID clipID)
        {
            return null;
        }

        public IPlayee CreatePlayee(string fileName) { throw new NotSupportedException(); }
        public IPlayee CreatePlayee(Guid guidDB) { throw new NotSupportedException(); }
        public IPlayee CreatePlayee(ID id) { throw new NotSupportedException(); }
        public bool CanCreatePlayee(ID id) { throw new NotSupportedException(); }
    }
}
