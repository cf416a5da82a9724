using System.Windows;
using Braveren.AppIntegration.TitlerIntegrationKit.ViewModel;
using Braveren.AppFramework.WPF;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.Deudes.Titler;
using Braveren.TaltaNia.Deudes.Titler.Commands;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
	/// <summary>
	/// Title Player Model
	/// </summary>
	public class TitlePlayerModel : IMGPlayerModel, Api.ITitlePlayerModel
	{
		/// <summary>
		/// Parameterless constructor; this class adds no members of its own beyond the two
		/// interfaces it declares.
		/// </summary>
		public TitlePlayerModel() { }
	};
}
