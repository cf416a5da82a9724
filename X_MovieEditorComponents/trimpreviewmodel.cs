/*
 * A preview model for trimming that records the track, object and trim type under the pointer, the
 * monitor position and the trimmed amount. The trim frame shows only when trim mode is on and the
 * pointer is over a trim point. Setting TrimType updates a private flag through
 * SetShowTrimModeFrame, and the ShowTrimModeFrame override combines that flag with IsTrimMode.
 * TrimmedFrames converts TrimmedTime to whole frames using the video format's frame length.
 */
using System;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using Braveren.AppFramework;


namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    class TrimPreviewModel : GenericPreviewModel, ITrimPreviewModel
    {
        public TrimPreviewModel()
        {
            // Starts with no trim type, so IsOverTrimPoint reads false.
            TrimType = TrimType.None;
        }
        /// <summary>
        /// Every IsTrimMode notification also notifies ShowTrimModeFrame, whichever path raised it.
        /// </summary>
        protected override void OnPropertyChanged(string PropName)
        {
            base.OnPropertyChanged(PropName);
            switch (PropName)
            {
                case "IsTrimMode":
                    OnPropertyChanged("ShowTrimModeFrame");
                    break;
            }
        }
        #region Accessors

        private uint _trackIndex;
        private MTime _trimmedTime;
        private MTime _trimMonitorPosition;
        private ID _trimObjectId;
        private TrimType _trimType;
        private bool _showTrimModeFrame;

        public override bool ShowTrimModeFrame
        {
            get
            {
                // Both conditions are needed: being over a trim point does nothing outside trim
                // mode.
                return _showTrimModeFrame && IsTrimMode;
            }
        }

        protected void SetShowTrimModeFrame(bool value)
        {
            _showTrimModeFrame = value;
            OnPropertyChanged("ShowTrimModeFrame");
        }

        /// <summary>
        /// Gets/Sets the track index
        /// </summary>
        public uint TrackIndex
        {
            get
            {
                return _trackIndex;
            }
            set
            {
                if (_trackIndex != value)
                {
                    _trackIndex = value;
                    OnPropertyChanged("TrackIndex");
                }

            }
        }
        /// <summary>
        /// Gets/Sets the Trim Position based on the monitor view
        /// </summary>
        public MTime TrimMonitorPosition
        {
            get
            {
                return _trimMonitorPosition;
            }
            set
            {
                if (_trimMonitorPosition != value)
                {
                    _trimMonitorPosition = value;
                    OnPropertyChanged("TrimMonitorPosition");
                }

            }
        }

        /// <summary>
        /// Gets/Sets the trim type if the model is over one
        /// </summary>
        public TrimType TrimType
        {
            get
            {
                return _trimType;
            }
            set
            {

                if (_trimType != value)
                {
                    _trimType = value;
                    OnPropertyChanged("TrimType");
                    OnPropertyChanged("IsOverTrimPoint");
                    // Runs after the notifications: moving from None to any other type turns the
                    // frame flag on, and returning to None turns it off.
                    SetShowTrimModeFrame(IsOverTrimPoint);
                }

            }
        }
        /// <summary>
        /// Returns true, if the mouse is over a trim point based on the trim type
        /// </summary>
        public bool IsOverTrimPoint
        {
            get { return TrimType != TrimType.None; }
        }

        /// <summary>
        /// Gets/Sets the Trim Object Id of the current model
        /// </summary>
        public ID TrimObjectId
        {
            get
            {
                return _trimObjectId;
            }
            set
            {
                if (_trimObjectId != value)
                {
                    _trimObjectId = value;
                    OnPropertyChanged("TrimObjectId");
                }

            }
        }



        /// <summary>
        /// Gets the trimmed time in terms of seconds
        /// </summary>
        public MTime TrimmedTime
        {
            get
            {
                return _trimmedTime;
            }
            set
            {
                if (_trimmedTime != value)
                {
                    _trimmedTime = value;
                    OnPropertyChanged("TrimmedTime");
                    // TrimmedFrames is derived from TrimmedTime, so it is notified alongside it.
                    OnPropertyChanged("TrimmedFrames");
                }

            }
        }
        /// <summary>
        /// Gets the TrimmedTime in terms of VideoFormat
        /// </summary>
        public int TrimmedFrames
        {
            get
            {
                // Rounds half up to whole frames: a ratio of 2.6 gives floor(3.1) = 3 and 2.4
                // gives floor(2.9) = 2. An unassigned TrimmedTime gives 0.
                return TrimmedTime.IsAssigned ?
                    (int)Math.Floor((double)(
               TrimmedTime / VideoFormat.FrameLength + 0.5)) : 0;

            }
        }
        #endregion
    }
}
