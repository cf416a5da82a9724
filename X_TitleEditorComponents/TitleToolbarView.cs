/*
 * Supplies the title toolbar view. The factory accepts TitleToolbarModel instances and builds a
 * TitleToolbarView, which wraps a TitleToolbarViewControl. Setting Model pushes the model into the
 * control's DataContext and caches it as an ITitleToolbarModel. Initialize then asks
 * ModelViewManager for a transport-controls view of that model's TransportModel and places it
 * inside the control. Shutdown clears the control's bindings and DataContext before base cleanup.
 */
using System;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using System.Windows;
using System.Windows.Data;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.TitleEditorComponents;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    public class TitleToolbarViewFactory : IViewFactory
    {
        #region IViewFactory Members
        public IView Create(IModel model, MvViewHint hint)
        {
            return new TitleToolbarView(model);
        }

        /// <summary>
        /// The check uses the runtime type, so subclasses of TitleToolbarModel also rank as a good
        /// match, and every other model is a mismatch.
        /// </summary>
        public MvRanking GetRanking(IModel model, MvViewHint hint)
        {
            if (typeof(TitleToolbarModel).IsAssignableFrom(model.GetType()) == false)
            {
                return MvRanking.MisMatch;
            }
            return MvRanking.GoodMatch;
        }
        #endregion
    }

	/// <summary>
    /// View of the Title Toolbar.
    /// </summary>
    public class TitleToolbarView : AppFramework.WPF.View, ITitleToolbarView
    {
		private TitleToolbarViewControl	m_UserControl;
		private ITitleToolbarModel		m_Model;
     
        public TitleToolbarView(IModel model)
        {
            // The control gets the model here, but m_Model stays null until the Model setter runs,
            // so that setter must run before Initialize, which reads m_Model.
            m_UserControl = new TitleToolbarViewControl(model);
        }

        #region IView Members
        public override string ViewName
        {
            get { return "TitleToolbar"; }
        }

        public override IModel Model
        {
            set
            {
                base.Model = value;

                m_UserControl.DataContext = Model;
                // The as-cast leaves m_Model null for a model that does not implement
                // ITitleToolbarModel.
                m_Model = Model as ITitleToolbarModel;
            }
        }

		#endregion
        #region IDisposable Members
        /// <summary>
        /// Shutdown the views contained models and views
        /// </summary>
        public override void Shutdown()
        {
            MemDebug.ShouldCollect(this, "TitleEditorModel", typeof(TitleToolbarView).Name + "View");

            MemDebug.ShouldCollect(m_UserControl, "TitleEditorModel", typeof(TitleToolbarView).Name + " Control");
            if (m_UserControl != null)
            {
                // clean up bindings from control, otherwise it can keep a reference to control and cause leaks
                BindingOperations.ClearAllBindings(m_UserControl);
                m_UserControl.DataContext = null;
                // From here on, UIElement returns null for this view.
                m_UserControl = null;
            }

            base.Shutdown();
        }

        #region IView Members

        public override System.Windows.FrameworkElement UIElement
        {
            get { return m_UserControl; }
        }

        public override FrameworkElement GetElementByName(string name)
        {
            // No named elements are exposed, so every lookup gets null.
            return null;
        }
        #endregion
        #endregion

        #region IView Members

		public string Description
		{
			get { return "Title Toolbar View"; }
		}

		#endregion

		public override void Initialize(MVCInfo info)
		{
			base.Initialize(info);

			ITransportModel tmodel = m_Model.TransportModel;
			IView tView = ModelViewManager.GetView(tmodel, new MvViewHint(MvExpertLevel.Expert, "TransportControls"));
			// If no view comes back, or it is not an ITransportView, the toolbar gets no transport
			// buttons.
			if (tView is ITransportView)
			{
				ITransportView tmView = tView as ITransportView;
				// Repeated flags do not change the OR, so the set is LongJump, ShortJump,
				// FrameStep, PlayPause and Frame10Step.
				tmView.Elements = TransportElements.LongJump | TransportElements.ShortJump |
					TransportElements.ShortJump | TransportElements.LongJump | TransportElements.FrameStep |
					TransportElements.FrameStep | TransportElements.PlayPause | TransportElements.Frame10Step;

				AddNestedView(tmView);
				m_UserControl.transportButtons.Child = tmView.UIElement;
			}
		}
	}

	/// <summary>
	/// These are mutable static fields, not const, so their values can be reassigned at run time.
	/// </summary>
	internal static class RD
	{
		public static uint User = 804;
		public static uint CriticalError = 0;
		public static uint Error = 1;
		public static uint Warning = 2;
		public static uint Info = 3;
		public static uint Perf = 4;
	}
}
