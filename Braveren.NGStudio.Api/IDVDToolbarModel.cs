/*
 * Declares the model behind a DVD menu toolbar that works on one selected menu button. It moves
 * the selection forward or back and offers commands to create, remove or insert a link for that
 * button, set its thumbnail, or rename it.
 */
using System.Windows.Input;

namespace Braveren.NGStudio.Api
{
	public interface IDVDToolbarModel : Braveren.AppFramework.WPF.IModel, IBaseDVDEditorComponentsModel, IBaseDVDEditorModel
	{
		/// <summary>
		/// The timeline model and its player model are write-only, so the owner hands them in and
		/// this model never exposes them again.
		/// </summary>
		IDVDTimelineModel TimelineModel { set; }
		IBasePlayerModel TimelinePlayerModel { set; }
		
		string SelectedButtonName { get; }

		ICommand SelectNextButton {get; }
		ICommand SelectPreviousButton {get; }

		ICommand CreateLinkForSelectedButton {get; }
		ICommand RemoveLinkForSelectedButton {get; }
		ICommand InsertLinkForSelectedButton {get; }
		ICommand SetThumbnailForSelectedButton {get; }

		ICommand SetButtonNameCommand { get; }
	}
}
