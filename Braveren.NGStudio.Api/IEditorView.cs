using System.ComponentModel;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.Api
{
	/// <summary>
	/// View side of an editor, with the easing animations used when it opens and closes.
	/// </summary>
	public interface IEditorView : IView, INotifyPropertyChanged
	{
		/// <summary>
		/// Returns null when there is no media area.
		/// </summary>
		System.Nullable<System.Windows.Rect> GetMediaRect();	// external canvas item
        /// <summary>
        /// bInitOnly asks for the start state to be set up without running the animation.
        /// </summary>
        bool EaseIn(int AnimationIndex, int Delay, bool bInitOnly, System.Nullable<System.Windows.Rect> MediaRect);
        bool EaseOut(int AnimationIndex, int Delay);
		
		string EstoreLink { get; } // if editor has its own online help topic provide it here
	}
}
