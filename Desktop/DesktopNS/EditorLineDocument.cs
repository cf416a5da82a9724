/*
 * A bindable entry for one editor tab that wraps an IEditorModel. It exposes active, visibility
 * and mark flags with change notifications, and a translated tooltip built from the model's name.
 * Setting IsActive also raises IsNotActive and writes through to Model, so Model must be set
 * first. A recursive routine shuts down the nested editors beneath a model.
 */
using System.ComponentModel;
using System.Windows;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Desktop;

namespace DesktopNS
{
    public class EditorLineDocument : INotifyPropertyChanged
    {
        private bool _IsActive = false;
        private Visibility _markVisible;
        /// <summary>
        /// The second mark starts collapsed, while the first keeps the enum default, Visible.
        /// </summary>
        private Visibility _mark2Visible = Visibility.Collapsed;


        // true if this a visible tab, includes the currently selected
        // tab if it is not already contained
        private bool _isVisible = true;

        public bool IsActive
        {
            get { return _IsActive; }
            set
            {
                if ( _IsActive != value )
                {
                    _IsActive = value;
                    OnPropertyChanged( "IsActive" );
                    // IsNotActive has no field of its own, so its notification is raised alongside
                    // IsActive.
                    OnPropertyChanged( "IsNotActive" );
                    Model.IsActive = value;

                }
            }
        }

        public bool IsNotActive
        {
            get { return !IsActive; }
        }


        public Visibility MarkVisible
        {
            get
            {
                return _markVisible;
            }
            set
            {
                if ( _markVisible != value )
                {
                    _markVisible = value;
                    OnPropertyChanged( "MarkVisible");
                }
            }
        }

        public Visibility Mark2Visible
        {
            get
            {
                return _mark2Visible;
            }
            set
            {
                if ( _mark2Visible != value )
                {
                    _mark2Visible = value;
                    OnPropertyChanged( "Mark2Visible" );
                }
            }
        }


        public bool IsVisible
        {
            get
            {
                return _isVisible;
            }
            set
            {
                if ( _isVisible != value )
                {
                    _isVisible = value;
                    OnPropertyChanged( "IsVisible" );
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged( string propertyName )
        {
            if ( PropertyChanged != null )
                PropertyChanged( this, new PropertyChangedEventArgs( propertyName ) );
        }

        public string ToolTipText
        {
            get
            {
                return StringTranslator.GetString( "Desktop.GoBack" )  + " " + Model.Name;
            }
        }

        private IEditorModel _Model;

        public IEditorModel Model
        {
            get { return _Model; }
            set 
            {
                if ( _Model != value )
                {
                    _Model = value;
                    OnPropertyChanged( "Model" );
                }
            }
        }

        /// <summary>
        /// Works depth-first: children are shut down before their parent. It returns false as soon
        /// as any editor refuses, and leaves the remaining editors untouched.
        /// </summary>
        public bool ShutdownNestedEditors( IModel parentModel, bool bIncludeThis )
        {
            bool alreadyChanged = true;

            while ( alreadyChanged )
            {
                alreadyChanged = false;

                // The count is taken before enumerating because a child's shutdown may remove it
                // from NestedModels. With three children, if the first removes itself the count
                // becomes 2, so the foreach breaks and the while loop restarts over the changed
                // collection.
                int numNestedModels = parentModel.NestedModels.Count;

                foreach ( IModel nestedModel in parentModel.NestedModels )
                {
                    if ( !ShutdownNestedEditors( nestedModel, true ) )
                        return false;

                    if ( numNestedModels != parentModel.NestedModels.Count )
                    {
                        alreadyChanged = true;
                        break;
                    }
                }
            }

            // Only full-sized editor models are shut down themselves; other models are only walked
            // for their children. Passing bIncludeThis as false clears the children but keeps the
            // parent.
            if ( bIncludeThis && 
                 ( parentModel is IEditorModel ) && 
                 (parentModel as IEditorModel).IsFullsized && 
                 !parentModel.Shutdown() )
                return false;

            return true;
        }
    }
}
