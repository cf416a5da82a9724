/*
 * Edit text control with one extra string dependency property, EditModeOffText, which defaults to
 * empty. Each change goes through a static callback that forwards to a protected virtual hook. The
 * hook does nothing here, so subclasses react by overriding it.
 */
using System;
using Braveren.AppFramework.WPF;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    public class EditButtonNameTextControl : EditTextControl
    {
        #region Dependency Properties

        public static readonly DependencyProperty EditModeOffTextProperty =
            DependencyProperty.Register("EditModeOffText", typeof(string), typeof(EditButtonNameTextControl), new FrameworkPropertyMetadata(String.Empty, new PropertyChangedCallback(OnEditModeOffTextChanged)));

        #endregion

        #region Public Methods

        public string EditModeOffText
        {
            get
            {
                return (string)GetValue(EditModeOffTextProperty);
            }
            set
            {
                SetValue(EditModeOffTextProperty, value);
            }
        }

        #endregion

        #region Protected EventHandler

        
        protected virtual void  OnEditModeOffTextChanged(DependencyPropertyChangedEventArgs e)
        {
 	
        }

        #endregion

        #region Private EventHandler

        /// <summary>
        /// The callback WPF registers is static and cannot be overridden, so it casts the sender
        /// back to this type and dispatches to the instance method.
        /// </summary>
        private static void OnEditModeOffTextChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as EditButtonNameTextControl).OnEditModeOffTextChanged(e);

        }

        #endregion
    }
}
