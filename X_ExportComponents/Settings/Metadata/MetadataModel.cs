/*
 * Declares an empty marker interface and a model whose Initialize and Shutdown defer to the base
 * Model, adding only a fixed description string.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Export.Settings.Metadata
{
    public interface IMetadataModel
    {
    }

    public class MetadataModel : Model, IMetadataModel
    {
        public MetadataModel()
        {
        }

        public string Description
        {
            get
            {
                return "Metadata model";
            }
        }

        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
        }

        public override bool Shutdown()
        {
            return base.Shutdown();
        }
    }
}
