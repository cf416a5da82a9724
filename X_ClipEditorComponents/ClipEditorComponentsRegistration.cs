using System;
using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    /// <summary>
    /// Registers the clip editor components' views: the transport bar that the players ask for
    /// with the hint "TransportControls", the editors' player (BasePlayer), and the application
    /// resources they take.
    /// </summary>
    class ClipEditorComponentsRegistration : ExtenderRegistration
    {
        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = new string[0];
            publishing = new string[0];
            return Error.NoError;
        }

        public override Error Init()
        {
            ModelViewManager.RegisterView(new TransportView_ControlsFactory());
            ModelViewManager.RegisterView(new BasePlayerViewFactory());
            Application.Current.Resources.MergedDictionaries.Add(new ResourceDictionary { Source = new Uri("pack://application:,,,/X_ClipEditorComponents;component/Resources.xaml", UriKind.Absolute) });
            return Error.NoError;
        }
    }
}
