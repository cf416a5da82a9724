using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// The asset inspector in the library's horizontal strip: the inspector control at Essentials
    /// detail, under the name the library view looks it up by.
    /// </summary>
    public class AssetInspectorHorizontalViewControl : UserControlView
    {
        public AssetInspectorHorizontalViewControl()
        {
            Content = new AssetInspectorViewControl { Detail = AssetInspectorLevelOfDetail.Essentials };
        }

        public override string ViewName { get { return "AssetInspectorHorizontal"; } }
    }
}
