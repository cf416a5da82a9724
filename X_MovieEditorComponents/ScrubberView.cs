using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using System.Windows;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Class to provide view for Scrubbers
	/// </summary>
	public class ScrubberView : View, IPublicInterface
	{
		#region IPublicInterface Members

		public string Description
		{
			get
			{ return "Scrubber View"; }
		}

		#endregion

		#region View Members

		public override string ViewName
		{
			get
			{ return "Scrubber"; }
		}

		public override IModel Model
		{
			set
			{
				base.Model = value;
				// The control's bindings follow the model through its DataContext, so it must
				// change whenever the model does.
				_userControl.DataContext = Model;
			}
		}

		/// <summary>
		/// The type of scrubber - Long or Short
		/// </summary>
		public Braveren.AppFramework.WPF.ScrubberView ScrubberType
		{
			get { return _userControl.ScrubberType; }
			set { _userControl.ScrubberType = value; }
		}


		/// <summary>
		/// The user control for the ScrubberView
		/// </summary>
		private ScrubberViewControl _userControl;

		public override FrameworkElement UIElement
		{
			get
			{ return _userControl; }
		}

		public override void CreateChildViews()
		{
		}

		#endregion// View Members

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="model">Model to attach to the view</param>
		public ScrubberView(IModel model)
		{
			_userControl = new ScrubberViewControl(model);
		}

		/// <summary>
		/// Called to clean up.
		/// </summary>
		public override void Shutdown()
		{
			// Once the control is nulled, Model, ScrubberType and UIElement no longer work on this
			// view: the setters throw and UIElement returns null. The check makes a second
			// Shutdown call skip straight to the base cleanup.
			if (_userControl != null)
			{
				// call this incase some other referrer grabs us
				System.Windows.Data.BindingOperations.ClearAllBindings(_userControl);
				// Dropping the DataContext after clearing bindings detaches the control from the
				// model, so a control still held elsewhere no longer keeps the model alive.
				_userControl.DataContext = null;
				_userControl = null;
			}

			base.Shutdown();
		}
	}
}
