// Stand-in for the native media engine, which is outside this code: its content analysis (video
// scene detection, audio beat detection, image region detection). The analysers are the engine's
// own and not in this code: the stand-in holds none, so scene detection and automatic pan and
// zoom are not offered.
using System;
using System.Collections.Generic;
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public class ContentAnalysisService : IContentAnalysisService
    {
        public string Description
        {
            get { return "ContentAnalysisService"; }
        }

        public IContentAnalyzer GetAnalyzer(ContentAnalyzerIdentifier id)
        {
            return null;
        }

        public IList<IContentAnalyzerDescriptor> Analyzers { get { throw new NotSupportedException(); } }
        public IContentAnalyzer GetAnalyzerInstance(uint instanceId) { throw new NotSupportedException(); }
        public bool FlushCache(Guid dbObjectID) { throw new NotSupportedException(); }
    }
}
