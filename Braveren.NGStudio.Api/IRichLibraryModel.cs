using System;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// The library as an editor: it holds the media library model and opens the chosen items in
    /// their editors.
    /// </summary>
    public interface IRichLibraryModel : IEditorModel
    {
        IMediaLibraryModel LibraryModel { get; }
        bool OpenEditorOnExecute { get; set; }
        void AddBarTool(ILibraryBarTool tool);
        void NavigateToDbItem(Guid dbGuid);
        void NavigateToDbItem(Guid dbGuid, MTime sceneOffset);
        IModel CreateContextNavigator();
        void OpenSelectedItemsInEditor();
        void OpenSelectedItemsInEditor(IEditorModel editorModel);

        /// <summary>
        /// The library's view presets (tabs): the DVD editor keeps one for its disc menus.
        /// </summary>
        bool PresetExists(string presetName);
        string AddNewPreset();
        bool ActivatePreset(string presetName, CustomFilterDescription filter);
    }
}
