using System;
using System.Windows;
using Api = Braveren.NGStudio.Api;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.ControlPanelComponents
{
	/// <summary>
	/// Publishes IControlPanel and depends on nothing, so it can initialize before any component
	/// that registers settings pages.
	/// </summary>
	public class ControlPanelRegistration : ExtenderRegistration
	{
		private static string[] dependon = new string[0];
		private static string[] publish  = new string[] { "IControlPanel" };

		// get the dependencies (which you need/use) and the interfaces you will offer
		public override ExtenderRegistration.Error GetDependencies(out string[] depending, out string[] publishing)
		{
			depending  = dependon;
			publishing = publish;
	
			return ExtenderRegistration.Error.NoError;
		}


		// set up your register interface for the extender
		public override ExtenderRegistration.Error Init()
		{
			RegisterControlPanel();
			
			//---------------------------------------
			// Resources:

			// initialize dictionary from resource
			ResourceDictionary resources = new ResourceDictionary();
			// Both command calls below expect the key "ControlPanelViewCommands" in this
			// dictionary.
			resources.Source = new Uri("pack://application:,,,/X_ControlPanel;Component/ControlPanelViewCommands.xaml");

			// set up the commands, linking to the underlying methods
			// static part
			CommandRegistry.AddCommands(resources["ControlPanelViewCommands"] as ViewCommandList, typeof(ControlPanelCommands));

			// register command list with the whole application
			CommandRegistry.RegisterCommandList(resources["ControlPanelViewCommands"] as ViewCommandList);


			// skin resources
			ResourceDictionary dict = new ResourceDictionary();
			dict.Source = new Uri("pack://application:,,,/X_ControlPanel;Component/Resources.xaml", UriKind.Absolute);
			// Merged into application resources, so resource lookups in the control panel can fall
			// back to these skin resources.
			Application.Current.Resources.MergedDictionaries.Add(dict);
			
			return ExtenderRegistration.Error.NoError;
		}

		/// <summary>
		/// Registers the control panel's view factory and publishes the control panel.
		/// </summary>
		public static void RegisterControlPanel()
		{
			// register the view factory itself
			ModelViewManager.RegisterView(new ControlPanelViewFactory());

			// create the public interface
			ControlPanel IControlPanel = ControlPanel.Instance;
			
			// Publishing the singleton makes ShowControlPanelCanExec return true and lets other
			// components reach Register.
			PublicInterface.Publish<Api.IControlPanel>(IControlPanel);
		}


		public override ExtenderRegistration.Error ShutDown()
		{
			return base.ShutDown();
		}
	}
}
