/*
 * Export editor window. While the help window is open, it passes keyboard focus changes to F1
 * help. It saves its bounds under the key ExportWindowSize when closing.
 */
using Braveren.AppFramework.WPF;
using Braveren.AppFramework.WPF.Controls;
using Braveren.NGStudio.EditorComponents.Util;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace Braveren.NGStudio.EditorComponents.Export
{
    /// <summary>
    /// Interaction logic for ExportEditor.xaml
    /// </summary>
    public partial class ExportEditor : CustomWindowBase
    {
        #region Create
        public ExportEditor()
        {
            InitializeComponent();
        }        

        /// <summary>
        /// The preview event fires before focus moves, even into nested controls. A source that is
        /// not a FrameworkElement is passed as null because of the as-cast.
        /// </summary>
        void OnPreviewGotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (Help.HelpWindowVisible)
            {
                Help.ShowF1Help(e.OriginalSource as FrameworkElement);
            }
        }

        private void OnExportEditorClosing(object sender, CancelEventArgs e)
        {
            WindowSettings.SaveWindowBounds(this, "ExportWindowSize", false);
        }
        #endregion
    }
}
