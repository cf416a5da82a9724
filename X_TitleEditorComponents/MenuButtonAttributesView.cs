/*
 * Supplies the view for a menu button attributes model. The factory ranks only
 * MenuButtonAttributesModel as a perfect match and creates a view whose user control is built from
 * that model. Setting Model points the control's DataContext at it, and Shutdown clears the
 * bindings and context before the control is released.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
	/// <summary>
	/// Creates the view for the menu button attributes model
	/// </summary>
    public class MenuButtonAttributesViewFactory : IViewFactory
    {
		#region IViewFactory Members

		/// <summary>
		/// Neither the hint nor the model type is checked here; selection relies on GetRanking.
		/// </summary>
		public IView Create(IModel model, MvViewHint hint)
		{
			return new MenuButtonAttributesView(model);
		}

		public MvRanking GetRanking(IModel model, MvViewHint hint)
		{
            if (model is MenuButtonAttributesModel)
				return MvRanking.PerfectMatch;

			return MvRanking.MisMatch;
		}

       #endregion
	}

	/// <summary>
	/// View for the menu button attributes model
	/// </summary>
	public class MenuButtonAttributesView : View, IMenuButtonAttributesView
    {
		/// <summary>
		/// The user control of this view
		/// </summary>
        MenuButtonAttributesViewControl _UserControl;

        public string Description { get { return "Menu Button Attributes View"; } }
        public override string ViewName { get { return "MenuButtonAttributes"; } }

        public override System.Windows.FrameworkElement UIElement
        {
            get { return (System.Windows.FrameworkElement)_UserControl; }
        }

        public override IModel Model
        {
            set
            {
                base.Model = value;
                // The control is created in the constructor, so it already exists whenever Model
                // is assigned.
                _UserControl.DataContext = Model;
            }
        }

        public override void Shutdown()
        {
            MemDebug.ShouldCollect(this, "TitleEditorModel", typeof(MenuButtonAttributesView).Name + " View");
            MemDebug.ShouldCollect(_UserControl, "TitleEditorModel", typeof(MenuButtonAttributesView).Name + " Control");
            // Bindings and DataContext are cleared before the field is dropped, so the control
            // keeps no reference to the model; after this call UIElement returns null.
            BindingOperations.ClearAllBindings(_UserControl);
            _UserControl.DataContext = null;
            _UserControl = null;
            base.Shutdown();
        }

        public MenuButtonAttributesView(IModel model)
        {
            _UserControl = new MenuButtonAttributesViewControl(model);
        }

    }
}
