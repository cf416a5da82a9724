/*
 * Pairs a visual element with its data item in two public fields.
 */
namespace Braveren.AppFramework.WPF
{
	public class VisualItemPair<TVisual, TDataItem>
	{
		public TVisual VisualElement;
		public TDataItem DataItem;
	}
}
