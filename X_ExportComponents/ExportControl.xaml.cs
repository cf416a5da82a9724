/*
 * The code-behind for the export control's root element. Constructing an instance raises the
 * static isExportLoading flag and registers the instance with showLoading.exportControl. Once
 * loaded, it reopens F1 help for itself if the help window is already visible. The top grid's
 * mouse down, up and move events are passed on to the header handlers of the hosting
 * CustomWindowBase.
 */
using System.CodeDom.Compiler;
using System.Windows;
using System.Windows.Input;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.EditorComponents.Util;

// ReSharper disable CheckNamespace
namespace Braveren.NGStudio.EditorComponents.Export
{
    /// <summary>
    /// Interaction logic for ExportControl.xaml
    /// </summary>
    public partial class ExportControl 
    {
        /// <summary>
        /// Static, so one value is shared by every ExportControl; the constructor sets it to true
        /// and nothing here sets it back.
        /// </summary>
        public static bool isExportLoading=false;

        public ExportControl()
        {
            InitializeComponent();
            isExportLoading = true;
            // Assigned after InitializeComponent, so showLoading receives an instance whose XAML
            // elements already exist.
            showLoading.exportControl = this;
        }

        #region Event Handling

        void OnLoaded(object sender, RoutedEventArgs e)
        {
            // F1 help is shown for this control only when the help window is already open at load
            // time.
            if (Help.HelpWindowVisible)
            {
                Help.ShowF1Help(this);
            }
        }

        void OnTopGridMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The cast yields null when the control is not in a window or the host is not a
            // CustomWindowBase; the event is then ignored.
            var window = Window.GetWindow(this) as CustomWindowBase;

            if (window != null)
            {
                window.Header_MouseLeftButtonDown(sender, e);
            }
        }

        void OnTopGridMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var window = Window.GetWindow(this) as CustomWindowBase;
            if (window != null)
            {
                window.Header_MouseLeftButtonUp(sender, e);
            }
        }

        void OnTopGridMouseMove(object sender, MouseEventArgs e)
        {
            var window = Window.GetWindow(this) as CustomWindowBase;
            if (window != null)
            {
                window.Header_MouseMove(sender, e);
            }
        }


        #endregion

    }
}
