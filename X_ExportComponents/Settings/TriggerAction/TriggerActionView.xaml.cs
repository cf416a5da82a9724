using Braveren.AppFramework.WPF;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Export.Settings.TriggerAction
{
    /// <summary>
    /// View for the actions triggered after an export
    /// </summary>
    public class TriggerActionView : View
    {
        #region Create
        public TriggerActionView()
        {
            _userControl = new TriggerActionControl();
        }
        #endregion

        #region View methods
        /// <summary>
        /// Overrides property
        /// </summary>
        public const string ViewId = "TriggerActionView";
        public override string ViewName { get { return ViewId; } }
        #endregion
        #region FrameworkView members

        /// <summary>
        /// Gets the value indicating whether the user needs acoustic notification
        /// </summary>
        public bool EnableAcousticNotification
        {
            get { return this.TriggerActionModel.EnableAcousticNotification; }
            set { this.TriggerActionModel.EnableAcousticNotification = value; }
        }

        /// <summary>
        /// Gets the value indicating whether the user wants to open the result folder
        /// </summary>
        public bool EnableOpenFolder
        {
            get { return this.TriggerActionModel.EnableOpenFolder; }
            set { this.TriggerActionModel.EnableOpenFolder = value; }
        }

        /// <summary>
        /// Gets the value indicating whether the user wants to power off the PC
        /// </summary>
        public bool EnableShutdownPC
        {
            get { return this.TriggerActionModel.EnableShutdownPC; }
            set { this.TriggerActionModel.EnableShutdownPC = value; }
        }

        /// <summary>
        /// Gets the value indicating whether the user wants to add the target file to database
        /// </summary>
        public bool EnableAddObjectIntoDatabase
        {
            get { return this.TriggerActionModel.EnableAddObjectIntoDatabase; }
            set { this.TriggerActionModel.EnableAddObjectIntoDatabase = value; }
        }


        /// <summary>
        /// Reports true when no model is attached, and a set is ignored in that case.
        /// </summary>
        public bool EnabledStateAddObjectIntoDatabase
        {
            get 
            {
                TriggerActionModel model = Model as TriggerActionModel;
                return (null == model) ? true : model.EnabledStateAddObjectIntoDatabase;
            }
            set 
            {
                TriggerActionModel model = Model as TriggerActionModel;
                if (null != model)
                {
                    model.EnabledStateAddObjectIntoDatabase = value;
                }
            }
        }

        /// <summary>
        /// Gets the FrameworkView elements
        /// </summary>
        public override FrameworkElement UIElement
        {
            get { return _userControl; }
        }
        #endregion

        #region Properties
        /// <summary>
        /// Gets the TriggerActionModel
        /// </summary>
        public ITriggerActionModel TriggerActionModel
        {
            get
            {
                return Model as ITriggerActionModel;
            }
        }
        #endregion

        #region Initialize
        /// <summary>
        ///  Initializes the FrameworkView with root view and model passed into this method
        /// </summary>
        public override void Initialize(MVCInfo info)
        {
            base.Initialize(info);
            // The control binds to this view, which forwards the model's properties.
            _userControl.DataContext = this;
            // Handlers are attached here and removed in Shutdown, so that the model does not keep
            // this view alive.
            this.TriggerActionModel.ShowShutDownDialog += new System.EventHandler<ShutDownEventArgs>(ShowShutDownDialog);
            this.TriggerActionModel.PropertyChanged += OnTriggerActionModelPropertyChanged;
        }

        /// <summary>
        /// Creates it's child FrameworkViews
        /// </summary>
        public override void CreateChildViews()
        {
            base.CreateChildViews();            
        }

        public override void Shutdown()
        {
            // Removing works with a new delegate because delegates with the same target and method
            // are equal.
            this.TriggerActionModel.ShowShutDownDialog -= new System.EventHandler<ShutDownEventArgs>(ShowShutDownDialog);
            this.TriggerActionModel.PropertyChanged -= OnTriggerActionModelPropertyChanged;
            base.Shutdown();
        }

        /// <summary>
        /// Asks the user to confirm powering off. Only an explicit OK sets NeedShutDown, so closing
        /// the dialog any other way counts as no.
        /// </summary>
        void ShowShutDownDialog(object sender, ShutDownEventArgs e)
        {
            ShutDownDialog dialog = new ShutDownDialog();
            dialog.ShowInTaskbar = false;
            dialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            dialog.Owner = System.Windows.Window.GetWindow(this.FindRootView().UIElement);

            e.NeedShutDown = dialog.ShowDialog() == true ? true : false;
        }
        #endregion

        /// <summary>
        /// Passes the model's notifications on under the same names, so bindings on this view
        /// update.
        /// </summary>
        void OnTriggerActionModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnPropertyChanged(e.PropertyName);
        }

        
        
        #region private data 
        private TriggerActionControl _userControl;
        #endregion
    }
}
