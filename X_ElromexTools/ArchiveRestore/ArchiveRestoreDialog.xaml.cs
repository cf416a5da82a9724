/*
 * Dialog window whose only logic is in OnApplyTemplate, which binds the template's cancel button
 * to the CloseCommand of the window's data context, so pressing cancel runs that command.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.ElromexTools.ArchiveRestore
{
    /// <summary>
    /// Interaction logic for ArchiveRestoreDialog.xaml
    /// </summary>
    public partial class ArchiveRestoreDialog : BraverenWindow
    {
        public ArchiveRestoreDialog() {
            InitializeComponent();
        }

        public override void OnApplyTemplate() {
            base.OnApplyTemplate();

            //PART_ButtonCancel
            Button cancelButton = GetTemplateChild( "PART_ButtonCancel" ) as Button;
            // If the template has no part named PART_ButtonCancel, or that part is not a Button,
            // the cast yields null and no binding is made.
            if ( cancelButton != null )
            {
                cancelButton.SetBinding( ButtonBase.CommandProperty, new System.Windows.Data.Binding( "CloseCommand" ) );
            }
        }
    }
}
