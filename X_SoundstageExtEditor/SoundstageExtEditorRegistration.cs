/*
 * Registers the soundstage external editor with the host framework. GetDependencies names the
 * components it depends on and publishes a single empty name. Init merges the assembly's resource
 * dictionary into the application resources and registers the view factory. It registers the model
 * factory only when an IEditorModelManager is available, and reports NoError either way.
 */
using System;
using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;


namespace Braveren.NGStudio.Editors.SoundstageExtEditor
{
   public class SoundstageExtEditorRegistration : ExtenderRegistration
   {
      static string[] dependon = new string[] { "IDesktop", "MediaBrowserComponents", "ISettings" };
      static string[] publish = new string[] { "" };

      public override Error GetDependencies(out string[] depending, out string[] publishing)
      {
         depending = dependon;
         publishing = publish;
         return Error.NoError;
      }

      public override Error Init()
      {
         var dictionaryResource = new ResourceDictionary();

         dictionaryResource.Source = new Uri(
            "pack://application:,,,/X_SoundstageExtEditor;Component/Resources.xaml",            
            UriKind.Absolute);
         Application.Current.Resources.MergedDictionaries.Add(dictionaryResource);

         // VIEW
         ModelViewManager.RegisterView(new SoundstageExtEditorViewFactory());

         // SERVICE
         var emm = PublicInterface.Get<IEditorModelManager>();
         if (emm != null)
         {
            emm.RegisterEditorModel(new SoundstageExtEditorModelFactory());
         }
         return Error.NoError;
      }
   }
}
