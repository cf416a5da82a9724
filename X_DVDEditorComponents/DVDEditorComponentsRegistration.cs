/*
 * Registers the DVD editor extension with the application framework. GetDependencies reports the
 * names the extension relies on and the interface names it provides. Init then sets everything up
 * in a fixed sequence: it publishes each model interface against its concrete class and registers
 * view factories. It also loads command lists from XAML resource dictionaries and merges a
 * localisation dictionary into the application resources. Init returns NoError unless one of these
 * steps throws.
 */
using System;
using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.DVDEditorComponents
{
    class DVDEditorComponentsRegistration : ExtenderRegistration
    {
        /// <summary>
        /// Names handed back as depending by GetDependencies.
        /// </summary>
        static string[] dependon = { "MediaBrowserComponents", "ITimelineModel" };
        /// <summary>
        /// Interface names reported to the framework as this extension's output.
        /// </summary>
        static string[] publish = { "IDVDTimelineModel", "IDVDMenuListModel", "IDVDToolbarModel", "IDVDChapterListModel" };

        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            // The static arrays are returned directly rather than copied, so a caller that changes
            // them changes what every later call reports.
            depending = dependon;
            publishing = publish;
            return Error.NoError;
        }

        public override Error Init()
        {
            // Publish DVDTimelineModel 
            ClassTypeImplementingInterface.Publish<IDVDTimelineModel>(typeof(DVDTimelineModel));
            
            //View factory 
            ModelViewManager.RegisterView(new DVDTimelineViewFactory());

            // Publish DVDChapterListModel
            ClassTypeImplementingInterface.Publish<IDVDChapterListModel>(typeof(DVDChapterListModel));

            // View factory 
            ModelViewManager.RegisterView(new DVDChapterListViewFactory());

            // Command list resource dictionary. 
            ResourceDictionary resChapterPathList = new ResourceDictionary();
            // Assigning Source loads the XAML at once. The entry read by key below is cast to
            // ViewCommandList, so it must be of that type or the cast throws.
            resChapterPathList.Source = new Uri("pack://application:,,,/X_DVDEditorComponents;component/ChapterList/DVDChapterListViewCommands.xaml", UriKind.Absolute);

            // Register command list.
            CommandRegistry.RegisterCommandList((ViewCommandList)resChapterPathList["DVDChapterListViewCommands"]);

            // Publish DVDMenuListModel
            ClassTypeImplementingInterface.Publish<IDVDMenuListModel>(typeof(DVDMenuListModel));

            // View factory 
            ModelViewManager.RegisterView(new DVDMenuListViewFactory());

            // Command list resource dictionary. 
            ResourceDictionary resMenuList = new ResourceDictionary();
            // Same load-then-register pattern as the chapter list, with this file's own key.
            resMenuList.Source = new Uri("pack://application:,,,/X_DVDEditorComponents;component/MenuList/DVDMenuListViewCommands.xaml", UriKind.Absolute);

            // Register command list.
            CommandRegistry.RegisterCommandList((ViewCommandList)resMenuList["DVDMenuListViewCommands"]);

            // Publish MenuOverlayModel
            ClassTypeImplementingInterface.Publish<IMenuOverlayModel>(typeof(MenuOverlayModel));

            // View factory 
            ModelViewManager.RegisterView(new MenuOverlayViewFactory());

            // Command list resource dictionary. 
            ResourceDictionary menuOverlay = new ResourceDictionary();
            // The menu overlay model published above is not in the publish array.
            menuOverlay.Source = new Uri("pack://application:,,,/X_DVDEditorComponents;component/MenuOverlay/MenuOverlayViewCommands.xaml", UriKind.Absolute);

            // Register command list.
            CommandRegistry.RegisterCommandList((ViewCommandList)menuOverlay["MenuOverlayViewCommands"]);

            // Publish DVDToolbarModel

            ClassTypeImplementingInterface.Publish<IDVDToolbarModel>(typeof(DVDToolbarModel));

            // View factory 

            ModelViewManager.RegisterView(new DVDToolbarViewFactory());

            // Command list resource dictionary. 

            ResourceDictionary resDVDToolbar = new ResourceDictionary();

            // The toolbar's command list comes from its own XAML in the same assembly.
            resDVDToolbar.Source = new Uri("pack://application:,,,/X_DVDEditorComponents;component/Toolbar/DVDToolbarViewCommands.xaml", UriKind.Absolute);

            // Register command list.
            CommandRegistry.RegisterCommandList((ViewCommandList)resDVDToolbar["DVDToolbarViewCommands"]);

            // localisation resource dictionary.
            ResourceDictionary res = new ResourceDictionary();
            res.Source = new Uri("pack://application:,,,/X_DVDEditorComponents;Component/LocalizationDictionary.xaml", UriKind.Absolute);
            // Merging into Application.Current.Resources makes the localised entries reachable by
            // resource lookup from any view, so Application.Current must exist when Init runs.
            Application.Current.Resources.MergedDictionaries.Add(res);

            // These three factories are registered without a model publication or a command list
            // of their own here.
            ModelViewManager.RegisterView(new SceneSelCreateMenuViewFactory());
            ModelViewManager.RegisterView(new SceneSelModifyMenuViewFactory());
            ModelViewManager.RegisterView(new DVDMenuPreviewFactory());

            return Error.NoError;
        }

    }
}
