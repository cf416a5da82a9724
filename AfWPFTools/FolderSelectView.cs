/*
 * Templated content control for choosing a folder, whose look comes from the style keyed by its
 * own type. It declares a PART_TreeView tree view part for that template. It carries two bindable
 * dependency properties: which root folders should be visible, defaulting to MyComputer, and the
 * currently selected ShellFolder, null until one is set.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Braveren.AppFramework.WPF.Shell;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Tells designers and style authors that the template is expected to contain a TreeView named
    /// PART_TreeView.
    /// </summary>
    [TemplatePart(Name = "PART_TreeView", Type = typeof(TreeView))]
    public class FolderSelectView : ContentControl
    {
        #region Constructors

        static FolderSelectView()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof (FolderSelectView),
                new FrameworkPropertyMetadata(typeof (FolderSelectView)));
        }

       #endregion

        #region Public Properties

        public RootFolderType VisibleRootFolderTypes {
            get { return (RootFolderType)GetValue(VisibleRootFolderTypesProperty); }
            set { SetValue(VisibleRootFolderTypesProperty, value); }
        }
        /// <summary>
        /// RootFolderType is used as a value type here, with MyComputer as the default when nothing
        /// is set.
        /// </summary>
        public static readonly DependencyProperty VisibleRootFolderTypesProperty =
            DependencyProperty.Register(
            "VisibleRootFolderTypes",
            typeof(RootFolderType),
            typeof(FolderSelectView),
            new System.Windows.FrameworkPropertyMetadata(RootFolderType.MyComputer));

        public ShellFolder SelectedShellFolder {
            get { return (ShellFolder)GetValue(SelectedShellFolderProperty); }
            set { SetValue(SelectedShellFolderProperty, value); }
        }
        /// <summary>
        /// Null by default, which stands for no folder selected.
        /// </summary>
        public static readonly DependencyProperty SelectedShellFolderProperty =
            DependencyProperty.Register(
            "SelectedShellFolder",
            typeof(ShellFolder),
            typeof(FolderSelectView),
            new System.Windows.FrameworkPropertyMetadata(null));
        #endregion

        #region Public Methods

        void OnLoaded(object sender, RoutedEventArgs e)
        {
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
        }
        #endregion
    }
}
