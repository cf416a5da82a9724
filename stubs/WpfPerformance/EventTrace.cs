// Stand-in for Microsoft.WpfPerformance.EventTrace, the Event Tracing for Windows (ETW) session
// and consumer classes of the WPF performance tools that WpfProfiler uses. ETW is a service of
// Windows, outside this code, and is not rebuilt: the trace controller here has no session to
// start, so StartTrace and EnableTrace report ERROR_NOT_SUPPORTED, and the consumer has no
// layout, render or dispatcher summaries. WpfProfiler then ends its trace the way it
// does when a session cannot be started.
using System;
using Braveren.AppFramework.WPF;

namespace Microsoft.WpfPerformance.EventTrace
{
    public enum ErrorCode
    {
        ERROR_SUCCESS = 0,
        ERROR_ACCESS_DENIED = 5,
        ERROR_NOT_SUPPORTED = 50
    }

    public enum EVENT_TRACE_FILE_MODE
    {
        EVENT_TRACE_REAL_TIME_MODE = 0x100
    }

    [Flags]
    public enum EVENT_TRACE_FLAG
    {
        THREAD = 0x2,
        SYSTEMCALL = 0x80
    }

    public enum TRACE_LEVEL
    {
        VERBOSE = 5
    }

    /// <summary>
    /// The trace session of the WPF event provider.
    /// </summary>
    public class TraceController
    {
        private static readonly TraceController _wpfController = new TraceController();

        public static TraceController WpfController
        {
            get { return _wpfController; }
        }

        public EVENT_TRACE_FILE_MODE LogFileMode { get; set; }
        public EVENT_TRACE_FLAG EnableFlags { get; set; }
        public TRACE_LEVEL EnableLevel { get; set; }

        public ErrorCode StartTrace()
        {
            return ErrorCode.ERROR_NOT_SUPPORTED;
        }

        public ErrorCode EnableTrace()
        {
            return ErrorCode.ERROR_NOT_SUPPORTED;
        }

        public ErrorCode StopTrace()
        {
            return ErrorCode.ERROR_SUCCESS;
        }

        public ErrorCode FlushTrace()
        {
            return ErrorCode.ERROR_SUCCESS;
        }
    }

    /// <summary>
    /// Reads the events of a running session.
    /// </summary>
    public class TraceConsumer
    {
        public TraceConsumer(TraceController controller)
        {
        }
    }

    /// <summary>
    /// Turns the WPF provider's events into layout, render and dispatcher summaries; without a
    /// session none arrive.
    /// </summary>
    public class WpfEventConsumer
    {
        public static readonly Guid WClientRenderHandler = new Guid("7723d8b7-488b-4f80-b089-46a4c6aca1c4");

        public WpfEventConsumer(TraceConsumer consumer)
        {
        }

        /// <summary>
        /// Blocks while the session runs; returns at once when there is none.
        /// </summary>
        public void ReadEvents()
        {
        }

        public LayoutPassSummary GetLayoutSummary() { return null; }
        public RenderSummary PeekRenderSummary() { return null; }
        public RenderSummary GetRenderSummary() { return null; }
        public DispatcherSummary PeekDispatcherSummary() { return null; }
        public DispatcherSummary GetDispatcherSummary() { return null; }
    }
}
