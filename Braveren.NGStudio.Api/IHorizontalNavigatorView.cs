/*
 * Declares two view switches: one centers the selected item, the other turns drag-and-drop support
 * on or off.
 */
namespace Braveren.NGStudio.Api
{
	public interface IHorizontalNavigatorView
	{
		bool IsCenteringSelectedItem { get; set; }
		bool SupportDragAndDrop { get; set; }
	}
}
