/*
 * Exposes the inspected property bag as a dependency property that the control's markup can bind
 * to.
 */
using System.Windows;
using System.Windows.Controls;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.EditorComponents.ControlPanelComponents
{
	/// <summary>
	/// Interaction logic for InspectorView.xaml
	/// </summary>
	public partial class InspectorViewControl : UserControl
	{
		/// <summary>
		/// The default in the metadata is a single ValuePropertyBag, shared by every control until
		/// PropertyBag is set.
		/// </summary>
		public static readonly DependencyProperty BagProperty = DependencyProperty.Register("PropertyBag", typeof(ValuePropertyBag), typeof(InspectorViewControl), new UIPropertyMetadata(new ValuePropertyBag()));
		
		public ValuePropertyBag PropertyBag
		{
			get { return (ValuePropertyBag)GetValue(BagProperty); }
			set { SetValue(BagProperty, value); }
		}
		
		public InspectorViewControl()
		{
			InitializeComponent();
		}
	}
}
