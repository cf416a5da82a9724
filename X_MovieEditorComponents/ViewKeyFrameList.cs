using System;
using System.Collections.ObjectModel;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Key frame list sent to views sorted by frame time
    /// </summary>
    public class ViewKeyFrameList : ObservableCollection<ViewKeyFrame>, IEquatable<ViewKeyFrameList>
    {
        public double ResetValue
        {
            get;
            set;
        }

        /// <summary>
        /// KeyframeActionEvent is triggered when a keyframe has changed
        /// </summary>
        public event ViewKeyFrameListActionEventHandler KeyFrameActionEvent;

        /// <summary>
        /// Register for this call back so we know whether the key frame will be added, moved or removed when a key is dropped (mouse up from keyframe drag)
        /// </summary>
        public event AskForFaderKeyTypeEventHandler AskForFaderKeyTypeCallback;

        #region Interface Functions

        public void OnActionEvent( ViewKeyFrameListAction action, MTime position, MTime shift, double value, EditActionType actionType)
        {
            if ( KeyFrameActionEvent != null)
            {
                KeyFrameActionEvent( action, position, shift, value, actionType);
            }
        }

        public ViewKeyFrameListAction OnAskForFaderKeyType(ref MTime position, MTime snap)
        {
            if (AskForFaderKeyTypeCallback != null)
            {
                return AskForFaderKeyTypeCallback( ref position, snap );
            }

            return ViewKeyFrameListAction.None;
        }

        #endregion

        #region Helper Functions

        /// <summary>
        /// Returns the last keyframe within snapTime of position and closer than snapValue in
        /// value, or null when none matches.
        /// </summary>
        public ViewKeyFrame GetKeyFrameFromTimeAndValue(MTime position, MTime snapTime, double value, double snapValue)
        {
            // Search backwards as a ramp in the same position, we want the drawn ramp not the hidden ramp
            // If we just break after the first one we get the wrong ramp
            for (int index = Count - 1; index >= 0; index--)
            {
                ViewKeyFrame viewKeyFrame = this[index];
                // The time distance is inclusive of snapTime, while the value distance below must
                // be strictly less than snapValue.
                if ((MTime)Math.Abs( (double)(viewKeyFrame.Time - position) ) <= snapTime)
                { 
                    if ( Math.Abs( viewKeyFrame.Value - value ) < snapValue)
                    {
                        return viewKeyFrame;
                    }
                } 
            }
            return null;
        }

        /// <summary>
        /// This method returns the first keyframe of a small ramp if the current position matches a place where a keyframe is dropped.
        /// This will allow the keyframe add thumbnail to appear to the LEFT of the arrow.
        /// </summary>
        public ViewKeyFrame IsPositionInSmallRamp( MTime position, MTime snapTime)
        {
            // Stops at Count - 1 so the pair index + 1 stays in range; an empty or single-item
            // list returns null.
            for (int index = 0; index < Count - 1; index++)
            {
                ViewKeyFrame viewKeyFrame1 = this[index];
                ViewKeyFrame viewKeyFrame2 = this[index + 1];
                if ( (MTime)Math.Abs( (double)(viewKeyFrame2.Time - viewKeyFrame1.Time) ) < snapTime)
                {
                    if ((position >= viewKeyFrame1.Time - snapTime / 2) && (position < viewKeyFrame2.Time + snapTime / 2))
                    {
                        return viewKeyFrame1;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the keyframe itself when it is the last one. A keyframe not in the list gives
        /// index -1 and so returns the first item.
        /// </summary>
        public ViewKeyFrame GetNextKeyFrame(ViewKeyFrame keyframe)
        {
            int index = IndexOf( keyframe );
            if (index < Count - 1)
            {
                return this[ index + 1];
            }
            else
            {
                return keyframe;
            }
        }

        /// <summary>
        /// Returns the keyframe itself when it is the first one or is not in the list.
        /// </summary>
        public ViewKeyFrame GetPreviousKeyFrame(ViewKeyFrame keyframe)
        {
            int index = IndexOf( keyframe );
            if (index > 0)
            {
                return this[ index - 1];
            }
            else
            {
                return keyframe;
            }
        }

        #endregion

        #region Equals

        /// <summary>
        /// Lists are equal only when counts, reset values and every keyframe match in the same
        /// order.
        /// </summary>
        public bool Equals( ViewKeyFrameList other )
        {
            if ( other == null || this.Count != other.Count)
            {
                return false;
            }
            if (!DoubleUtil.AreClose(other.ResetValue, this.ResetValue))
            {
                return false;
            }
            int index = 0;
            foreach (ViewKeyFrame viewKeyFrame in other)
            {
                if (!viewKeyFrame.Equals( this[index] ))
                {
                    return false;
                }
                index++;
            }
            return true;
        }

        #endregion
    }
}
