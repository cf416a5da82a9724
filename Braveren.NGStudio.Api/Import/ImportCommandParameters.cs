/*
 * Settable holder for an import command's asset type filter and target collection name.
 */
namespace Braveren.NGStudio.Api.Import
{
    public class ImportCommandParameters
    {
        public ImportCommandParameters()
        {
        }

        public AssetTypeSet AssetTypes { get; set; }

        public string TargetCollection { get; set; }
    }
}
