/*
 * Opens the eStore browser window through a shared command and supplies the table of named store
 * pages that the window looks keys up in. The static constructor builds the command and the
 * key-to-address table once, before either is first used. Executing ShowStorePlace opens a modal
 * EstoreWindow with the given key or address, or with the "Overview" key.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.HelpTools;
using Braveren.NGStudio.ElromexTools;

namespace Braveren.NGStudio.EStoreTools
{
    public class EStoreToolsCommands
    {
        private static ModelCommand _showStorePlaceCmd;
        private static Dictionary<string, string> _links;

        static EStoreToolsCommands()
        {
            _showStorePlaceCmd = new ModelCommand(ShowStorePlaceExec, null);

            // EstoreWindow.NavigateTo matches keys with the default case-sensitive comparer, so
            // "overview" is not found and is passed on as a URI instead.
            _links = new Dictionary<string, string>() 
            { 
                { "Overview", "http://go.vendor.example/shop/overview" },
                { "Effects", "http://go.vendor.example/shop/effects" },
                { "Transitions", "http://go.vendor.example/shop/transitions" },
                { "Montages", "http://go.vendor.example/shop/montages" },
                { "Titles", "http://go.vendor.example/shop/titles" },
                { "DVDMenus", "http://go.vendor.example/shop/dvd" },
                { "ScoreFitter", "http://go.vendor.example/shop/scorefitter" },
                { "Training", "http://go.vendor.example/shop/training" },
                { "Audio", "http://go.vendor.example/shop/audio" } 
            };
        }

        /// <summary>
        /// Returns the live dictionary rather than a copy, so entries added or changed through it
        /// affect every later lookup.
        /// </summary>
        public static Dictionary<string, string> EstoreLinks 
        {
            get { return _links; }
        }
        /// <summary>
        /// ICommand for launching the estorewindow
        /// </summary>
        public static ModelCommand ShowStorePlace { get { return _showStorePlaceCmd; } }

        private static void ShowStorePlaceExec(object param)
        {
            EstoreWindow dlg;
            // Param is a link key or a URL; without one the overview page is shown
            if (param is string)
            {
                dlg = new EstoreWindow(param as string);
            }
            else
            {
                dlg = new EstoreWindow("Overview");
            }
            // ShowDialog blocks until the store window is closed.
            dlg.ShowDialog();
        }
    }


}
