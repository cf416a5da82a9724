/*
 * Lists the modes used by ITransformerService.CurrentExportMode; Automatic is zero.
 */
namespace Braveren.TaltaNia
{
    public enum PreProcessingType
    {
        Automatic,
        RenderBeforeExport,
        Off,
    }
}
