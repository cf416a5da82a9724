#pragma warning disable 1591

namespace Braveren.NGStudio.EditorComponents.MediaBrowser {
    using Braveren.AppFramework.WPF;
    using Braveren.AppFramework.WPF.Controls;
    using Braveren.AppFramework.WPF.Controls.FloatingWindow;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.Api.Data;
    using Braveren.NGStudio.Api.Design;
    using Braveren.NGStudio.Api.Log;
    using Braveren.NGStudio.Api.Media;
    using Braveren.NGStudio.Api.Services;
    using Braveren.NGStudio.Api.UI;
    using Braveren.NGStudio.Api.UI.TimelineEditor;
    using Braveren.NGStudio.Api.Utils;
    using Braveren.NGStudio.EditorComponents.Util;
    using Braveren.NGStudio.Services.AssetDbClient;
    using IAssetWatcherService=Braveren.NGStudio.Api.IAssetWatcherService;
    using Braveren.NGStudio.Services.PinnacleServices.Client;
    using Braveren.NGStudio.Shared.Data;
    using Braveren.NGStudio.Shared.Services.Interfaces;
    using Braveren.NGStudio.Shared.Utilities;
    using Braveren.NGStudio.Shared.Utilities.Impl;
    using Braveren.NGStudio.Shared.Utilities.Impl.Composite;
    using Braveren.NGStudio.Shared.VideoEngine;
    using System;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;
    using System.Windows.Forms;
    using System.Windows.Ink;
    using System.Windows.Markup;
    using System.Windows.Media.Animation;
    using System.Windows.Media.Effects;
    using System.Windows.Media.Media3D;
    using System.Windows.Media.TextFormatting;
    using System.Windows.Threading;
    
    
    /// <summary>
    /// CompactLibraryControl
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    internal partial class CompactLibraryControl : RichLibraryControl, System.Windows.Markup.IComponentConnector {
        
        
        #line 70 "..\..\CompactLibrary\CompactLibraryControl.xaml"
        internal System.Windows.Controls.Grid mediaLibraryTopLevelGrid;
        
        #line default
        #line hidden
        
        
        #line 83 "..\..\CompactLibrary\CompactLibraryControl.xaml"
        internal System.Windows.Controls.Border filterButtonBar;
        
        #line default
        #line hidden
        
        
        #line 107 "..\..\CompactLibrary\CompactLibraryControl.xaml"
        internal System.Windows.Controls.Grid searchControls;
        
        #line default
        #line hidden
        
        
        #line 109 "..\..\CompactLibrary\CompactLibraryControl.xaml"
        internal System.Windows.Controls.ColumnDefinition searchControlsHolderColumn;
        
        #line default
        #line hidden
        
        
        #line 122 "..\..\CompactLibrary\CompactLibraryControl.xaml"
        internal System.Windows.Controls.DockPanel searchControlsHolder;
        
        #line default
        #line hidden
        
        
        #line 123 "..\..\CompactLibrary\CompactLibraryControl.xaml"
        internal Braveren.AppFramework.WPF.StateButton _S3DButton;
        
        #line default
        #line hidden
        
        
        #line 130 "..\..\CompactLibrary\CompactLibraryControl.xaml"
        internal Braveren.AppFramework.WPF.StateButton taggingButton;
        
        #line default
        #line hidden
        
        
        #line 150 "..\..\CompactLibrary\CompactLibraryControl.xaml"
        internal Braveren.NGStudio.EditorComponents.MediaBrowser.RatingControl ratingButton;
        
        #line default
        #line hidden
        
        
        #line 164 "..\..\CompactLibrary\CompactLibraryControl.xaml"
        internal Braveren.NGStudio.EditorComponents.MediaBrowser.SearchBox searchBox;
        
        #line default
        #line hidden
        
        
        #line 178 "..\..\CompactLibrary\CompactLibraryControl.xaml"
        internal Braveren.AppFramework.WPF.ExtendedTabControl compactLibraryPresetTabs;
        
        #line default
        #line hidden
        
        
        #line 190 "..\..\CompactLibrary\CompactLibraryControl.xaml"
        internal Braveren.NGStudio.EditorComponents.MediaBrowser.FilterBarControl filterBarControl;
        
        #line default
        #line hidden
        
        
        #line 200 "..\..\CompactLibrary\CompactLibraryControl.xaml"
        internal System.Windows.Controls.Border mediaLibraryBorder;
        
        #line default
        #line hidden
        
        
        #line 214 "..\..\CompactLibrary\CompactLibraryControl.xaml"
        internal Braveren.AppFramework.WPF.FloatingPanel floatingPanel;
        
        #line default
        #line hidden
        
        
        #line 222 "..\..\CompactLibrary\CompactLibraryControl.xaml"
        internal Braveren.NGStudio.EditorComponents.MediaBrowser.NavigationPanel filterPane;
        
        #line default
        #line hidden
        
        
        #line 274 "..\..\CompactLibrary\CompactLibraryControl.xaml"
        internal Braveren.AppFramework.WPF.StateButton scenesToggleButton;
        
        #line default
        #line hidden
        
        
        #line 284 "..\..\CompactLibrary\CompactLibraryControl.xaml"
        internal Braveren.NGStudio.EditorComponents.MediaBrowser.ViewMenus menuButtonPane;
        
        #line default
        #line hidden
        
        
        #line 294 "..\..\CompactLibrary\CompactLibraryControl.xaml"
        internal Braveren.AppFramework.WPF.StateButton gotoNewItemButton;
        
        #line default
        #line hidden
        
        
        #line 297 "..\..\CompactLibrary\CompactLibraryControl.xaml"
        internal Braveren.NGStudio.EditorComponents.MediaBrowser.IconZoomSlider iconZoomSlider;
        
        #line default
        #line hidden
        
        private bool _contentLoaded;

        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/X_MediaBrowserComponents;component/compactlibrary/compactlibrarycontrol.xaml" +
                    "", System.UriKind.Relative);
            
