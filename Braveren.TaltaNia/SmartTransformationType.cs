/*
 * Lists the modes for ITransformerService.TransformationType; Timeline is zero.
 */
namespace Braveren.TaltaNia
{
    public enum SmartTransformationType
    {
        Timeline,
        Timeline_Test_Plugin,
        Timeline_Test_Sink,
    }
}
