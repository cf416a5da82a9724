// Stand-in for the native media engine, which is outside this code: the button layout of a DVD
// menu as the engine renders it. The stand-in renders no menus: it has no menu info, and the DVD
// editor keeps its menu buttons as they are.
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public class DVDInfo : IDVDInfo
    {
        public string Description
        {
            get { return "DVDInfo"; }
        }

        public IDVDMenuInfo GetMenuInfo(IDVDProject dvdProject, IDVDMenu menu, VideoFormat videoFormat)
        {
            return null;
        }
    }
}
