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
    /// MediaLibraryView
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
    public partial class MediaLibraryView : Braveren.AppFramework.WPF.UserControlView, Braveren.AppFramework.WPF.IModelChangeTrackerTarget<MediaLibraryView>, System.Windows.Markup.IComponentConnector {
        
        
        #line 83 "..\..\Core\MediaLibraryView.xaml"
        internal Braveren.NGStudio.EditorComponents.MediaBrowser.BrowserListBox mediaFileListBox;
        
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
            System.Uri resourceLocater = new System.Uri("/X_MediaBrowserComponents;component/core/medialibraryview.xaml", System.UriKind.Relative);
            
            #line 1 "..\..\Core\MediaLibraryView.xaml"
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
            
            #line 32 "..\..\Core\MediaLibraryView.xaml"
            ((Braveren.NGStudio.EditorComponents.MediaBrowser.MediaLibraryView)(target)).Loaded += new System.Windows.RoutedEventHandler(this.OnLoaded);
            
            #line default
            #line hidden
            
            #line 36 "..\..\Core\MediaLibraryView.xaml"
            ((Braveren.NGStudio.EditorComponents.MediaBrowser.MediaLibraryView)(target)).Unloaded += new System.Windows.RoutedEventHandler(this.OnUnloaded);
            
            #line default
            #line hidden
            return;
            case 2:
            this.mediaFileListBox = ((Braveren.NGStudio.EditorComponents.MediaBrowser.BrowserListBox)(target));
            return;
            }
            this._contentLoaded = true;
        }
    }
}

#pragma warning restore 1591
