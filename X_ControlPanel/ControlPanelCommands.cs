/*
 * Provides the command that opens the control panel as a modal dialog. The command may run only
 * while a control-panel interface is published. When it runs, it gets the view for the shared
 * ControlPanel model, switches it to the category named by the command parameter, and shows it in
 * a dialog with Apply and Cancel buttons.
 */
using System.Windows;
using Braveren.NGStudio.ElromexTools;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Api = Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.ControlPanelComponents
{
	/// class which holds all potential actions within this component
	/// each action is executed by a model command referencing an entry
	/// with in here
	public class ControlPanelCommands
	{
		//---------------------------------------------------------------------------
		// CUSTOM COMMANDS
		private static ModelCommand _showControlPanelCmd;

		static ControlPanelCommands()
		{
			_showControlPanelCmd  = new ModelCommand(ShowControlPanelExec, ShowControlPanelCanExec);
		}

		//--------------------------------------------------------------------------
		public static ModelCommand ShowControlPanel
		{
			get
			{
				return _showControlPanelCmd;
			}
		}

		private static bool ShowControlPanelCanExec(object param)
		{
			Api.IControlPanel controlPanel =
				PublicInterface.Get<Api.IControlPanel>();

			return (controlPanel != null);
		}

		private static void ShowControlPanelExec(object param)
		{		
			// Execution goes to ControlPanel.Instance directly, not to the published interface
			// that the can-execute check looks up.
			ControlPanel embeddedControlPanel	= ControlPanel.Instance;
			ControlPanelMainModel cpModel		= embeddedControlPanel.Model;
			// A parameter that is not a string reaches SwitchTo as null, which
			// ControlPanelMainView ignores, so the category chosen on load is shown.
			ControlPanelMainView view			= ModelViewManager.GetView(cpModel) as ControlPanelMainView;

			// jump to specific category preset
			view.SwitchTo(param as string);

			ViewDlgWindow dlg = new ViewDlgWindow(view,
												  StringTranslator.GetString("ControlPanel Title"),
												  ViewDlgWindowButtons.Apply | ViewDlgWindowButtons.Cancel,
												  new Size(700,400),
												  ViewDlgWindowDefaultButton.Default);

			dlg.Width	= 800;
			dlg.Height	= 560;

			Help.SetTopic(dlg, "F1Help_ControlPanel");
			Help.SetHelpCaption(dlg, dlg.Title);

			dlg.ShowDialog();
		}
	}
}
