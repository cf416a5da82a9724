/*
 * A content analyzer configured by ROI detection type, time interval and frame aspect, which
 * exposes its detected regions as a list of rectangles.
 */
using System.Collections.Generic;
using System.Windows;

namespace Braveren.TaltaNia
{
    public interface IImageROIDetector : IContentAnalyzer, IContentAnalyzerDescriptor
    {
        ROIDetectionType    ROIType { get; set; }
        MTime               TimeInterval { get; set; }
        double              FrameAspect { get; set; }
        IList<Rect>         ROIList { get; }
    }
}
