/*
 * Hosts an IView's UI element in a window with OK and Cancel commands and ties the outcome to the
 * view's model. Class-level command bindings route CmdOk and CmdCancel to handlers that consult
 * the overridable OnOK or OnCancel hooks, then set DialogResult and close. On closing, a model
 * implementing IApplyCancel, taken from the view's Model or else from the window Content, is told
 * to apply when DialogResult is true and to cancel otherwise. The view is then shut down.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.ComponentModel;

namespace Braveren.AppFramework.WPF
{
   [TemplatePart(Name = "PART_ButtonOk", Type = typeof(System.Windows.Controls.Button))]
   [TemplatePart(Name = "PART_ButtonCancel", Type = typeof(System.Windows.Controls.Button))]
   public class StandardDialog : BraverenWindow
   {
      static StandardDialog()
      {
         // Points the default style key at this type so the theme's StandardDialog template is
         // used.
         DefaultStyleKeyProperty.OverrideMetadata(typeof(StandardDialog),
            new FrameworkPropertyMetadata(typeof(StandardDialog)));

         // Class bindings let any button in the template or content raise CmdOk or CmdCancel
         // without per-instance wiring; the handler's sender is the dialog itself.
         CommandManager.RegisterClassCommandBinding(
            typeof(StandardDialog),
            new CommandBinding(CmdOk, OnExecuteOk));

         CommandManager.RegisterClassCommandBinding(
            typeof(StandardDialog),
            new CommandBinding(CmdCancel, OnExecuteCancel));
      }

      public static StandardDialog Create(string title, IView view, Window owner)
      {
         return StandardDialog.Create(title, view, owner, System.Windows.Size.Empty, System.Windows.Size.Empty);
      }

      /// <summary>
      /// Size.Empty skips the matching size settings, and the shorter overload passes it for both.
      /// When an owner is given, the dialog opens centred over it.
      /// </summary>
      public static StandardDialog Create(string title, IView view, Window owner, System.Windows.Size minSize, System.Windows.Size size)
      {
         StandardDialog dialog = new StandardDialog();
         dialog.Title = title;
         dialog.View = view;
         if (owner != null)
         {
            dialog.Owner = owner;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
         }
         if (!minSize.IsEmpty)
         {
            dialog.MinWidth = minSize.Width;
            dialog.MinHeight = minSize.Height;
         }
         if (!size.IsEmpty)
         {
            dialog.Width = size.Width;
            dialog.Height = size.Height;
         }

         return dialog;
      }

      public StandardDialog()
      {
         // OkCancel is the default; HasOkButton and HasCancelButton test individual flags of this
         // value.
         StandardDialogButtons = StandardDialogButtons.OkCancel;
      }

      public StandardDialogButtons StandardDialogButtons { get; set; }

      /// <summary>
      /// Whether the template shows its footer (the button row) and the Cancel button.
      /// </summary>
      public static readonly DependencyProperty FooterVisibilityProperty =
         DependencyProperty.Register("FooterVisibility", typeof(Visibility), typeof(StandardDialog), new FrameworkPropertyMetadata(Visibility.Visible));

      public static readonly DependencyProperty CancelButtonVisibilityProperty =
         DependencyProperty.Register("CancelButtonVisibility", typeof(Visibility), typeof(StandardDialog), new FrameworkPropertyMetadata(Visibility.Visible));

      public Visibility FooterVisibility
      {
         get { return (Visibility)GetValue(FooterVisibilityProperty); }
         set { SetValue(FooterVisibilityProperty, value); }
      }

      public Visibility CancelButtonVisibility
      {
         get { return (Visibility)GetValue(CancelButtonVisibilityProperty); }
         set { SetValue(CancelButtonVisibilityProperty, value); }
      }

      public bool HasOkButton
      {
         get { return (StandardDialogButtons & StandardDialogButtons.Ok) != 0; }
      }

      public bool HasCancelButton
      {
         get { return (StandardDialogButtons & StandardDialogButtons.Cancel) != 0; }
      }

      public static readonly RoutedCommand CmdOk = new RoutedCommand("Ok", typeof(StandardDialog));
      public static readonly RoutedCommand CmdCancel = new RoutedCommand("Cancel", typeof(StandardDialog));

      /// <summary>
      /// Setting a view shows its UIElement as the window content, and null clears the content.
      /// Assigning the same instance again does nothing.
      /// </summary>
      public IView View
      {
         get
         {
            return m_View;
         }
         set
         {
            if (m_View != value)
            {
               m_View = value;
               if (m_View != null)
               {
                  Content = m_View.UIElement;
               }
               else
               {
                  Content = null;
               }
            }
         }
      }

      /// <summary>
      /// Override to validate; returning false keeps the dialog open.
      /// </summary>
      protected virtual bool OnOK()
      {
         return true;
      }

      protected virtual bool OnCancel()
      {
         return true;
      }

      public override void OnApplyTemplate()
      {
         base.OnApplyTemplate();

         m_ButtonOk = GetTemplateChild("PART_ButtonOK") as System.Windows.Controls.Button;
         m_ButtonCancel = GetTemplateChild("PART_ButtonCancel") as System.Windows.Controls.Button;
      }

      /// <summary>
      /// DialogResult is set before Close so that OnClosing sees true and applies the model's
      /// changes.
      /// </summary>
      private static void OnExecuteOk(object sender, ExecutedRoutedEventArgs e)
      {
         var dlg = (StandardDialog)sender;

         if (dlg.OnOK())
         {
            dlg.DialogResult = true;
            dlg.Close();
         }
      }

      private static void OnExecuteCancel(object sender, ExecutedRoutedEventArgs e)
      {
         var dlg = (StandardDialog)sender;

         if (dlg.OnCancel())
         {
            dlg.DialogResult = false;
            dlg.Close();
         }
      }

      /// <summary>
      /// Any close other than OK leaves DialogResult false or null, so closing from the title bar
      /// also cancels the changes. The view is shut down only after the model has been applied or
      /// cancelled.
      /// </summary>
      protected override void OnClosing(CancelEventArgs e)
      {
         base.OnClosing(e);

         IApplyCancel applyCancelModel = null;

         var curView = View;
         if (curView != null)
         {
            applyCancelModel = curView.Model as IApplyCancel;
         }

         if (applyCancelModel == null)
         {
            applyCancelModel = this.Content as IApplyCancel;
         }

         if (applyCancelModel != null)
         {
            if (DialogResult == true)
            {
               applyCancelModel.ApplyChanges();
            }
            else
            {
               applyCancelModel.CancelChanges();
            }
         }

         if (curView != null)
         {
            curView.Shutdown();
         }
      }

      private System.Windows.Controls.Button m_ButtonOk;
      private System.Windows.Controls.Button m_ButtonCancel;
      private IView m_View;
   }
}
