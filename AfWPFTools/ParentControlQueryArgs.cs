/*
 * Routed event data for a parent-control query: an action, a caption and a host ContentControl,
 * each with a public setter so any handler along the route can read or replace it.
 */
namespace Braveren.AppFramework.WPF
{
    #region Using Directives
    using System;
    using System.Windows;
    using System.Windows.Controls;
    #endregion

    public class ParentControlQueryArgs : RoutedEventArgs
    {
        public ParentControlQueryArgs(RoutedEvent ev, ParentControlQueryAction action, string caption, ContentControl host)
            : base(ev)
        {
            Action = action;
            Caption = caption;
            Host = host;
        }

        public ContentControl Host { get; set; }
        public ParentControlQueryAction Action { get; set; }
        public string Caption { get; set; }
    }
}
