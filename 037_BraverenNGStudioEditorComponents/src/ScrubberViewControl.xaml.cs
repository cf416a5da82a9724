using System.Windows;
using System.Windows.Controls;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;


namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
    public partial class ScrubberViewControl : UserControl
    {
        #region Dependency Properties
        public static readonly DependencyProperty ScrubberTypeProperty =
            DependencyProperty.Register("ScrubberType", typeof(ScrubberView), typeof(ScrubberViewControl), new PropertyMetadata(ScrubberView.NormalBubble));
        #endregion

        #region Property Methods

        public ScrubberView ScrubberType
        {
            get { return (ScrubberView)GetValue(ScrubberTypeProperty); }
            set { SetValue(ScrubberTypeProperty, value); }
        }
        #endregion

        #region Constructors
        /// <summary>
        /// DataContext is set before InitializeComponent, so the bindings in the XAML resolve
        /// against the model from the start.
        /// </summary>
        public ScrubberViewControl(Braveren.AppFramework.WPF.IModel model)
        {
            DataContext = model;

            // InitializeComponents
            InitializeComponent();
        }

        #endregion
    }
}
