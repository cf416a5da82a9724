using System.Windows;

namespace Braveren.AppFramework.WPF.Controls.FloatingWindow
{
    /// <summary>
    /// A floating window entry: the view created for its panel model and the control it floats
    /// from.
    /// </summary>
    public interface IFloatingWindowItem
    {
        IView PanelView { get; }
        UIElement HostControl { get; set; }
    }

    /// <summary>
    /// Marks a model that a floating window shows as its panel.
    /// </summary>
    public interface IFloatingWindowPanelModel : IModel
    {
    }
}
