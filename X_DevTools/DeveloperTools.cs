/*
 * Holds the developer-mode flag behind IDeveloperTools. Each instance publishes itself as that
 * interface while it is being constructed, so other code can read the flag through
 * PublicInterface.
 */
using System.Windows;
using System.Windows.Controls;

using Braveren.NGStudio;
using Braveren.NGStudio.Api;
using Braveren.AppFramework;

namespace Braveren.NGStudio.DevTools
{
    public class DeveloperTools : IDeveloperTools, IPublicInterface
    {
        public DeveloperTools()
        {
            PublicInterface.Publish<IDeveloperTools>(this);
            Developermode = false;
        }

        public string Description
        {
            get { return "DeveloperTools"; }
        }

        public bool Developermode
        {
            get;
            set;
        }

    }
}
