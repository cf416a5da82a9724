/*
 * Lower-library model for the title editor; its player model can only be set, and its open state
 * can only be read.
 */
using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.Api
{
    public interface ITitleLowerLibModel : IModel, IBaseTitleEditorModel
    {
        IIMGPlayerModel IMGPlayerModel { set; }
        bool IsLowerLibraryOpen { get; }
    }
}
