/*
 * Hosts the pan-and-zoom view and exposes its settings panel to outside code.
 */
using System.Windows;
using System.Windows.Controls;

using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;

namespace MediaEditor
{
	/// <summary>
	/// Interaction logic for PanAndZoomControl.xaml
	/// </summary>
	public partial class PanAndZoomControl : UserControl
	{
		public PanAndZoomControl()
		{
			this.InitializeComponent();
		}

        public UIElement SettingsPanel
        {
            get
            {
                // Looked up by name on every access; null if nothing has that name or it is not a
                // UIElement.
                return this.FindName("SettingsPanel") as UIElement;
            }
        }
    }
}
