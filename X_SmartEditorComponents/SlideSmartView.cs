/*
 * A SmartView for slide models that names itself SlideSmartView and passes initialization and
 * shutdown straight to the base class.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using Braveren.AppFramework.WPF;
using Braveren.LocalizationTools;
using Braveren.NGStudio.EditorComponents.Smart.Controls;

namespace Braveren.NGStudio.EditorComponents.Smart
{
    public class SlideSmartView : SmartView
    {
        /// <summary>
        /// Fixed name that identifies this view type.
        /// </summary>
        public override string ViewName
        {
            get { return "SlideSmartView"; }
        }

        /// <summary>
        /// Returns null when Model is not a SlideSmartModel.
        /// </summary>
        public SlideSmartModel SlideSmartModel
        {
            get { return Model as SlideSmartModel; }
        }

        #region IView Members

        public override void Initialize( MVCInfo info )
        {
            base.Initialize( info );
        }

        public override void Shutdown()
        {
            base.Shutdown();
        }
        #endregion
    }
}
