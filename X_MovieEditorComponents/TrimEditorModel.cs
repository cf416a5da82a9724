using System;
using System.Windows.Threading;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// The dual preview of trim mode: the left preview shows the outgoing side of the trim focus
    /// (the primary trim point), the right one the incoming side. Entering a trim on one side asks
    /// the owner to set that trim point; trimming by frames asks it to trim by that time.
    /// </summary>
    internal class TrimEditorModel : GenericPreviewModel, ITrimEditorModelInternal
    {
        private readonly TrimPreviewModel _leftPreviewModel = new TrimPreviewModel();
        private readonly TrimPreviewModel _rightPreviewModel = new TrimPreviewModel();
        private ISequence _sequence;
        private uint _referenceDocVersion;
        private bool _isTimelinePreviewMode;
        private bool _isSoloMode;
        private EventHandler<SetTrimPointEventArgs> _onSetTrimPoint;
        private EventHandler<DoTrimEventArgs> _onDoTrim;

        public TrimEditorModel()
        {
            AddNestedModel(_leftPreviewModel);
            AddNestedModel(_rightPreviewModel);
        }

        public ITrimPreviewModel LeftPreviewModel
        {
            get { return _leftPreviewModel; }
        }

        public ITrimPreviewModel RightPreviewModel
        {
            get { return _rightPreviewModel; }
        }

        public Dispatcher UIDispatcher { set; private get; }

        public bool IsTimelinePreviewMode
        {
            get { return _isTimelinePreviewMode; }
            set
            {
                if (_isTimelinePreviewMode != value)
                {
                    _isTimelinePreviewMode = value;
                    OnPropertyChanged("IsTimelinePreviewMode");
                }
            }
        }

        public bool IsSoloMode
        {
            get { return _isSoloMode; }
            set
            {
                if (_isSoloMode != value)
                {
                    _isSoloMode = value;
                    OnPropertyChanged("IsSoloMode");
                }
            }
        }

        public EventHandler<SetTrimPointEventArgs> OnSetTrimPoint
        {
            set { _onSetTrimPoint = value; }
        }

        public EventHandler<DoTrimEventArgs> OnDoTrim
        {
            set { _onDoTrim = value; }
        }

        /// <summary>
        /// Shows the sequence's trim focus in the two previews: each side gets its track, clip,
        /// trim type and monitor position, and how far it was trimmed since the document version
        /// the trim started at.
        /// </summary>
        public void Activate(ISequence sequence, uint referenceDocVersion)
        {
            _sequence = sequence;
            _referenceDocVersion = referenceDocVersion;
            IsTrimMode = sequence != null && sequence.IsTrimMode();
            if (!IsTrimMode)
            {
                _leftPreviewModel.TrimType = TrimType.None;
                _rightPreviewModel.TrimType = TrimType.None;
                return;
            }

            uint trackIndex, clipPrime, clipSecond;
            TrimType typePrime, typeSecond;
            TrimPosition positionPrime, positionSecond;
            if (!sequence.GetTrimFocusInfo(out trackIndex, out clipPrime, out clipSecond, out typePrime, out typeSecond, out positionPrime, out positionSecond))
                return;

            MTime timePrime, timeSecond;
            ID idPrime, idSecond;
            sequence.GetTrimMonitorPositions(out timePrime, out idPrime, out timeSecond, out idSecond);

            UpdatePreview(_leftPreviewModel, trackIndex, typePrime, timePrime, idPrime);
            UpdatePreview(_rightPreviewModel, trackIndex, typeSecond, timeSecond, idSecond);
        }

        private void UpdatePreview(TrimPreviewModel preview, uint trackIndex, TrimType trimType, MTime monitorPosition, ID objectId)
        {
            preview.IsTrimMode = true;
            preview.TrackIndex = trackIndex;
            preview.TrimType = trimType;
            preview.TrimMonitorPosition = monitorPosition;
            preview.TrimObjectId = objectId;

            MTime trimIn, trimFadeIn, trimOut, trimFadeOut, trimRecIn, trimRecOut;
            if (objectId != null && _sequence.GetTrimmedAmounts(_referenceDocVersion, objectId, out trimIn, out trimFadeIn, out trimOut, out trimFadeOut, out trimRecIn, out trimRecOut))
                preview.TrimmedTime = preview == _leftPreviewModel ? trimOut : trimIn;
        }

        /// <summary>
        /// Asks the owner to set the trim point of that side; false when the side shows no trim
        /// point or nobody listens.
        /// </summary>
        public bool EnterTrim(bool isLeftTrim)
        {
            ITrimPreviewModel preview = isLeftTrim ? LeftPreviewModel : RightPreviewModel;
            if (_onSetTrimPoint == null || !preview.IsOverTrimPoint)
                return false;

            _onSetTrimPoint(this, new SetTrimPointEventArgs(preview.TrimMonitorPosition, preview.TrackIndex, false));
            return true;
        }

        /// <summary>
        /// Asks the owner to trim that side by a number of frames (negative: to the left).
        /// </summary>
        public void DoTrim(int framesCount, bool isLeftTrim, EditActionType actionType)
        {
            if (_onDoTrim == null)
                return;

            ITrimPreviewModel preview = isLeftTrim ? LeftPreviewModel : RightPreviewModel;
            MTime trimmedTime = new MTime(framesCount * VideoFormat.FrameLength);
            _onDoTrim(this, new DoTrimEventArgs(preview.TrimMonitorPosition, trimmedTime, preview.TrackIndex, actionType));
        }
    }
}
