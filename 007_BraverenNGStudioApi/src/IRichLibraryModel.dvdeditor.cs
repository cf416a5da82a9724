namespace Braveren.NGStudio.Api
{
    public partial interface IRichLibraryModel
    {
        /// <summary>
        /// The library's view presets (tabs): the DVD editor keeps one for its disc menus.
        /// </summary>
        bool PresetExists(string presetName);
        string AddNewPreset();
        bool ActivatePreset(string presetName, CustomFilterDescription filter);
    }
}
