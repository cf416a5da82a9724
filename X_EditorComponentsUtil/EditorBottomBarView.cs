/*
 * Provides the editor's bottom bar view, a WPF control whose DataContext is the view itself, plus
 * the factory that picks it for EditorBottomBarModel models and the registration that publishes
 * this assembly's services. The Model must be set before CreateChildViews, Initialize or
 * property-change handling, since they all read the cast _model without checking it. Nested views
 * are made for every nested model except the context navigation model, which Initialize handles
 * with its own hint. The pan-zoom view is placed in the control's PanZoomViewControl slot during
 * Initialize and again whenever the model reports a PanZoomModel change.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.AppFramework;
using Braveren.NGStudio.ElromexTools;

namespace Braveren.NGStudio.EditorComponents.Util
{
    class EditorBottomBarView : EditorView, IEditorBottomBarView
    {
        public EditorBottomBarView()
        {
            // The view is the DataContext, so XAML bindings in the control resolve against this
            // view's properties, such as ContextNavigationView.
            _userControl = new EditorBottomBarControl();
            _userControl.DataContext = this;
        }

        public override IModel Model
        {
            get
            {
                return base.Model;
            }
            set
            {
                base.Model = value;
                // The cast yields null if the model does not implement IEditorBottomBarModel, and
                // later members dereference _model without a null check.
                _model = Model as IEditorBottomBarModel;
            }
        }

        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }

        public override string ViewName
        {
            get { return "EditorBottomBarView"; }
        }

        public string Description
        {
            get { return "EditorBottomBarView"; }
        }

        public override FrameworkElement GetElementByName(string name)
        {
            // Only these two plug-in host panels are resolved here; any other name is passed to
            // the base lookup.
            if (name == "PluginPanel")
            {
                return _userControl.PluginPanel;
            }
            else if (name == "PluginPanelBeforeNavigator")
            {
                return _userControl.PluginPanelBeforeNavigator;
            }
            else
            {
                return base.GetElementByName(name);
            }
        }

        public override void CreateChildViews()
        {
            foreach (Model m in _model.NestedModels)
            {
                // The navigator model is skipped because Initialize builds its view with a
                // navigator-specific hint; without this it would get a second nested view.
                if (m != _model.ContextNavigationModel)
                {
                    IView v = ModelViewManager.GetView(m, MvViewHint);
                    // A model with no matching view factory is skipped rather than added.
                    if (v != null)
                    {
                        AddNestedView(v);
                    }
                }
            }
           
        }

        public IView ContextNavigationView
        {
            get
            {
                return _contextNavigationView;
            }
            set
            {
                _contextNavigationView = value;
                // Raises the change so bindings on ContextNavigationView pick up the view that
                // Initialize assigns.
                OnPropertyChanged("ContextNavigationView");
            }
        }

        public override void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            base.OnModelPropertyChanged(sender, e);

            if (e.PropertyName == "PanZoomModel")
            {
                // The slot is emptied first, so it also ends up empty when the new PanZoomModel is
                // null.
                _userControl.PanZoomViewControl.Child = null;

                if (_model.PanZoomModel != null)
                {
                    IView v = ModelViewManager.GetView(_model.PanZoomModel, default(MvViewHint));
                    // This view is created after the parent's Initialize, so it is initialized
                    // here with a default MVCInfo.
                    v.Initialize(default(MVCInfo));
                    AddNestedView(v);

                    _userControl.PanZoomViewControl.Child = v.UIElement;
                }                
            }
        }

        public override void Initialize(MVCInfo info)
        {
            // The base class is initialized first, and the nested views are then set up for the
            // pan-zoom model and the navigator.
            base.Initialize(info);
            
            if (_model.PanZoomModel != null)
            {
                IView v = ModelViewManager.GetView(_model.PanZoomModel, default(MvViewHint));
                AddNestedView(v);

                _userControl.PanZoomViewControl.Child = v.UIElement;
            }

            IModel navigatorModel = _model.ContextNavigationModel;
            if (navigatorModel != null)
            {
                // The hint text is passed through as given with MvViewHint.level to choose the
                // navigator layout.
                string hintText = string.Format("NavigatorView NoMoveView");
                IView navLayout = ModelViewManager.GetView(navigatorModel, new MvViewHint(MvViewHint.level, hintText));

                // If no view is found, the navigator button keeps its current state and enabled
                // setting.
                if (navLayout != null)
                {
                    AddNestedView(navLayout);
                    navLayout.Initialize(MVCInfo);
                    ContextNavigationView = navLayout;

                    // With a navigator, the button starts Collapsed and enabled; without a
                    // navigator model it is Hidden and disabled.
                    _userControl.NavigatorButton.State = EditorBottomBarControl.NavigatorButtonControl.NavigatorButtonState.Collapsed;                    
                    _userControl.NavigatorButton.IsEnabled = true;
                }
            }
            else
            {
                _userControl.NavigatorButton.State = EditorBottomBarControl.NavigatorButtonControl.NavigatorButtonState.Hidden;
                _userControl.NavigatorButton.IsEnabled = false;
            }            
        }

        public override void Shutdown()
        {
            // The control's bindings, child content, plug-in panel children and DataContext are
            // cleared before the base shutdown, so the control no longer refers to this view.
            if (_userControl != null)
            {
                //clear _userControl
                BindingOperations.ClearAllBindings(_userControl);
                _userControl.PanZoomViewControl.Child = null;
                _userControl.PluginPanel.Children.Clear();
                _userControl.DataContext = null;                
            }

            base.Shutdown();
        }

        private EditorBottomBarControl _userControl;
        private IEditorBottomBarModel _model;
        private IView _contextNavigationView;
    }

    public class EditorBottomBarViewFactory : AppFramework.WPF.IViewFactory
    {
        public IView Create(IModel model, MvViewHint hint)
        {
            return new EditorBottomBarView();
        }

        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            // This matches EditorBottomBarModel and any subclass of it; every other model type
            // gets MisMatch.
            if (typeof(EditorBottomBarModel).IsAssignableFrom(model.GetType()))
            {
                return MvRanking.GoodMatch;
            }
            return MvRanking.MisMatch;
        }
    }

    class EditorComponentsUtilRegistration : ExtenderRegistration
    {
        /// <summary>
        /// Both outputs are the shared static arrays below, not copies.
        /// </summary>
        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = dependon;
            publishing = publish;
            return Error.NoError;
        }

        /// <summary>
        /// Registers service implementations, the two view factories, command lists from XAML
        /// resources in this assembly, a command context and the string resources.
        /// </summary>
        public override Error Init()
        {            
            //Register PanZoom calculator
            AppFramework.ClassTypeImplementingInterface.Publish<IPanZoomCalculator>(typeof(PanAndZoomCalculator));

            // Register EditorBottomBar Model
            ModelViewManager.RegisterView(new EditorBottomBarViewFactory());
            AppFramework.ClassTypeImplementingInterface.Publish<IEditorBottomBarModel>(typeof(EditorBottomBarModel));

            // Register PanZoomModel
            AppFramework.ClassTypeImplementingInterface.Publish<IPanZoomModel>(typeof(PanZoomModel));

            // Register pan and zoom view factory
            ModelViewManager.RegisterView(new PanZoomViewFactory());

            // Register the PanZoom Commands
            // - custom command list
            ResourceDictionary panZoomCommands = new ResourceDictionary() { Source = new Uri("pack://application:,,,/X_EditorComponentsUtil;component/PanZoom/PanZoomViewCommands.xaml", UriKind.Absolute) };
            // The dictionary entry is looked up by key and cast directly to ViewCommandList.
            CommandRegistry.RegisterCommandList((ViewCommandList)panZoomCommands["PanZoomViewCommands"]);

            // Register the InfoPlayer Commands
            ResourceDictionary infoPlayerCommands = new ResourceDictionary() { Source = new Uri("pack://application:,,,/X_EditorComponentsUtil;component/InfoPlayerCommands.xaml", UriKind.Absolute) };
            CommandRegistry.RegisterCommandList((ViewCommandList)infoPlayerCommands["infoPlayerCommands"]);
            
            // - custom context for the info player panel
            CommandRegistry.RegisterContext((string)infoPlayerCommands["infoPlayerPanelContextName"]);

            // - translations
            ResourceDictionary dictStrings = new ResourceDictionary() { Source = new Uri("pack://application:,,,/X_EditorComponentsUtil;component/resources/EditorComponentsUtilStrings.xaml", UriKind.Absolute) };
            // Merging the dictionary into the application resources makes the translated strings
            // available across the application, which requires Application.Current to exist.
            Application.Current.Resources.MergedDictionaries.Add(dictStrings);

            // - linked tool tip plug-in
            ClassTypeImplementingInterface.Publish<ILinkedToolTip>(typeof(LinkedToolTipHolder));

            return Error.NoError;            
        }

        /// <summary>
        /// Names of the interfaces this registration depends on; publish lists the ones it offers.
        /// </summary>
        static string[] dependon = new string[] { "IAssetTypeRegistry",
                                            "IDocumentManager"};
        static string[] publish = new string[] { "IPanZoomModel",
                                                "IPanZoomCalculator",
                                                "IPreviewMediaPlayerModel",
                                                "ILinkedToolTip"};
    }
}
