/*
 * Shows how full the drive behind a chosen folder is. Setting CurrentDirectory, either from a
 * binding or from the folder button, runs a static change callback. The callback clears
 * ProgressValue, then checks the path and the drive and sets it to the whole-number percentage of
 * the drive that is in use. The folder button opens a shell folder dialog. The dialog starts on
 * the current directory and is owned by the hosting window. Only a folder that exists is written
 * back to CurrentDirectory, which recalculates the bar.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using Braveren.AppFramework.WPF.Shell;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.Export.Controls
{
    /// <summary>
    /// Interaction logic for DriveControl.xaml
    /// </summary>
    public partial class DriveControl : UserControl
    {
        public DriveControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Gets/sets the current directory.
        /// </summary>
        public static DependencyProperty CurrentDirectoryProperty =
               DependencyProperty.Register("CurrentDirectory",
                        typeof(string),
                        typeof(DriveControl),
                        new FrameworkPropertyMetadata(
                            new PropertyChangedCallback(CurrentDirectoryChangedCallback)));
        /// <summary>
        /// The CLR wrapper is not called when the value changes through a binding, but the change
        /// callback in the property metadata runs for every change, so update logic belongs there.
        /// </summary>
        public string CurrentDirectory
        {
            get { return (string)GetValue(CurrentDirectoryProperty); }
            set { SetValue(CurrentDirectoryProperty, value); }
        }

        /// <summary>
        /// Holds a whole-number percentage from 0 to 100, stored as a double, and starts at 0.0.
        /// </summary>
        public static DependencyProperty ProgressValueProperty =
               DependencyProperty.Register("ProgressValue",
                        typeof(double),
                        typeof(DriveControl),
                        new FrameworkPropertyMetadata(0.0));
        public double ProgressValue
        {
            get { return (double)GetValue(ProgressValueProperty); }
            set { SetValue(ProgressValueProperty, value); }
        }

        /// <summary>
        /// Handles changes to the current directory 
        /// </summary>
        protected static void CurrentDirectoryChangedCallback(DependencyObject depObj, DependencyPropertyChangedEventArgs args)
        {
            string currentDirectory = args.NewValue as string;
            DriveControl driveControl = (DriveControl)depObj;
            // Cleared first so that every early return below leaves 0 rather than the previous
            // drive's figure.
            driveControl.ProgressValue = 0;

            if (!string.IsNullOrEmpty(currentDirectory))
            {
                /// Check wether it is a rooted path
                if (!Path.IsPathRooted(currentDirectory) || !Directory.Exists(currentDirectory))
                {
                    return;
                }

                DriveInfo driveInfo;
                try
                {
                    // DriveInfo throws ArgumentException for paths it cannot map to a drive
                    // letter, such as UNC share paths; the bar then stays at 0.
                    driveInfo = new DriveInfo(currentDirectory);
                }
                catch (ArgumentException)
                {
                    return;
                }
                // Size queries on a drive that is not ready, such as an empty removable drive,
                // would throw, so such drives are skipped.
                if (driveInfo.IsReady)
                {
                    // Despite its name this is the used space. For example, 500 GB total and 125
                    // GB free gives 375 GB used, 375/500*100 = 75.0, stored as 75; Convert.ToInt32
                    // rounds half to even, so 62.5 becomes 62.
                    long driveTotalSpace = driveInfo.TotalSize - driveInfo.TotalFreeSpace;
                    long driveFreeSpace = driveInfo.TotalFreeSpace;
                    double percentOccupied = ((Convert.ToDouble(driveTotalSpace) / Convert.ToDouble(driveInfo.TotalSize)) * 100);
                    driveControl.ProgressValue = Convert.ToInt32(percentOccupied);
                }
            }
        }

        // Handle SelectFolder button click:
        private void OnChangeFolderClick(object sender, RoutedEventArgs args)
        {
            ShellFolderSelectDialog dlg = new ShellFolderSelectDialog();
            // Standard shell browse-for-folder flags: the newer dialog style, file-system folders
            // only, and validation of typed names.
            dlg.DetailsFlags = ShellFolderSelectDialog.BrowseInfoFlag.BIF_NEWDIALOGSTYLE |
                               ShellFolderSelectDialog.BrowseInfoFlag.BIF_RETURNONLYFSDIRS |
                               ShellFolderSelectDialog.BrowseInfoFlag.BIF_VALIDATE;

            // Set the initial folder when browsing is done:
            dlg.OnInitialized += delegate(ShellFolderSelectDialog o, ShellFolderSelectDialog.InitializedEventArgs e)
            {
                // SetSelection needs the dialog's window handle, which exists only once the dialog
                // has been created, so the initial folder is set from this event and not before
                // ShowDialog.
                dlg.SetSelection(e.hwnd, CurrentDirectory);
            };

            // We need to set the owning window's handle:
            Window owner = Window.GetWindow(this);
            // Before the control is placed in a window there is no owner, and the dialog is then
            // shown unowned.
            if (null != owner)
            {
                dlg.HwndOwner = new System.Windows.Interop.WindowInteropHelper(owner).Handle;
            }

            // Open the dialog box and process the result:
            bool? res = dlg.ShowDialog();
            // A null result counts as false, so it is handled like a cancel.
            if (false != res.GetValueOrDefault())
            {
                // The chosen path is checked again; assigning it fires the change callback, which
                // recalculates ProgressValue.
                if (Directory.Exists(dlg.Path))
                {
                    CurrentDirectory = dlg.Path;
                }
            }
        }
    }
}
