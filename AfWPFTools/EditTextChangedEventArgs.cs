/*
 * Carries the text proposed at the end of an inline edit, tagged with the routed event it is
 * raised for.
 */
using System;
using System.Windows;

namespace Braveren.AppFramework.WPF
{
    public class EditTextChangedEventArgs : RoutedEventArgs
    {
        public EditTextChangedEventArgs(RoutedEvent id, string newText) 
        {
            // A null event id throws at once; newText itself may be null.
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }

            this.RoutedEvent = id;
            this.m_NewText = newText;
        }

        public string NewText
        {
            get { return m_NewText;  }
        }

        private string m_NewText;
    }
}
