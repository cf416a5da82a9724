/*
 * A context menu that can be shared through the Instance property, which creates one menu on first
 * access and returns that same object afterwards. The public constructor still allows separate
 * menus to be built.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands.Sequence;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    #pragma warning disable 169
    public partial class ClipFiltersContextMenu : ContextMenu
    {
        private static ClipFiltersContextMenu _instance;

        public ClipFiltersContextMenu()
        {
            InitializeComponent();
        }
        
        public static ClipFiltersContextMenu Instance
        {
            get
            {
                // Created on the first read only, and never reset or replaced afterwards.
                if (_instance == null)
                {
                    _instance = new ClipFiltersContextMenu();
                }
                return _instance;
            }            
        }
    }
}