            #line 1 "..\..\CompactLibrary\CompactLibraryControl.xaml"
            System.Windows.Application.LoadComponent(this, resourceLocater);
            
            #line default
            #line hidden
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        internal System.Delegate _CreateDelegate(System.Type delegateType, string handler) {
            return System.Delegate.CreateDelegate(delegateType, this, handler);
        }
        
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
        void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target) {
            switch (connectionId)
            {
            case 1:
            this.mediaLibraryTopLevelGrid = ((System.Windows.Controls.Grid)(target));
            return;
            case 2:
            this.filterButtonBar = ((System.Windows.Controls.Border)(target));
            return;
            case 3:
            this.searchControls = ((System.Windows.Controls.Grid)(target));
            return;
            case 4:
            this.searchControlsHolderColumn = ((System.Windows.Controls.ColumnDefinition)(target));
            return;
            case 5:
            
            #line 116 "..\..\CompactLibrary\CompactLibraryControl.xaml"
            ((Braveren.AppFramework.WPF.StateButton)(target)).Click += new System.Windows.RoutedEventHandler(this.OnQuickImportClicked);
            
            #line default
            #line hidden
            return;
            case 6:
            this.searchControlsHolder = ((System.Windows.Controls.DockPanel)(target));
            return;
            case 7:
            this._S3DButton = ((Braveren.AppFramework.WPF.StateButton)(target));
            return;
            case 8:
            this.taggingButton = ((Braveren.AppFramework.WPF.StateButton)(target));
            return;
            case 9:
            this.ratingButton = ((Braveren.NGStudio.EditorComponents.MediaBrowser.RatingControl)(target));
            return;
            case 10:
            this.searchBox = ((Braveren.NGStudio.EditorComponents.MediaBrowser.SearchBox)(target));
            return;
            case 11:
            this.compactLibraryPresetTabs = ((Braveren.AppFramework.WPF.ExtendedTabControl)(target));
            
            #line 178 "..\..\CompactLibrary\CompactLibraryControl.xaml"
            ((Braveren.AppFramework.WPF.ExtendedTabControl)(target)).Loaded += new System.Windows.RoutedEventHandler(this.OnTabControlLoaded);
            
            #line default
            #line hidden
            return;
            case 12:
            this.filterBarControl = ((Braveren.NGStudio.EditorComponents.MediaBrowser.FilterBarControl)(target));
            return;
            case 13:
            this.mediaLibraryBorder = ((System.Windows.Controls.Border)(target));
            return;
            case 14:
            this.floatingPanel = ((Braveren.AppFramework.WPF.FloatingPanel)(target));
            return;
            case 15:
            this.filterPane = ((Braveren.NGStudio.EditorComponents.MediaBrowser.NavigationPanel)(target));
            return;
            case 16:
            this.scenesToggleButton = ((Braveren.AppFramework.WPF.StateButton)(target));
            return;
            case 17:
            this.menuButtonPane = ((Braveren.NGStudio.EditorComponents.MediaBrowser.ViewMenus)(target));
            return;
            case 18:
            this.gotoNewItemButton = ((Braveren.AppFramework.WPF.StateButton)(target));
            return;
            case 19:
            this.iconZoomSlider = ((Braveren.NGStudio.EditorComponents.MediaBrowser.IconZoomSlider)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
