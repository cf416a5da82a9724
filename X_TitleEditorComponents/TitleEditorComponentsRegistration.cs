using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Media3D;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using WPF = Braveren.AppFramework.WPF;

using Braveren.NGStudio;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;


namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    /// Registers the title editing views, models and command lists with the application framework.
    /// GetDependencies is asked first; Init runs after the registry is initialized.
    /// </summary>
    class TitleEditorComponentsRegistration : ExtenderRegistration
    {
        /// <summary>
        /// An empty array tells the registry this extender depends on no other extender.
        /// </summary>
        private static String[] dependon = new String[0];

        /// <summary>
        /// Each name here should match a type published in Init. ITitleToolbarModel,
        /// ITitleLowerLibModel and IColorPickerModel are published in Init but not listed here.
        /// </summary>
        private static String[] publish = { "ITitlePlayerModel", "IDVDPlayerModel", "IAttributesPanelModel", "ILayerListModel" };

        //
        // Called by the ExtensionRegistry before Init to get information about dependencies 
        // and what we are going to publish or provide.
        // All extenders must implement this as it is used when initializing the registry. 
        // 
        public override Error GetDependencies(out String[] depending, out String[] publishing)
        {
            // The static arrays are handed out directly, so a caller that changes them changes
            // what later calls return.
            depending = dependon;
            publishing = TitleEditorComponentsRegistration.publish;
            return Error.NoError;
        }

        //
        // Called by the Application after the registry has been initialized. 
        //
        public override Error Init()
        {
            // Each view factory is registered once per Init call, so Init is meant to run only
            // once.
            WPF.ModelViewManager.RegisterView(new MenuButtonAttributesViewFactory());
            // Register FontAttributes
            WPF.ModelViewManager.RegisterView(new FontAttributesViewFactory());
            // Register LookAttributes
            WPF.ModelViewManager.RegisterView(new LookAttributesViewFactory());
            // Register Background
            WPF.ModelViewManager.RegisterView(new BackgroundAttributesViewFactory());
            // Register Stereoscopic
            WPF.ModelViewManager.RegisterView(new StereoscopicAttributesViewFactory());
            // Publish the instance of ShowColorCommandParameter to the registry - to be consumed by MultiColorCommandWrapper
            ClassTypeImplementingInterface.Publish<IShowColorCommandParameter>(typeof(Braveren.NGStudio.EditorComponents.TitleEditorComponents.ShowColorCommandParameter));
            // Publish the instance of ShowGradientCommandParameter to the registry - to be consumed by MultiColorCommandWrapper
            ClassTypeImplementingInterface.Publish<IShowGradientCommandParameter>(typeof(Braveren.NGStudio.EditorComponents.TitleEditorComponents.ShowGradientCommandParameter));
            //Register IMG Player
            WPF.ModelViewManager.RegisterView(new IMGPlayerViewFactory());
            //
            //Publish DVD Player model
            ClassTypeImplementingInterface.Publish<IDVDPlayerModel>(typeof(DVDPlayerModel));
            //Register the DVD player Commands
            ResourceDictionary dvdPlayerViewCommands = new ResourceDictionary();
            // The pack URI names the assembly X_TitleEditorComponents and a XAML path inside it;
            // renaming the assembly or moving the file breaks loading here, and the
            // ResourceDictionary Source setter throws during Init.
            dvdPlayerViewCommands.Source = new Uri("pack://application:,,,/X_TitleEditorComponents;component/TitlePlayer/DVDPlayerViewCommands.xaml");
            // The key must match the x:Key in the XAML exactly. The indexer returns null for an
            // unknown key, so a typo passes the cast and reaches RegisterCommandList as null; a
            // resource of another type makes the cast throw.
            WPF.CommandRegistry.RegisterCommandList((WPF.ViewCommandList)dvdPlayerViewCommands["DVDPlayerViewCommands"]);
            //
            //Publish Title Player model
            ClassTypeImplementingInterface.Publish<ITitlePlayerModel>(typeof(TitlePlayerModel));
            //Register the commands associated with Title Player ViewCommand.
            ResourceDictionary titlePlayerViewCommands = new ResourceDictionary();
            // Each command list is loaded after its model type is published, keeping every model,
            // its view and its commands together in one block.
            titlePlayerViewCommands.Source = new Uri("pack://application:,,,/X_TitleEditorComponents;component/TitlePlayer/TitlePlayerViewCommands.xaml");
            WPF.CommandRegistry.RegisterCommandList((WPF.ViewCommandList)titlePlayerViewCommands["TitlePlayerViewCommands"]);
            //
            //Publish Title ToolBar model
            ClassTypeImplementingInterface.Publish<ITitleToolbarModel>(typeof(TitleToolbarModel));
            // Register view
            WPF.ModelViewManager.RegisterView(new TitleToolbarViewFactory());
            //Register the commands associated with Title ToolBar ViewCommand.
            ResourceDictionary titleToolbarViewCommands = new ResourceDictionary();
            titleToolbarViewCommands.Source = new Uri("pack://application:,,,/X_TitleEditorComponents;component/Toolbar/TitleToolbarViewCommands.xaml");
            WPF.CommandRegistry.RegisterCommandList((WPF.ViewCommandList)titleToolbarViewCommands["TitleToolbarViewCommands"]);
            //
            //Publish Title LowerLib model
            ClassTypeImplementingInterface.Publish<ITitleLowerLibModel>(typeof(TitleLowerLibModel));
            // Register view
            WPF.ModelViewManager.RegisterView(new TitleLowerLibViewFactory());
            //Register the commands associated with Title LowerLib ViewCommand.
            ResourceDictionary titleLowerLibViewCommands = new ResourceDictionary();
            titleLowerLibViewCommands.Source = new Uri("pack://application:,,,/X_TitleEditorComponents;component/LowerLib/TitleLowerLibViewCommands.xaml");
            WPF.CommandRegistry.RegisterCommandList((WPF.ViewCommandList)titleLowerLibViewCommands["TitleLowerLibViewCommands"]);
            //
            //Publish LayerList model
            ClassTypeImplementingInterface.Publish<ILayerListModel>(typeof(LayerListModel));
            // Register view
            WPF.ModelViewManager.RegisterView(new LayerListViewFactory());
            //Register the commands associated with LayerList ViewCommand.
            ResourceDictionary LayerListViewCommands = new ResourceDictionary();
            LayerListViewCommands.Source = new Uri("pack://application:,,,/X_TitleEditorComponents;component/LayerList/LayerListViewCommands.xaml");
            WPF.CommandRegistry.RegisterCommandList((WPF.ViewCommandList)LayerListViewCommands["LayerListViewCommands"]);

            //Publish AttributesPanel model
            ClassTypeImplementingInterface.Publish<IAttributesPanelModel>(typeof(AttributesPanelModel));
            // Register view
            WPF.ModelViewManager.RegisterView(new AttributesPanelViewFactory());
            //Register the commands associated with Title AttributePanel ViewCommand.
            ResourceDictionary AttributesPanelViewCommands = new ResourceDictionary();
            AttributesPanelViewCommands.Source = new Uri("pack://application:,,,/X_TitleEditorComponents;component/AttributesPanel/AttributesPanelViewCommands.xaml");
            WPF.CommandRegistry.RegisterCommandList((WPF.ViewCommandList)AttributesPanelViewCommands["AttributesPanelViewCommands"]);
            //
            //Publish ColorPicker model
            ClassTypeImplementingInterface.Publish<IColorPickerModel>(typeof(ColorPickerModel));
            // Register view
            WPF.ModelViewManager.RegisterView(new ColorPickerViewFactory());
           
            //Register the commands associated with Title ColorPicker ViewCommand.
            ResourceDictionary colorPickerViewCommands = new ResourceDictionary();
            colorPickerViewCommands.Source = new Uri("pack://application:,,,/X_TitleEditorComponents;component/ColorPicker/ColorPickerViewCommands.xaml");
            WPF.CommandRegistry.RegisterCommandList((WPF.ViewCommandList)colorPickerViewCommands["ColorPickerViewCommands"]);

            // The localized text is merged into the application-wide resources, so its keys can be
            // found from any view, and an entry added to MergedDictionaries later wins over one
            // with the same key added earlier.
            ResourceDictionary dict = new ResourceDictionary();
            dict.Source = new Uri("pack://application:,,,/X_TitleEditorComponents;Component/LocalizationDictionary.xaml");
            // Application.Current must already exist when Init runs; this line dereferences it
            // without a check.
            Application.Current.Resources.MergedDictionaries.Add(dict);

            // Every step above either succeeds or throws; no failure Error value is ever returned.
            return Error.NoError;

        }// fn Init()

    }// class TitleEditorComponentsRegistration : ExtenderRegistration

}// ns Braveren.NGStudio.EditorComponents.TitleEditorComponents
