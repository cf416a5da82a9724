using System.ComponentModel;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Attributes panel of the title editor (font, look, background, menu button, stereoscopic).
    /// </summary>
    public interface IAttributesPanelModel : Braveren.AppFramework.WPF.IModel, INotifyPropertyChanged, IBaseTitleEditorModel
    {
    }
}
