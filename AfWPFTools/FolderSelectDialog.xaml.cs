/*
 * Hosts a folder selection control in a StandardDialog and offers a CustomizedContent dependency
 * property that callers can set to any object.
 */
using System.Windows;
using System.Windows.Controls;

using Braveren.AppFramework.WPF.Shell;

namespace Braveren.AppFramework.WPF
{
///<summary>
/// Interaction logic for FolderSelectDialog.xaml
///</summary>
public partial class FolderSelectDialog : StandardDialog
{
    public static readonly DependencyProperty CustomizedContentProperty =
          DependencyProperty.Register("CustomizedContent",
                                      typeof(object),
                                      typeof(FolderSelectDialog),
                                      new UIPropertyMetadata(null));
    public FolderSelectDialog()
    {
        InitializeComponent();
        // Makes the dialog its own DataContext, so bindings in its markup resolve against its
        // properties such as CustomizedContent.
        DataContext = this;
    }

    #region Public Properties
    public object CustomizedContent
    {
        get { return GetValue(CustomizedContentProperty); }
        set { SetValue(CustomizedContentProperty, value); }
    }
    /// <summary>
    /// Gives callers access to the folder selection element held in m_FolderSelectControl.
    /// </summary>
    public FolderSelectControl FolderSelectControl {
        get { return m_FolderSelectControl; }
    }
    #endregion
}
}
