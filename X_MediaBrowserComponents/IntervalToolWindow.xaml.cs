/*
 * A modal dialog for entering a time value at a given frame rate, exposing Time and FrameRate with
 * change notification for binding. The OK button and the accept and reject handlers set
 * DialogResult and close the window. Once closing has begun, a flag turns those handlers into
 * no-ops so they cannot set a result or close a second time.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	/// <summary>
	/// Interaction logic for IntervalToolWindow.xaml
	/// </summary>
	public partial class IntervalToolWindow : Braveren.AppFramework.WPF.BraverenWindow, INotifyPropertyChanged
	{
        private double _frameRate;
        private Braveren.TaltaNia.MTime _time = (Braveren.TaltaNia.MTime)1.0;
        /// <summary>
        /// Set in OnClosing; while true the OK, accept and reject handlers leave DialogResult and
        /// the window alone.
        /// </summary>
        private bool _ignoreAcceptReject = false;

        public IntervalToolWindow(double frameRate)
		{
			this.InitializeComponent();
			this.FrameRate = frameRate;
			okButton.Click += OnOKClicked;
		}

        public Braveren.TaltaNia.MTime Time
        {
			get { return _time; }
			set
			{
				_time = value;
				OnPropertyChanged("Time");
			}
		}

        public double FrameRate
        {
			get { return _frameRate; }
			set
			{
				// Equal values return early and raise no change; Time has no such check and raises
				// on every set.
				if (_frameRate == value)
					return;
				_frameRate = value;
				OnPropertyChanged("FrameRate");
			}
		}

		#region Overrides
		protected override void OnClosing(CancelEventArgs e)
		{
			base.OnClosing(e);
			_ignoreAcceptReject = true;
		}
		#endregion

		#region Handlers
		
		private void OnOKClicked(object sender, EventArgs e)
		{
			if(!_ignoreAcceptReject)
			{
				// Ends editing in the time control before the result is set and the window closes.
				timeControl.IsInEditMode = false;
				DialogResult = true;
				Close();
			}
		}

		private void OnTimeAccepted(object sender, EventArgs e)
		{
			if (!_ignoreAcceptReject)
			{
				DialogResult = true;
				Close();
			}
		}

		private void OnTimeRejected(object sender, EventArgs e)
		{
			if (!_ignoreAcceptReject)
			{
				DialogResult = false;
				Close();
			}
		}
		#endregion

        

		#region INotifyPropertyChanged Members

		public event PropertyChangedEventHandler PropertyChanged;

		protected void OnPropertyChanged(string propName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propName));
		}

		#endregion
	}
}
