using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using System.Windows;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.ElromexTools
{
	public abstract class EditorView:View, IEditorView
	{
		/// <summary>
		/// Returns the main media onscreen space.
		/// </summary>
		/// <returns> The rectangle position in
		/// main screen relative coordinates</returns>
		public virtual Rect? GetMediaRect()
		{
		    // A null result means the view has no media area.
		    return null;
		}

		/// <summary>
		/// Play the editors ease in animation for
		/// the specified animationindex if any
		/// has been defined. 
		/// </summary>
		/// <returns>True if it is done, false if not.</returns>
		public virtual bool EaseIn(int AnimationIndex, int Delay, bool bInitOnly, Rect? MediaRect)
		{
			// The base view has no animation and reports that it did not run one.
			return false;
		}

		/// <summary>
		/// Play the editors ease out animation for
		/// the specified animationindex if any
		/// has been defined. 
		/// </summary>
		/// <returns>True if it is done, false if not.</returns>
		public virtual bool EaseOut(int AnimationIndex, int Delay)
		{
			return false;
		}

		/// <summary>
		/// Name of the Help link if any.
		/// </summary>
		public virtual string EstoreLink
		{
			get
			{
				// Help topic used when a derived view supplies none of its own.
				return "Overview";
			}
		}
	}
}
