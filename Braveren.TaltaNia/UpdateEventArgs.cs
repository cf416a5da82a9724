/*
 * Carries progress updates to handlers, tagged with one of two stage enums, plus optional text,
 * counters, timecode and bitmap. Two constructor pairs exist, one per enum, and each short form
 * chains to its long form with a null bitmap. A handler can write back SkipPreviewCount and
 * CancelTransform; everything else is fixed at construction.
 */
using System;

namespace Braveren.TaltaNia
{
	public class UpdateEventArgs : EventArgs
	{
        /// <summary>
        /// Only the SMART constructors set this; other instances report its first member,
        /// Transforming, the enum's zero value.
        /// </summary>
        public enum SMARTStage
        {
            Transforming,       //  Text - "Rendering %d of %d frames.  % seconds left"
            AnalyzingMedia,     //  Text - "Encoding Frame..."
            EDLCreation,        //  Text - "EDL Creation"
            EDLCompilation,     //  Text - "EDL Compilation"
            Completed,          //  Text - "Completed!"
            Canceled,           //  Text - "Canceled!"
            Failure             //  Text - "Failure!"
        }

		/// <summary>
		/// Unknown is 0 and is what SMART-constructed instances report for Stage.
		/// </summary>
		public enum UpdateEventArgsStage
		{
			Unknown = 0,
			Textual,
			Preparing,
			Exporting,
			Finalizing,
			Multiplexing,
			WritingDiscImage,
			WritingDisc,
			WritingDirectToDisc,

			// BD Specific Disc Progress Events
			DiscStatus_Error,
			DiscStatus_Idle,
			DiscStatus_PreparingForWrite,
			DiscStatus_ProcessingVolumeContent,
			DiscStatus_WritingVolumeContent,
			DiscStatus_WritingLeadIn,
			DiscStatus_WritingLeadOut,
			DiscStatus_WriteCompleted,
			DiscStatus_ErasingDisc,
			DiscStatus_EraseBeforeWrite,
			DiscStatus_EraseBeforeWriteRetry,
			DiscStatus_EraseBeforeWriteFull,
			DiscStatus_EraseCompleted,
			PreparingMenu,
			ExportingMenu,

			UploadCompleted,
		}

		private UpdateEventArgsStage _stage;
        private SMARTStage          _smartStage;
		private string				_text;
		private uint				_permille;
		private uint				_currentFrame;
		private uint				_totalFrames;
		private uint				_secondsLeft;
        private string				_timecodeText;
		/// <summary>
		/// Starts at 0 in every constructor, as none assigns it.
		/// </summary>
		private uint				_skipPreviewCount;
		/// <summary>
		/// Reset to false in every constructor; only a handler changes it.
		/// </summary>
		private bool				_cancelTransform;
        private BitmapData _bitmapData;

		/// <summary>
		/// Chains with a null bitmap, so BitmapData reads null for updates built this way.
		/// </summary>
		public UpdateEventArgs(UpdateEventArgsStage stage, string text, uint permille, uint currentFrame, uint totalFrames, uint secondsLeft, string timecodeText) :
			this(stage, text, permille, currentFrame, totalFrames, secondsLeft, timecodeText, null)
		{
		}

        public UpdateEventArgs(SMARTStage stage, string text, uint permille, uint currentFrame, uint totalFrames, uint secondsLeft, string timecodeText) :
            this(stage, text, permille, currentFrame, totalFrames, secondsLeft, timecodeText, null)
        {
        }

        /// <summary>
        /// UInt32.MaxValue in any counter means not supplied and leaves that field at 0, so passing
        /// MaxValue for totalFrames yields TotalFrames 0, not 4294967295.
        /// </summary>
        public UpdateEventArgs(UpdateEventArgsStage stage, string text, uint permille, uint currentFrame, uint totalFrames, uint secondsLeft, string timecodeText, BitmapData bitmapData)
		{
			_stage = stage;
			_text = text;
			if (permille != System.UInt32.MaxValue)
			{
                _permille = permille;
			}
			if (currentFrame != System.UInt32.MaxValue)
			{
                _currentFrame = currentFrame;
			}
			if (totalFrames != System.UInt32.MaxValue)
			{
                _totalFrames = totalFrames;
			}
			if (secondsLeft != System.UInt32.MaxValue)
			{
                _secondsLeft = secondsLeft;
			}
            _timecodeText = timecodeText;
			_cancelTransform = false;
            _bitmapData = bitmapData;
		}

        /// <summary>
        /// Same sentinel handling as the other long constructor, but sets only the SMART stage,
        /// leaving Stage at Unknown.
        /// </summary>
        public UpdateEventArgs(SMARTStage stage, string text, uint permille, uint currentFrame, uint totalFrames, uint secondsLeft, string timecodeText, BitmapData bitmapData)
        {
            _smartStage = stage;
            _text = text;
            if (permille != System.UInt32.MaxValue)
            {
                _permille = permille;
            }
            if (currentFrame != System.UInt32.MaxValue)
            {
                _currentFrame = currentFrame;
            }
            if (totalFrames != System.UInt32.MaxValue)
            {
                _totalFrames = totalFrames;
            }
            if (secondsLeft != System.UInt32.MaxValue)
            {
                _secondsLeft = secondsLeft;
            }
            _timecodeText = timecodeText;
            _cancelTransform = false;
            _bitmapData = bitmapData;
        }

		public UpdateEventArgsStage Stage
		{
			get
			{
				return _stage; 
			}
		}

        public SMARTStage SmartStage
        {
            get
            {
                return _smartStage;
            }
        }

		public string Text
		{
			get
			{
				return _text;
			}
		}

		/// <summary>
		/// Reads 0 both when zero was passed and when MaxValue marked it absent; the two cases
		/// cannot be told apart.
		/// </summary>
		public uint Permille
		{
			get
			{
				return _permille;
			}
		}

		public uint CurrentFrame
		{
			get
			{
				return _currentFrame;
			}
		}

		public uint TotalFrames
		{
			get
			{
				return _totalFrames;
			}
		}

		public uint SecondsLeft
		{
			get
			{
				return _secondsLeft;
			}
		}

		public string TimecodeText
		{
			get
			{
				return _timecodeText;
			}
		}

		public uint SkipPreviewCount
		{
			get
			{
				return _skipPreviewCount;
			}
			set 
			{
				_skipPreviewCount = value;
			}
		}

		public bool CancelTransform
		{
			get
			{
				return _cancelTransform;
			}
			set
			{
				_cancelTransform = value;
			}
		}

        public BitmapData BitmapData
        {
			get
			{
				return _bitmapData;
			}
            // set no setter,as this member is only used to get the information out of a message - once received.
        }
	}
}
