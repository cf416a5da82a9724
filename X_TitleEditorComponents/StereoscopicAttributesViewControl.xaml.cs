using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
	/// <summary>
	/// Interaction logic for StereoscopicAttributesViewControl.xaml
	/// </summary>
	public partial class StereoscopicAttributesViewControl : UserControl
	{
		/// <summary>
		/// Holds the DataContext as a StereoscopicAttributesModel. It is null when the DataContext
		/// is another type, and it is refreshed on every DataContext change.
		/// </summary>
		private StereoscopicAttributesModel _stereoscopicAttributesModel;

		/// <summary>
		/// Constructor of the control. Initializes the gui components.
		/// </summary>
		public StereoscopicAttributesViewControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Constructor of the control. Initializes the gui components with the provided model.
		/// </summary>
		/// <param name="model">The data model for this control.</param>
		public StereoscopicAttributesViewControl(IModel model)
		{
			DataContext = model;

			InitializeComponent();
			DataContextChanged += new DependencyPropertyChangedEventHandler(OnDataContextChanged);

			// Initialize the rest of the ui.
			InitUI();
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			InitUI();
		}

		private void InitUI()
		{
			// Cast to model class
			_stereoscopicAttributesModel = DataContext as StereoscopicAttributesModel;
		}
	}
}
