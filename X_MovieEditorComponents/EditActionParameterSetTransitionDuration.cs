using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands.Sequence;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Parameter for EditAction CopyTransition
	/// </summary>
	public class EditActionParameterCopyTransition : EditActionParameterTrackClipIndex
	{
		private TransitionType _transitionType;

		/// <summary>
		/// Names which transition of the clip at the given indices to copy. Clip index comes before
		/// track index.
		/// </summary>
		public EditActionParameterCopyTransition(uint clipIndex, uint trackIndex, TransitionType transitionType)
			: base (clipIndex, trackIndex)
		{
			_transitionType = transitionType;
		}

		/// <summary>
		/// Gets the transition.
		/// </summary>
		/// <value>The transition type.</value>
		public TransitionType TransitionType
		{
			get { return _transitionType; }
		}
	}

	/// <summary>
	/// Parameter for EditAction SetTransitionDuration
	/// </summary>
	public class EditActionParameterSetTransitionDuration : EditActionParameterTrackClipIndex
	{
		private TransitionType _transitionType;
		private MTime _duration;

		/// <summary>
		/// The duration is stored as given. Nothing here checks its range, so a zero or negative
		/// value reaches the edit action unchanged.
		/// </summary>
		public EditActionParameterSetTransitionDuration(uint clipIndex, uint trackIndex, TransitionType transitionType, MTime duration)
			: base (clipIndex, trackIndex)
		{
			_transitionType = transitionType;
			_duration = duration;
		}

		/// <summary>
		/// Gets the transition.
		/// </summary>
		/// <value>The transition type.</value>
		public TransitionType TransitionType
		{
			get { return _transitionType; }
		}

		/// <summary>
		/// Gets the duration.
		/// </summary>
		/// <value>The duration of the transition.</value>
		public MTime Duration
		{
			get { return _duration; }
		}
	}
}
