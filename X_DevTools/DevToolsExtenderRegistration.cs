/*
 * Registers the developer-tools extension with the application framework by reporting the services
 * it needs and publishing none. Init creates the DeveloperTools object and turns developer mode on
 * when the command line carries the developer flag. In that mode it loads the view commands from a
 * XAML resource dictionary and registers them. It then looks up the ISystem service and sets up
 * the cloud server type command state, either at once or from the SystemStarted event.
 */
using System;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using System.Windows;

namespace Braveren.NGStudio.DevTools
{
    using Braveren.TaltaNia;

    public class DevToolsExtenderRegistration : ExtenderRegistration
    {
        /// <summary>
        /// Service names that the framework must provide before this extender runs; GetDependencies
        /// hands them out.
        /// </summary>
        private static string[] dependon = new string[] {
                                "ISystem",
                                "IAssetDb",
                                "ICache",
                                "IAssetWatcherService",
                                "MediaBrowserComponents",
                                "IULSCloudConnector",
                                "ISettings",
            };

        /// <summary>
        /// Empty, so no names are published through GetDependencies, although DeveloperTools
        /// publishes itself when it is constructed.
        /// </summary>
        private static string[] publish = new string[]
                                {
                                    
                                };

        private DeveloperTools _DevTools;

        #region ExtenderRegistration implementation

        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;
            return Error.NoError;
        }

        public override Error Init()
        {
            _DevTools = new DeveloperTools();
            var cmdline = System.Environment.GetCommandLineArgs();
            // Starts at 1 because index 0 holds the program path. Only the exact spellings
            // "-developer" and "-Developer" match, so other casings leave developer mode off.
            for (int i = 1; i < cmdline.Length; i++)
            {
                switch (cmdline[i])
                {

                    case "-developer":
                    case "-Developer":
                        _DevTools.Developermode = true;
                        break;
                }
            }

            if (_DevTools.Developermode)
            {
                var commands = new ResourceDictionary();
                commands.Source = new Uri("pack://application:,,,/X_DevTools;Component/DevViewCommands.xaml");
                CommandRegistry.AddCommands(commands["DevToolsViewCommands"] as ViewCommandList, typeof(DevToolsCommands));
                // Registered with the whole application, the keyboard page lists them.
                CommandRegistry.RegisterCommandList(commands["DevToolsViewCommands"] as ViewCommandList);
            }


            rt = Braveren.AppFramework.PublicInterface.Get<Braveren.TaltaNia.ISystem>();
            if (rt != null)
            {
                // A system that started before this point gets the state set up directly, and
                // otherwise the handler waits for SystemStarted. If ISystem is not found, the
                // setup never runs.
                if (rt.IsStarted())
                {
                    DevToolsCommands.InitCloudServerTypeCommandState();
                }
                else
                {
                    rt.SystemStarted += OnSystemStarted;

                }
            }
            return Error.NoError;
        }

        public override Error ShutDown()
        {
            return Error.NoError;
        }

        private void OnSystemStarted(object sender, EventArgs e)
        {
            DevToolsCommands.InitCloudServerTypeCommandState();
        }
        #endregion

        #region private Members
#pragma warning disable 0169
        ISystem rt;
#pragma warning restore 0169
        #endregion
    }
}
