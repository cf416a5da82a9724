using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{

	/// <summary>
	/// Port of ScrollData class from WPF source (ScrollContentPresenter.cs).
	/// while our project is not using ScrollContentPresenter, the customizations made
	/// in ScrollContentpresenter are critical to our application. we should make any code change
	/// here rather than un ScrollContentPresenter
	/// </summary>
	public class ScrollData
	{
		public ScrollViewer ScrollOwner;
		public bool AllowHorizontal;
		public bool AllowVertical;
		public Size Extent;
		public Size Viewport;
		public Vector Offset;
		public Size MaxDesiredSize;

		/// <summary>
		/// Helper to reset the scrolling data when we're not using scrolling (Size = Infinity).
		/// </summary>
		public void ClearLayout()
		{
			// Offset and all sizes go back to zero; ScrollOwner and the Allow flags are kept.
			Size emptySize = new Size();
			Offset = new Vector();
			MaxDesiredSize = emptySize;
			Extent = emptySize;
			Viewport = emptySize;
		}

		public override string ToString()
		{
			// Lists only offset, extent and viewport.
			return string.Format("Offset {0}   - Extent: {1}   - Viewport : {2}", Offset.ToString(), Extent.ToString(), Viewport.ToString());
		}
	}

}
