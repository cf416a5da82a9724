using System.ComponentModel;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    /// <summary>
    /// A button of the selected menu as the menu overlay shows it: its place over the preview and
    /// where its link leads.
    /// </summary>
    public interface IOverlayInfoItem : INotifyPropertyChanged
    {
        double X { get; set; }
        double Y { get; set; }
        double Width { get; set; }
        double Height { get; set; }
        bool IsMouseInRect { get; set; }
        string Info { get; set; }
        bool IsLinked { get; set; }
        string ToolTip { get; set; }
        string LinkedToolTip { get; set; }
        eMenuButtonType ButtonType { get; set; }
        string ButtonName { get; set; }
        int ButtonId { get; set; }
        int ButtonRefId { get; set; }
        bool MoreThanOneMenu { get; set; }
#if !TRANSLATION
        System.Windows.Media.Brush BackgroundColor { get; set; }
#endif
    }

    /// <summary>
    /// A menu a button can be linked to, with the name it is listed under.
    /// </summary>
    public interface IDVDMenuItem
    {
        string Name { get; set; }
        IDVDMenu Menu { get; set; }
    }
}
