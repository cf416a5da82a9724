/*
 * Registers the smart editor components with the application framework. It declares the interfaces
 * it depends on and the ones it publishes. At Init it merges its resource dictionary into the
 * application resources, publishes the slide and movie smart model types with their view
 * factories, and adds a movie-mode bar tool to the library model. ShutDown has nothing to release.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.Smart
{
    public class SmartComponentsRegistration : ExtenderRegistration
    {
        // =============================================================
        // I'm registering...
        // =============================================================

        private static readonly string[] dependon = new[]
        {   
            "IRichLibraryModel",
            "IMediaImportAccess",
            "IPreviewMediaPlayerModel"
        };

        private static readonly string[] publish = new[]
        {
             "ISlideSmartModel",
             "IMovieSmartModel"
        };

        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;
            return Error.NoError;
        }

        public override Error Init()
        {
            // The library model is the only dependency checked here; without it nothing is
            // published and loading reports the missing publish.
            var cbm = PublicInterface.Get<IRichLibraryModel>();
            if (cbm == null)
            {
                return Error.MandatoryPublishNotPresent;
            }

            // Merged into the application-wide resources so that this assembly's pack-URI
            // resources are available to the views registered below.
            System.Windows.Application.Current.Resources.MergedDictionaries.Add(new System.Windows.ResourceDictionary { Source = new System.Uri("pack://application:,,,/X_SmartEditorComponents;component/Resources.xaml", System.UriKind.Absolute) });

            // Publish the slide smart model
            ClassTypeImplementingInterface.Publish<ISlideSmartModel>(typeof (SlideSmartModel));

            ModelViewManager.RegisterView(new SlideSmartViewFactory());

            // Publish the movie smart model
            ClassTypeImplementingInterface.Publish<IMovieSmartModel>(typeof(MovieSmartModel));

            ModelViewManager.RegisterView(new MovieSmartViewFactory());

            // Add the movie smart bar tool
            var barTool = new BarTool(cbm, BarTool.Mode.SmartMovie);
            // Only a movie-mode tool is added; the slide model is published without a bar tool
            // here.
            cbm.AddBarTool(barTool);

            return Error.NoError;
        }

        public override Error ShutDown()
        {
            return Error.NoError;
        }
    }
}
