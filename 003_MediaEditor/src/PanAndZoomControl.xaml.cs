using System.Windows;
using System.Windows.Controls;

using Braveren.AppFramework.ComponentModel;
using Braveren.AppFramework.WPF;
using Braveren.AssetManager.Types;
using Braveren.CommandSystem;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.Api.Animation;
using Braveren.NGStudio.Api.Media.ClipEditorMgr;
using Braveren.NGStudio.Api.Media.Editor;
using Braveren.NGStudio.Api.Media.Editor.EditCommands;
using Braveren.NGStudio.Api.Media.Editor.VideoMediaEngine;
using Braveren.NGStudio.Api.Media.Editor.VideoMediaEngine.EngineParameters;
using Braveren.NGStudio.EditorComponents.Util;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.NGStudio.EditorComponents.Util.EditorCore;
using Braveren.NGStudio.EditorComponents.Util.EditorCore.EditorCanvas;
using Braveren.NGStudio.Javanese;
using Braveren.NGStudio.Javanese.Skins;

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

        /// <summary>
        /// Looked up by name on every get rather than cached; returns null when no element of that
        /// name is in this control's namescope or it is not a UIElement.
        /// </summary>
        public UIElement SettingsPanel
        {
            get
            {
                return this.FindName("SettingsPanel") as UIElement;
            }
        }
    }
}
