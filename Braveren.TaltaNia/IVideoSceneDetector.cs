/*
 * Declares a content analyzer whose scene times come out as SceneList or a file path, driven by
 * SceneType and the interval properties.
 */
using System;
using System.Collections.Generic;

namespace Braveren.TaltaNia
{
    public interface IVideoSceneDetector : IContentAnalyzer, IContentAnalyzerDescriptor
    {
        SceneDetectionType SceneType { get; set; }

        MTime TimeInterval { get; set; }

        MTime MinimumTimeInterval { get; set; }

        IList<MTime> SceneList { get; }

        String SceneListFilePath { get; }

        Boolean Redetect { get; }

        Boolean CanDetect { get; }
    }
}
