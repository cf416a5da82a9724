// Stand-in for the native media engine, which is outside this code: its content analysis (video
// scene detection, audio beat detection, image region detection). It holds one analyser: the video
// scene detector (VideoSceneDetector.cs); beat and region detection are not offered.
using System;
using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    public class ContentAnalysisService : IContentAnalysisService
    {
        public string Description
        {
            get { return "ContentAnalysisService"; }
        }

        /// <summary>
        /// A new scene detector of the published asset database; null for the other analysers.
        /// </summary>
        public IContentAnalyzer GetAnalyzer(ContentAnalyzerIdentifier id)
        {
            AssetDb db = PublicInterface.Get<IAssetDb>() as AssetDb;
            return id == ContentAnalyzerIdentifier.VideoSceneDetector && db != null ? new VideoSceneDetector(db) : null;
        }

        public IList<IContentAnalyzerDescriptor> Analyzers { get { throw new NotSupportedException(); } }
        public IContentAnalyzer GetAnalyzerInstance(uint instanceId) { throw new NotSupportedException(); }
        public bool FlushCache(Guid dbObjectID) { throw new NotSupportedException(); }
    }
}
