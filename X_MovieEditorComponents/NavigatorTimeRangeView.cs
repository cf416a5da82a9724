/*
 * Hosts a NavigatorTimeRangeViewControl as this view's UI element for a navigator time range. The
 * constructor builds the control from the model, setting Model later points the control's data
 * context at the new model, and Shutdown detaches and releases the control. No child views are
 * created.
 */
using System;
using System.Windows;
using Braveren.AppFramework.WPF;
using System.ComponentModel;
using System.Windows.Data;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public class NavigatorTimeRangeView : View, Braveren.AppFramework.IPublicInterface
    {
        //-----------------------------------
        #region Private Implementation

        private NavigatorTimeRangeViewControl _UserControl = null;
        #endregion
        //---------------------------
        #region Public Members

        #region Public Properties

        public String Description
        {
            get
            {
                return "Navigator Time Range View";
            }
        }

        public override String ViewName
        {
            get
            {
                return "Navigator Time Range";
            }
        }

        public override IModel Model
        {
            set
            {
                base.Model = value;
                // Relies on the control built in the constructor, which Shutdown sets to null.
                _UserControl.DataContext = this.Model;
            }
        }

        public override FrameworkElement UIElement
        {
            get
            {
                return _UserControl;
            }
        }

        #endregion

        #region Constructor / Destructor

        public override void CreateChildViews()
        {

        }

        public NavigatorTimeRangeView(IModel model)
        {
            _UserControl = new NavigatorTimeRangeViewControl(model);            
        }

        public override void Shutdown()
        {
            if (_UserControl != null)
            { 
                // Clears the data context and every binding before dropping the reference, so the
                // control no longer refers to the model; on a second Shutdown the null check skips
                // this block and only the base shutdown runs.
                _UserControl.DataContext = null;
                BindingOperations.ClearAllBindings(_UserControl);
                _UserControl = null;
            }
            base.Shutdown();
        }
        #endregion

        #endregion
    }
}
