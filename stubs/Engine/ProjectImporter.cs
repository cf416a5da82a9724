// Stand-in for the native media engine, which is outside this code: its importer of projects of
// the older studio (.stx), whose format is the engine's. The stand-in reads none: every import
// fails.
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public class ProjectImporter : IProjectImporter
    {
        public string Description
        {
            get { return "ProjectImporter"; }
        }

        public bool Import(string filePath, string savePath)
        {
            return false;
        }
    }
}
