using System;
using System.Collections.Generic;
using Braveren.AppFramework;
using System.ComponentModel;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Members carry implicit values 0, 1, 2; inserting a member shifts later values.
    /// </summary>
    public enum ContentAnalyzerIdentifier
    {
        VideoSceneDetector,
        AudioBeatDetector,
        ImageROIDetector
    }

    public enum ContentType
    {
        Video,
        Audio,
        Image
    }

    /// <summary>
    /// Describes an analyzer type without creating an instance of it.
    /// </summary>
    public interface IContentAnalyzerDescriptor
    {
        ContentAnalyzerIdentifier Id { get; }
        string Name { get; }
        string Description { get; }

        /// <summary>
        /// Type of content supported by analyzer instances.
        /// </summary>
        ContentType Content { get; }
    }

    /// <summary>
    /// Flow: call SetContent first, then Analyze; results come back asynchronously through
    /// JobEvents.
    /// </summary>
    public interface IContentAnalyzer : IContentAnalyzerDescriptor
    {
        /// <summary>
        /// Indicates whether analysis data is currently available for the media clip
        /// specified via SetContent(). This property is valid after selecting an
        /// analyzable media clip with SetContent(). It only returns true in case there
        /// is analysis data stored in the application data folder.
        /// </summary>
        bool IsMetadataAvailable { get; }

        /// <summary>
        /// True while Analyze runs; only reading members may be used meanwhile.
        /// </summary>
        bool Busy { get; }

        /// <summary>
        /// Uiid identifies this analyzer instance.
        /// </summary>
        uint Uiid { get; }

        /// <summary>
        /// Raised from the analysis thread, so handlers must marshal to the UI thread themselves.
        /// </summary>
        event EventHandler<JobEventArgs> JobEvents;

        /// <summary>
        /// Prepares the analyzer instance to analyze the specified clip by Analyze().
        /// </summary>
        bool SetContent(ID objectID);

        /// <summary>
        /// Prepares the analyzer instance to analyze the specified clip by Analyze().
        /// </summary>
        bool SetContent(string mediaFilePath);

        /// <summary>
        /// Prepares the analyzer instance to analyze the specified clip by Analyze().
        /// </summary>
        bool SetContent(Guid dbObjectID);

        /// <summary>
        /// Starts content analysis of the last clip set by SetContent() in separate thread.
        /// </summary>
        /// <remarks>
        /// Retrieve analysis results with LoadData(). You will get asynchronous JobStatus 
        /// events during analysis. The operation can be cancelled by CancelJob().
        /// While content analysis runs, only reading functions are allowed.
        /// COM metadata analysis metadata is written after this method has terminated.
        /// </remarks>
        /// <returns>False if something proceeds wrong</returns>
        bool Analyze();
    }

    /// <summary>
    /// Analyzers lists what can be created; GetAnalyzer returns a new instance of one of them.
    /// </summary>
    public interface IContentAnalysisService : IPublicInterface
    {
        IList<IContentAnalyzerDescriptor> Analyzers { get; }

        /// <summary>
        /// Create content analysis instance.
        /// </summary>
        IContentAnalyzer GetAnalyzer(ContentAnalyzerIdentifier id);

        /// <summary>
        /// Create content analysis instance.
        /// </summary>
        IContentAnalyzer GetAnalyzerInstance(uint instanceId);

        /// <summary>
        /// Flush the analysis cache completely.
        /// </summary>
        bool FlushCache(Guid dbObjectID);
    }
}
