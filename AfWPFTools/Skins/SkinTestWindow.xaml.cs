/*
 * Window tied to a Skin; when it closes, it sets that Skin's ShowTestWindow to false so the Skin
 * drops its reference to the closed window.
 */
using System;
using System.Windows.Controls;
using System.Windows;

namespace Braveren.AppFramework.WPF.Skins
{
    public partial class SkinTestWindow : Window
    {
        private Skin _parent;

        public SkinTestWindow(Skin parent)
        {
            _parent = parent;
            InitializeComponent();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            _parent.ShowTestWindow = false;
        }

    }
}
