using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	#region EditActionParameterSetSpeed

	/// <summary>
	/// Parameter for EditAction SetSpeed
	/// </summary>
	public class EditActionParameterSetSpeed : EditActionParameterTrackClipIndex
	{
		/// <summary>
		/// A factor where 1.0 is normal speed. The speed panel divides its slider percent by 100
		/// and negates the result for reverse, so 250 reversed gives -2.5.
		/// </summary>
		private double _speed;
		private MTime _anchorPosition;	// This is the point in the input media 
										// that stays as fixed point when the speed gets set.

		public EditActionParameterSetSpeed(uint clipIndex, uint trackIndex, double speed, MTime anchorPosition)
			: base (clipIndex, trackIndex)
		{
			_anchorPosition = anchorPosition;
			_speed = speed;
		}

		public MTime AnchorPosition
		{
			get { return _anchorPosition; }
		}

		public double Speed
		{
			get { return _speed; }
		}
	}
	#endregion // EditActionParameterSetSpeed

	#region EditActionParameterSetSpeedMode
	/// <summary>
	/// Parameter for EditAction SetSpeedMode
	/// </summary>
	public class EditActionParameterSetSpeedMode : EditActionParameterTrackClipIndex
	{
		/// <summary>
		/// Only the mode is sent. Speed and options are left to their own edit actions.
		/// </summary>
		private SpeedMode _speedMode;

		public EditActionParameterSetSpeedMode(uint clipIndex, uint trackIndex, SpeedMode speedMode)
			: base (clipIndex, trackIndex)
		{
			_speedMode = speedMode;		
		}

		public SpeedMode SpeedMode
		{
			get { return _speedMode; }
		}
	}
	#endregion // EditActionParameterSetSpeedMode

	#region EditActionParameterSetSpeedOptions
	/// <summary>
	/// Parameter for EditAction SetSpeedOptions
	/// </summary>
	public class EditActionParameterSetSpeedOptions : EditActionParameterTrackClipIndex
	{
		/// <summary>
		/// The panel sends Reverse here as a flag, and separately as the sign of the speed in
		/// SetSpeed.
		/// </summary>
		private bool _reverse;
		private bool _smooth;
		private bool _holdPitch;

		public EditActionParameterSetSpeedOptions(uint clipIndex, uint trackIndex, bool reverse, bool smooth, bool holdPitch)
			: base (clipIndex, trackIndex)
		{
			_reverse = reverse;
			_smooth = smooth;
			_holdPitch = holdPitch;
		}

		public bool Reverse
		{
			get { return _reverse; }
		}

		public bool Smooth
		{
			get { return _smooth; }
		}

		public bool HoldPitch
		{
			get { return _holdPitch; }
		}
	}
	#endregion // EditActionParameterSetSpeedOptions

	#region EditActionParameterApplySpeedEffect

	/// <summary>
	/// Parameter for applay all speed settings to the track
	/// </summary>
	public class EditActionParameterApplySpeedEffect : EditActionParameterTrackClipIndex
	{
		/// <summary>
		/// Carries speed, anchor, mode and options together so that all speed settings go through
		/// one edit action. Reverse appears twice, as the flag and as the sign of Speed.
		/// </summary>
		private double _speed;
		private MTime _anchorPosition;	// This is the point in the input media 
										// that stays as fixed point when the speed gets set.
		private SpeedMode _speedMode;

		private bool _reverse;
		private bool _smooth;
		private bool _holdPitch;


		/// <summary>
		/// The anchor comes before the speed here, which is the reverse of the order in
		/// EditActionParameterSetSpeed.
		/// </summary>
		public EditActionParameterApplySpeedEffect(uint clipIndex, uint trackIndex, MTime anchorPosition, double speed, SpeedMode speedMode, bool reverse, bool smooth, bool holdPitch)
			: base(clipIndex, trackIndex)
		{
			_anchorPosition = anchorPosition;
			_speed = speed;
			_speedMode = speedMode;

			_reverse = reverse;
			_smooth = smooth;
			_holdPitch = holdPitch;
		}

		public MTime AnchorPosition
		{
			get { return _anchorPosition; }
		}

		public double Speed
		{
			get { return _speed; }
		}

		public SpeedMode SpeedMode
		{
			get { return _speedMode; }
		}

		public bool Reverse
		{
			get { return _reverse; }
		}

		public bool Smooth
		{
			get { return _smooth; }
		}

		public bool HoldPitch
		{
			get { return _holdPitch; }
		}
	}
	#endregion
}
