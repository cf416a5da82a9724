using System;
using System.Collections.Generic;
using Braveren.AppFramework; // IPublicInterface

namespace Braveren.TaltaNia
{
    #region public interfaces

	/// <summary>
	/// IEffectCollection replaces IEffectList.
	/// It returns IEffect interfaces advertised as IList<> implementation, and adds useful functions:  IsActive() .
	/// </summary>
	public interface IEffectCollection : IObjectList<IEffect>
	{
		/// <summary>
		/// Returns true if entire collection is "active"; e.g., has at least one element and all elements can be rendered
		/// </summary>
		bool IsActive();

		/// <summary>
		/// Returns true if the element at the specified index is "active" (can be rendered); 
		/// </summary> 
		/// <param name="index">Zero-based element index; Valid range: [0...Count)</param>
		/// <returns>True for active; False for non-active.</returns>
		bool IsActive(int index);

		/// <summary>
		/// Copies the collection to and from the clipboard.
		/// </summary>
		IClipboardObject Clipboard { get; }
	}
	#endregion
}
