/*
 * Builds the movie editor's preview on top of the generic preview. After the base creates its
 * child views, it asks the view manager for three views of the same preview model with the hints
 * Inlay, Timeline and TimelineTransport. Each view that is found is nested and stored in its
 * matching slot.
 */
using System;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The preview of the movie being edited: the player's inlay, the transport ruler and the
    /// timeline transport bar.
    /// </summary>
    public class TimelinePreviewView : GenericPreviewView
    {
        public TimelinePreviewView()
        {
            _userControl = new GenericPreviewControl();
        }

        public override String ViewName
        {
            get { return "TimelinePreviewView"; }
        }

        public override bool IsTimelinePartsVisible
        {
            get { return true; }
        }

        public override void CreateChildViews()
        {
            // The base views are created first, so the three nested views are added after them.
            base.CreateChildViews();

            IView inlayView = ModelViewManager.GetView(GenericPreviewModel, new MvViewHint(MvExpertLevel.Expert, "Inlay"));
            // When the manager supplies no view, that slot stays unset and creation simply goes on
            // to the next view.
            if (inlayView != null)
            {
                AddNestedView(inlayView);
                InlayView = inlayView;
            }

            IView transportRulerView = ModelViewManager.GetView(GenericPreviewModel, new MvViewHint(MvExpertLevel.Expert, "Timeline"));
            if (transportRulerView != null)
            {
                AddNestedView(transportRulerView);
                TransportRulerView = transportRulerView;
            }

            IView transportView = ModelViewManager.GetView(GenericPreviewModel, new MvViewHint(MvExpertLevel.Expert, "TimelineTransport"));
            if (transportView != null)
            {
                AddNestedView(transportView);
                TransportView = transportView;
            }
        }
    }
}
