/*
 * Selection control built from XAML around a track tree, exposing the generated container for a
 * given track item so layout code can reach that track's element.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Braveren.AppFramework;
using Braveren.NGStudio.Api;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Interaction logic for TrackTreeControl.xaml
	/// </summary>
	public partial class TrackTreeControl : BasicSelectionControl, IBasicControlInfo
	{
		/// <summary>
		/// constructor
		/// </summary>
		public TrackTreeControl()
		{
			InitializeComponent();
		}
		/// <summary>
		/// for ControlLayoutSensor
		/// </summary>
		public FrameworkElement GetTrackControl(int trackIndex)
		{
            // Returns null when the index is out of range or its container has not been generated
            // yet.
            return trackTree.ItemContainerGenerator.ContainerFromIndex(trackIndex) as FrameworkElement;
		}
	}
}
