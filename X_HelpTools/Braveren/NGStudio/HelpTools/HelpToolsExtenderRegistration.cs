/*
 * Extender that plugs the help tools into the application. While reporting its dependencies, it
 * also loads the help and e-store command lists from XAML resources and registers them. Init
 * merges the help resource dictionaries into the application resources and calls
 * MTBFTools.MTBF_StartNG. ShutDown closes the external help viewer, calls MTBFTools.MTBF_StopNG
 * and shuts down SmartMessageManager.
 */
using System;

using System.Windows.Threading;
using System.Windows;
using System.Windows.Controls;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Microsoft.Win32;

using Braveren.TaltaNia.AssetWatcherService;
using Braveren.AboutBox;

namespace Braveren.NGStudio.HelpTools
{
	public class HelpToolsExtenderRegistration : ExtenderRegistration
	{
        #region public interface

        /// <summary>
        /// Command registration happens here rather than in Init. GetDependencies runs before any
        /// extender is initialised, so these commands are registered before any Init runs.
        /// </summary>
        public override Braveren.AppFramework.ExtenderRegistration.Error GetDependencies(out string[] depending,
                                                                          out string[] publishing)
        {
            depending = dependon;
            publishing = publish;

            ResourceDictionary rdic = new ResourceDictionary();
            rdic.Source = new Uri("pack://application:,,,/X_HelpTools;Component/HelpViewCommands.xaml");
            // The as cast yields null when the resource under this key is not a ViewCommandList.
            ViewCommandList avidcommands = rdic["HelpToolsViewCommands"] as ViewCommandList;
            CommandRegistry.AddCommands(avidcommands, typeof(HelpToolsCommands));
            // Registered with the whole application, the keyboard page lists them.
            CommandRegistry.RegisterCommandList(avidcommands);

            ResourceDictionary estorercdic = new ResourceDictionary();
            estorercdic.Source = new Uri("pack://application:,,,/X_HelpTools;Component/EstoreViewCommands.xaml");
            ViewCommandList avidestorecommands = estorercdic["EStoreToolsViewCommands"] as ViewCommandList;
            CommandRegistry.AddCommands(avidestorecommands, typeof(Braveren.NGStudio.EStoreTools.EStoreToolsCommands));
            CommandRegistry.RegisterCommandList(avidestorecommands);

            return Error.NoError;
        }

		public override Braveren.AppFramework.ExtenderRegistration.Error Init()
		{
            ResourceDictionary rdic = new ResourceDictionary();
            rdic.Source = new Uri("pack://application:,,,/X_HelpTools;Component/Resources.xaml", UriKind.Absolute);
            // Merged into the application-wide resources, so styles and templates from these
            // dictionaries resolve anywhere in the application.
            Application.Current.Resources.MergedDictionaries.Add(rdic);

            ResourceDictionary rdic2 = new ResourceDictionary();
            rdic2.Source = new Uri("pack://application:,,,/X_HelpTools;Component/LinkedInfotipsResources.xaml", UriKind.Absolute);
            Application.Current.Resources.MergedDictionaries.Add(rdic2);

            MTBFTools.MTBF_StartNG();

			return Error.NoError;
		}

		public override Braveren.AppFramework.ExtenderRegistration.Error ShutDown()
		{
            HelpToolsCommands.CloseExternalHelpViewer();

            MTBFTools.MTBF_StopNG();

            SmartMessageManager.Shutdown();

			return Error.NoError;
		}
        #endregion

        /// <summary>
        /// Initialisation waits until the extender that publishes ISkinPackageDefault has been
        /// initialised.
        /// </summary>
        private static string[] dependon = new string[] { "ISkinPackageDefault" };

        /// <summary>
        /// Publishes nothing, so no other extender can depend on this one by interface name.
        /// </summary>
        private static string[] publish = new string[] { };
    }
}
