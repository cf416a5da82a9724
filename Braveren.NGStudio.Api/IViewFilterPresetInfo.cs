
/*
 * Library view filter preset: name, filter, label, active item, scroll position and icon key, with
 * a writable pin state.
 */
namespace Braveren.NGStudio.Api
{
    public interface IViewFilterPresetInfo
    {
        string Name { get; }
        IAssetFilter Filter { get; }
        string Label { get; }
        uint ActiveItem { get; }
        bool IsTabPinned { get; set; }
        double ScrollPosition { get; }
        string IconGeometryResourceKey { get; }
    }
}
