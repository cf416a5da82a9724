/*
 * Code-behind that passes the clear and register button clicks, wired up in the XAML, on to the
 * ClearErrors and CallRegister events. A click with no subscriber does nothing.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.ElromexTools
{
    /// <summary>
    /// Interaction logic for PixieHandlerView.xaml
    /// </summary>
    public partial class PixieHandlerControl : UserControl
    {
        #region Constructor

        public PixieHandlerControl()
        {
            InitializeComponent();
        }

        #endregion

        #region Events

        public event Action ClearErrors;
        public event Action CallRegister;

        #endregion

        #region Event Handlers

        void OnClearPixie(object sender, RoutedEventArgs e)
        {
            if (ClearErrors != null)
                ClearErrors();
        }

        void OnRegisterPixie(object sender, RoutedEventArgs e)
        {
            if (CallRegister != null)
                CallRegister();
        }
        #endregion
    }
}
