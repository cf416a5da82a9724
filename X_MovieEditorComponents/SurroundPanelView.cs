/*
 * Wraps a SurroundCustomPanel, created in the constructor, as this view's UI element and gives the
 * panel a back reference to this view. Setting the model also makes it the panel's DataContext,
 * and Shutdown clears the back reference before running the base shutdown.
 */
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using System;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	public class SurroundPanelView : View, IPublicInterface
	{
		public SurroundPanelView ()
		{
			_userControl = new SurroundCustomPanel();
			_userControl.View = this;
		}

		public String Description
		{
			get { return "Surround panel description"; }
		}

		public override String ViewName
		{
			get { return "Surround panel view"; }
		}

		public override IModel Model
		{
			set
			{
				base.Model = value;
				_userControl.DataContext = Model;
			}
		}

		public override FrameworkElement UIElement
		{
			get { return _userControl; }
		}

		public override void Shutdown()
		{
			_userControl.View = null;
			base.Shutdown();
		}

		private readonly SurroundCustomPanel _userControl;
	}
}
