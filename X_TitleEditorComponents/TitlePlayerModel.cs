/*
 * Title-editor player model: reuses IMGPlayerModel unchanged and exposes it through the
 * ITitlePlayerModel interface.
 */
using System.Windows;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
	/// <summary>
	/// Title Player Model
	/// </summary>
	public class TitlePlayerModel : IMGPlayerModel, Api.ITitlePlayerModel
	{
		public TitlePlayerModel() { }
	};
}
