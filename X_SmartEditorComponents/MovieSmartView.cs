/*
 * A SmartView that reports the fixed view name MovieSmartView.
 */
namespace Braveren.NGStudio.EditorComponents.Smart
{
	public class MovieSmartView : SmartView
	{
		public override string ViewName { get { return "MovieSmartView"; } }
	}
}
