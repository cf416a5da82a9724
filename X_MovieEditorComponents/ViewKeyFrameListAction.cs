using Braveren.NGStudio.Api;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    /// <summary>
    /// Enumerate same as for JKL instance
    /// This enumeration is referenced via the SetKeyFrame() method from the Timeline Service.
    /// The resulting actions of the key frame collections are processed by the Editor Component.
    /// The keyframe types visualize the output relative to fade out.
    /// </summary>
    public enum ViewKeyFrameListAction
    {
		/// <summary>
		/// The order sets the numeric values, so add new actions only at the end.
		/// </summary>
		Set,		 //< set new item
		AddKey,		 //< add new key frame
		AdjustKey,
		DeleteKey,
		Level,       //< change level	: (v -- ^)
		LevelAll,	 //< change all level : (v2 -- v3 ^)
		/// <summary>
		/// The WaitForMove actions hold off until a move follows.
		/// </summary>
		LevelWaitForMove,
		Slip,        //< slip level down	: (v2 -- v3 ^)
		SlipAll,	 //< slip down all level	: (v3 -- v4 ^)
		Ramp,		 //< ramp level only	: (v1 v2 -- v3 v4 ^)
		RampWaitForMove,
		VerticalSlipWaitForMove,
		Highlight,	 //< new pos to highlight : (*** v2 -- )
		DeleteAllKeys,
		Move,
		None,
		SetFocus, //< request focus
    }

    /// <summary>
    /// key frame event handler
    /// </summary>
    public delegate void ViewKeyFrameListActionEventHandler( ViewKeyFrameListAction action, MTime position, MTime shift, double value, EditActionType actionType );
}
