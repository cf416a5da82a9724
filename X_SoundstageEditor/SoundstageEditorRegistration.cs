/*
 * Registers the soundstage editor at start-up. Init merges the editor's resource dictionary into
 * the application's resources, then registers the view factory and the model factory.
 * GetDependencies names the services those registrations need first.
 */
using System;
using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.Editors.SoundstageEditor
{
    /// <summary>
    /// Registers the strings, view factory and model factory of the soundstage editor.
    /// </summary>
    public class SoundstageEditorRegistration : ExtenderRegistration
    {
        /// <summary>
        /// Services that GetDependencies reports as needed before Init runs. RegisterModelFactory
        /// gets IEditorModelManager through PublicInterface, and the model factory asks
        /// ISoundstageService about providers.
        /// </summary>
        static string[] dependon = new string[] { "IEditorModelManager", "ISoundstageService" };
        static string[] publish = new string[] { "" };

        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;
            return Error.NoError;
        }

        public override Error Init()
        {
            ResourceDictionary dictionaryResource = new ResourceDictionary();
            dictionaryResource.Source = new Uri("pack://application:,,,/X_SoundstageEditor;Component/Resources.xaml", UriKind.Absolute);
            // Once the dictionary is added to the application's resources, its entries can be
            // looked up from any window of the application.
            Application.Current.Resources.MergedDictionaries.Add(dictionaryResource);

            ModelViewManager.RegisterView(new SoundstageEditorViewFactory());
            RegisterModelFactory();
            return Error.NoError;
        }

        /// <summary>
        /// Registers the soundstage editor's model factory with the editor model manager.
        /// </summary>
        public static void RegisterModelFactory()
        {
            PublicInterface.Get<IEditorModelManager>().RegisterEditorModel(new SoundstageEditorModelFactory());
        }
    }
}
