/*
 * Sets up the movie editor extender with the host framework. GetDependencies reports the services
 * it needs and the ones it provides. Init then merges the shared resources into the application
 * and loads three command lists from XAML, registering them along with a command context. It also
 * publishes implementation types for the model interfaces and one clip-control register instance,
 * and registers the view factories that build views for models. PostInit does nothing beyond
 * reporting success.
 */
using System;
using System.Windows;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;


using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class MovieEditorComponentsRegistration : ExtenderRegistration
    {
        #region Dependencies, Initialization
        /// <summary>
        /// Hands out the two static arrays themselves, not copies. The publishing list names the
        /// same seven interfaces that Init publishes.
        /// </summary>
        public override ExtenderRegistration.Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = MovieEditorComponentsRegistration.dependon;
            publishing = MovieEditorComponentsRegistration.publish;
            return ExtenderRegistration.Error.NoError;
        }

        static string[] dependon = new string[] { "ISettings", "IPixieHandler" };
        static string[] publish = new string[] { "ITimelineModel", "INavigatorModel", "IStorylineModel", "IStorylineNavigationModel", "ITrimEditorModel", "IPreviewMediaPlayerModel", "IClipControlRegister" };

        public override ExtenderRegistration.Error Init()
        {
            // This dictionary is merged into Application.Current.Resources, so its keys become
            // reachable from any element in the application. Setting Source loads the XAML at that
            // point.
            Uri resourceLocator = new Uri("pack://application:,,,/X_MovieEditorComponents;Component/Resources.xaml", UriKind.Absolute);
            ResourceDictionary resourceDictionary = new ResourceDictionary();
            resourceDictionary.Source = resourceLocator;
            Application.Current.Resources.MergedDictionaries.Add(resourceDictionary);

            // Load the ViewCommands of Timeline
            resourceLocator = new Uri("pack://application:,,,/X_MovieEditorComponents;component/TimelineView/TimelineCommands.xaml", UriKind.Absolute);
            // The command dictionaries are loaded only to fetch one keyed entry and are never
            // merged into the application. The cast throws if that entry is not a ViewCommandList.
            resourceDictionary = new ResourceDictionary();
            resourceDictionary.Source = resourceLocator;
            // Registers the timeline command list under its resource key. The same
            // load-then-register steps repeat below for the timeline edit list and the surround
            // panel list.
            Braveren.AppFramework.WPF.CommandRegistry.RegisterCommandList((ViewCommandList)resourceDictionary["TimelineViewCommands"]);

            // Load the edit ViewCommands of Timeline
            resourceLocator = new Uri("pack://application:,,,/X_MovieEditorComponents;component/TimelineView/TimelineControls/TimelineControl/TimelineEditCommands.xaml", UriKind.Absolute);
            resourceDictionary = new ResourceDictionary();
            resourceDictionary.Source = resourceLocator;
            CommandRegistry.RegisterCommandList((ViewCommandList)resourceDictionary["TimelineEditViewCommands"]);

            // Load the ViewCommands of the SurroundPanel
            resourceLocator = new Uri("pack://application:,,,/X_MovieEditorComponents;component/TimelineView/ToolControls/SurroundPanel/SurroundPanelCommands.xaml", UriKind.Absolute);
            resourceDictionary = new ResourceDictionary();
            resourceDictionary.Source = resourceLocator;
            Braveren.AppFramework.WPF.CommandRegistry.RegisterCommandList((ViewCommandList)resourceDictionary["SurroundPanelViewCommands"]);

            // Register context name of commands that are flighted in this extender
            Braveren.AppFramework.WPF.CommandRegistry.RegisterContext("MovieEditor");

            // The model interfaces are published as implementation types. IClipControlRegister
            // below is instead published as one instance created here.
            ClassTypeImplementingInterface.Publish<ITimelineModel>(typeof(Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineModel));
            ClassTypeImplementingInterface.Publish<INavigatorModel>(typeof(Braveren.NGStudio.EditorComponents.MovieEditorComponents.NavigatorModel));
            ClassTypeImplementingInterface.Publish<IStorylineModel>(typeof(Braveren.NGStudio.EditorComponents.MovieEditorComponents.StorylineModel));
            ClassTypeImplementingInterface.Publish<IStorylineNavigationModel>(typeof(Braveren.NGStudio.EditorComponents.MovieEditorComponents.StorylineNavigationModel));
            ClassTypeImplementingInterface.Publish<ITrimEditorModel>(typeof(Braveren.NGStudio.EditorComponents.MovieEditorComponents.TrimEditorModel));
            ClassTypeImplementingInterface.Publish<IPreviewMediaPlayerModel>(typeof(Braveren.NGStudio.EditorComponents.MovieEditorComponents.PreviewMediaPlayerModel));

            // The clip control registers add their factories to this register; the track panels
            // create their clip controls through it.
            PublicInterface.Publish<IClipControlRegister>(new ClipControlRegister());

            ModelViewManager.RegisterView(new Braveren.NGStudio.EditorComponents.MovieEditorComponents.GenericPreviewFactory());
            ModelViewManager.RegisterView(new PreviewMediaPlayerViewFactory());

            ModelViewManager.RegisterView(new Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineViewFactory());
            ModelViewManager.RegisterView(new Braveren.NGStudio.EditorComponents.MovieEditorComponents.TrackHeaderViewFactory());
            ModelViewManager.RegisterView(new Braveren.NGStudio.EditorComponents.MovieEditorComponents.TimelineToolBarViewFactory());
            ModelViewManager.RegisterView(new Braveren.NGStudio.EditorComponents.MovieEditorComponents.NavigatorViewFactory());
            ModelViewManager.RegisterView(new Braveren.NGStudio.EditorComponents.MovieEditorComponents.NavigatorScrollerViewFactory());
            ModelViewManager.RegisterView(new Braveren.NGStudio.EditorComponents.MovieEditorComponents.NavigatorTimeRangeViewFactory());
            // ScrubberViewFactory ranks a good match only for a NavigatorModel, or a subclass,
            // with the ScrubberView or ScrubberViewNoBubble hint, and builds the simple scrubber
            // for the latter. Every other request gets a mismatch.
            ModelViewManager.RegisterView(new Braveren.NGStudio.EditorComponents.MovieEditorComponents.ScrubberViewFactory());
            ModelViewManager.RegisterView(new Braveren.NGStudio.EditorComponents.MovieEditorComponents.ClipContextMenuViewFactory());
            ModelViewManager.RegisterView(new Braveren.NGStudio.EditorComponents.MovieEditorComponents.TrimEditorViewFactory());
            ModelViewManager.RegisterView(new Braveren.NGStudio.EditorComponents.MovieEditorComponents.StorylineViewFactory());
            ModelViewManager.RegisterView(new Braveren.NGStudio.EditorComponents.MovieEditorComponents.StorylineConnectorViewFactory());
            ModelViewManager.RegisterView(new Braveren.NGStudio.EditorComponents.MovieEditorComponents.MovieEditorFloatingPanelsViewFactory());

            // No path through Init returns an error value; it always ends with NoError.
            return ExtenderRegistration.Error.NoError;
        }

        /// <summary>
        /// Nothing is left for the post-initialization phase; it only reports success.
        /// </summary>
        public override ExtenderRegistration.Error PostInit()
        {
            return ExtenderRegistration.Error.NoError;
        }

        #endregion

    }
}
