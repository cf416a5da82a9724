/*
 * Carries one remote inlay mouse event as a read-only payload: event type, mouse position, inlay
 * dimension and job ID, set once by the constructor.
 */
namespace Braveren.NGStudio.EditorComponents.Util.AggregatorEventArgs
{
    using Braveren.TaltaNia;

    public class RemoteInlayMouseEventArgs
    {
        public eRCMEvent RCMEvent { get; private set; }
        public System.Drawing.Point InlayDimension { get; private set; }
        public System.Drawing.Point MousePosition { get; private set; }
        public uint JobID { get; private set; }

        /// <summary>
        /// Position comes before dimension here, unlike the property order, so callers must not
        /// swap the two Point arguments.
        /// </summary>
        public RemoteInlayMouseEventArgs(eRCMEvent eventType, System.Drawing.Point mousePosition, System.Drawing.Point inlayDimension, uint jobID)
        {
            RCMEvent = eventType;
            MousePosition = mousePosition;
            InlayDimension = inlayDimension;
            JobID = jobID;
        }
    }
}
