/*
 * Sends focus back to the timeline when the toolbar is clicked. A mouse-down anywhere in the
 * control sets DoFocusOnTimeline on the editor's timeline model. Clicks inside a popup and clicks
 * on the PART_DropDownButton toggle are left alone.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls.Primitives;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class TimelineToolBarViewControl 
    {
		public TimelineToolBarViewControl()
		{
			InitializeComponent();

			// Registered with handledEventsToo set to true, so the handler still runs after a
			// child control such as a button has marked the mouse-down handled.
			AddHandler(UIElement.MouseDownEvent, new MouseButtonEventHandler(OnMouseDown), true);
		}

		private void OnMouseDown(object sender, MouseButtonEventArgs e)
		{
			if (VisualTree.FindAncestorOrSelf<Popup, TimelineToolBarViewControl>(e.OriginalSource as DependencyObject) == null) // Check if component in a Popup
			{
				ToggleButton tbPopup = VisualTree.FindAncestorOrSelf<ToggleButton, TimelineToolBarViewControl>(e.OriginalSource as DependencyObject);
				if (tbPopup == null || tbPopup.Name != "PART_DropDownButton")
				{
					IMovieEditorModel sequenceEditorModel = DataContext as IMovieEditorModel;
					if (sequenceEditorModel != null && sequenceEditorModel.TimelineModel != null)
					{
						sequenceEditorModel.TimelineModel.DoFocusOnTimeline = true;
					}
				}
			}
		}

    }
}
