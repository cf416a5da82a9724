/*
 * Edits the speed of one clip, found by TrackIndex and ClipIndex on the SequenceModel held in
 * DataContext. The controls are a percentage slider, constant and stretch mode buttons, anchor
 * buttons, and reverse, smooth and hold-pitch checkboxes. Update copies the clip's stored settings
 * into the controls, and the Set, Apply and Delete methods turn the controls back into edit
 * actions sent through SequenceModel.DoEditAction. Each sender remembers whether its last action
 * was a simulation, so CancelSimulations can cancel exactly those. IsNotReset tracks whether the
 * controls differ from the defaults that Reset restores.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Braveren.TaltaNia;
using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Interaktionslogik für SpeedControlPanel.xaml
	/// </summary>
	public partial class SpeedControlPanel : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Each flag is true when its method last sent a simulateIt action. ApplySpeedEffect also
		/// writes _setSpeedInSimulation.
		/// </summary>
		private bool _setSpeedInSimulation;
		private bool _setModeInSiumation;
		private bool _setOptionsInSimulation;

		public SpeedControlPanel()
		{
			InitializeComponent();
			// The slider gets this panel as its DataContext, which keeps it separate from the
			// panel's own DataContext, where SequenceModel is read.
			sliderSpeed.DataContext = this;
		}

		void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (this.IsVisible)
			{
				// Loads the clip's values first, so IsNotReset and the enabled states are computed
				// from the refreshed controls.
				Update();
				UpdateIsNotReset();
				CheckEnabled();
			}
		}

		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

		protected virtual void OnPropertyChanged(String propertyName)
		{
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		public static readonly DependencyProperty TrackIndexProperty =
			DependencyProperty.Register("TrackIndex", typeof(int), typeof(SpeedControlPanel), new UIPropertyMetadata(0));

		public int TrackIndex
		{
			get { return (int)GetValue(TrackIndexProperty); }
			set { SetValue(TrackIndexProperty, value); }
		}

		public static readonly DependencyProperty ClipIndexProperty =
			DependencyProperty.Register("ClipIndex", typeof(int), typeof(SpeedControlPanel), new UIPropertyMetadata(0));

		public int ClipIndex
		{
			get { return (int)GetValue(ClipIndexProperty); }
			set { SetValue(ClipIndexProperty, value); }
		}

		public static readonly DependencyProperty IsNotResetProperty =
			DependencyProperty.Register("IsNotReset", typeof(bool), typeof(SpeedControlPanel), new UIPropertyMetadata(false));

		public bool IsNotReset
		{
			get { return (bool)GetValue(IsNotResetProperty); }
			set { SetValue(IsNotResetProperty, value); }
		}

		#region sliderSpeed integration

		/// <summary>
		/// The value is a percentage, where 100 means normal speed; the edit methods divide it by
		/// 100. The change callback keeps IsNotReset current.
		/// </summary>
		public static readonly DependencyProperty SliderSpeedValueProperty =
			DependencyProperty.Register("SliderSpeedValue", typeof(double), typeof(SpeedControlPanel),
			new UIPropertyMetadata(100.0, new PropertyChangedCallback(OnSliderSpeedValueChanged)));

		/// <summary>
		/// Together with SliderSpeedMax, this bounds the slider to 10–500 percent, which is a speed
		/// factor of 0.1 to 5.0.
		/// </summary>
		public double SliderSpeedMin
		{
			get { return 10; }
		}
		public double SliderSpeedMax
		{
			get { return 500; }
		}
		public double SliderSpeedValue
		{
			get { return (double)GetValue(SliderSpeedValueProperty); }
			set { SetValue(SliderSpeedValueProperty, value); }
		}
		#endregion

		#region Private properties

		private SequenceModel SequenceModel
		{
			// This is null when DataContext is not a SequenceModel, and the edit methods skip
			// their work in that case.
			get { return this.DataContext as SequenceModel; }
		}

		private ISequence Sequence
		{
			get { return (SequenceModel != null) ? SequenceModel.Sequence : null;  }
		}
		#endregion


		#region Event handlers
		/// <summary>
		/// Restores constant mode, 100 percent and the default anchor. Unlike Reset, it leaves the
		/// three option checkboxes unchanged.
		/// </summary>
		private void resetTo100Button_Click(object sender, RoutedEventArgs e)
		{
			this.rbConstant.IsChecked = true;
			this.SliderSpeedValue = 100.0;
			if (this.rbKeepCurrentAnchor.IsVisible)
				this.rbKeepCurrentAnchor.IsChecked = true;
			else
				this.rbFirstFrame.IsChecked = true;
		}
		#endregion

		/// <summary>
		/// The reset button and all anchor choices are usable only in constant mode. The
		/// current-frame anchor also requires the clip to lie under the scrubber; otherwise it is
		/// disabled and the first-frame anchor is selected.
		/// </summary>
		private void CheckEnabled()
		{
			this.bresetto100.IsEnabled = (this.rbConstant.IsChecked == true);
			this.rbFirstFrame.IsEnabled = (this.rbConstant.IsChecked == true);

			if (this.SequenceModel != null && this.SequenceModel.IsClipUnderScrubber((uint)this.TrackIndex, (uint)this.ClipIndex))
				this.rbCurrentFrame.IsEnabled = (this.rbConstant.IsChecked == true);
			else
			{
				this.rbCurrentFrame.IsEnabled = false;
				this.rbFirstFrame.IsChecked = true;
			}

			// Tests the mode stored on the clip rather than the radio button. When that mode is
			// Constant, keep-current-anchor is shown and selected, which replaces the first-frame
			// selection made above.
			if (this.SequenceModel != null && this.Sequence.GetTrack((uint)this.TrackIndex).GetSpeedMode((uint)this.ClipIndex) == SpeedMode.Constant)
			{
				this.rbKeepCurrentAnchor.Visibility = Visibility.Visible;
				this.rbKeepCurrentAnchor.IsChecked = true;

			}
			else
				this.rbKeepCurrentAnchor.Visibility = Visibility.Collapsed;

			this.rbLastFrame.IsEnabled = (this.rbConstant.IsChecked == true);
			this.rbKeepCurrentAnchor.IsEnabled = (this.rbConstant.IsChecked == true);
		}

		private void rbConstant_Click(object sender, RoutedEventArgs e)
		{
			UpdateIsNotReset();
			CheckEnabled();
		}

		private void rbStretch_Click(object sender, RoutedEventArgs e)
		{
			UpdateIsNotReset();
			CheckEnabled();
		}

		private void rbFrame_Click(object sender, RoutedEventArgs e)
		{
			UpdateIsNotReset();
		}

		private void cbOptions_Click(object sender, RoutedEventArgs e)
		{
			UpdateIsNotReset();
		}

		private MTime GetAnchorPosition ()
		{
			// Current frame uses the scrubber time, first frame uses the clip's record-in, and
			// last frame uses record-in plus duration (record-in 10 with duration 4 gives 14). If
			// none of these is checked, for example when keep-current-anchor is selected, the
			// result is Unassigned. This method expects SequenceModel and Sequence to be present.
			if (this.rbCurrentFrame.IsChecked == true)
				return (MTime)this.SequenceModel.ScrubberTime;
			else if (this.rbFirstFrame.IsChecked == true)
				return this.Sequence.GetTrack((uint)this.TrackIndex).GetRecIn((uint)this.ClipIndex);
			else if (this.rbLastFrame.IsChecked == true)
				return (this.Sequence.GetTrack((uint)this.TrackIndex).GetRecIn((uint)this.ClipIndex) + this.Sequence.GetTrack((uint)this.TrackIndex).GetDuration((uint)this.ClipIndex));
			else 
				return MTime.Unassigned;
		}

		public void ApplySpeedEffect(EditActionType editaction)
		{
			// Sends mode, speed, anchor and options together in one action, but records only the
			// speed simulation flag.
			SpeedMode speedMode = (this.rbConstant.IsChecked == true) ? SpeedMode.Constant : SpeedMode.Stretch;

			if (this.SequenceModel != null && this.Sequence != null)
			{
				_setSpeedInSimulation = editaction == EditActionType.simulateIt;

				// Reverse is applied both as a negative speed and as a separate flag; for example,
				// 150 percent with reverse gives -1.5.
				double speed = this.SliderSpeedValue / 100;
				if (this.cbReverse.IsChecked == true)
					speed = -speed;
				this.SequenceModel.DoEditAction(EditActions.clipApplySpeedEffect, editaction, new EditActionParameterApplySpeedEffect((uint)this.ClipIndex, (uint)this.TrackIndex, GetAnchorPosition(), speed, speedMode, this.cbReverse.IsChecked == true, this.cbSmoothMotion.IsChecked == true, this.cbHoldPitch.IsChecked == true));
			}
		}
		
		public void SetSpeed(EditActionType editaction)
		{
			if (this.SequenceModel != null && this.Sequence != null)
			{
				// In stretch mode only a cancellation is sent; otherwise nothing is sent and the
				// simulation flag keeps its previous value.
				if (this.rbConstant.IsChecked == true || editaction == EditActionType.cancel)
				{
					_setSpeedInSimulation = editaction == EditActionType.simulateIt;

					double speed = this.SliderSpeedValue / 100;
					if (this.cbReverse.IsChecked == true)
						speed = -speed;
					this.SequenceModel.DoEditAction(EditActions.clipSetSpeed, editaction, new EditActionParameterSetSpeed((uint) this.ClipIndex, (uint) this.TrackIndex, speed, GetAnchorPosition()));
				}
			}
		}

		public void SetMode(EditActionType editaction)
		{
			// Any state other than the constant button being checked maps to Stretch.
			SpeedMode speedMode = (this.rbConstant.IsChecked == true) ? SpeedMode.Constant : SpeedMode.Stretch;

			if (this.SequenceModel != null && this.Sequence != null)
			{
				_setModeInSiumation = editaction == EditActionType.simulateIt;
				this.SequenceModel.DoEditAction(EditActions.clipSetSpeedMode, editaction, new EditActionParameterSetSpeedMode((uint) this.ClipIndex, (uint) this.TrackIndex, speedMode));
			}
		}

		public void SetOptions(EditActionType editaction)
		{
			if (this.SequenceModel != null && this.Sequence != null)
			{
				_setOptionsInSimulation = editaction == EditActionType.simulateIt;
				this.SequenceModel.DoEditAction(EditActions.clipSetSpeedOptions, editaction, new EditActionParameterSetSpeedOptions((uint) this.ClipIndex, (uint) this.TrackIndex, this.cbReverse.IsChecked == true, this.cbSmoothMotion.IsChecked == true, this.cbHoldPitch.IsChecked == true));
			}
		}

		/// <summary>
		/// Each cancel call sets its own flag back to false, because cancel is not simulateIt.
		/// SetSpeed still sends its cancel in stretch mode.
		/// </summary>
		public void CancelSimulations()
		{
			if (_setSpeedInSimulation)
				SetSpeed(EditActionType.cancel);
			if (_setModeInSiumation)
				SetMode(EditActionType.cancel);
			if (_setOptionsInSimulation)
				SetOptions(EditActionType.cancel);
		}

		public void DeleteSpeed()
		{
			// Always sent as doIt, and no simulation flag is changed.
			if (this.SequenceModel != null && this.Sequence != null)
				this.SequenceModel.DoEditAction(EditActions.clipSpeedDelete, EditActionType.doIt, new EditActionParameterTrackClipIndex((uint)this.ClipIndex, (uint)this.TrackIndex));
		}

		/// <summary>
		/// Sets the exact state that UpdateIsNotReset treats as reset: constant mode, 100 percent,
		/// reverse and smooth off, and hold pitch on.
		/// </summary>
		public void Reset()
		{
			rbConstant.IsChecked = true;
			SliderSpeedValue = 100.0;
			if (this.rbKeepCurrentAnchor.IsVisible)
				rbKeepCurrentAnchor.IsChecked = true;
			else
				rbFirstFrame.IsChecked = true;
			cbReverse.IsChecked = false;
			cbSmoothMotion.IsChecked = false;
			cbHoldPitch.IsChecked = true;
		}

		public void UpdateIsNotReset()
		{
			// IsNotReset is false only when all five checks hold; for example, any slider value
			// other than 100, or a cleared hold-pitch box, makes it true.
			IsNotReset = !(
				this.rbConstant.IsChecked == true && 
				this.SliderSpeedValue == 100.0 && 
				this.cbReverse.IsChecked == false && 
				this.cbSmoothMotion.IsChecked == false && 
				this.cbHoldPitch.IsChecked == true);
		}

		private static void OnSliderSpeedValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			// This static callback forwards the change to the instance whose slider value changed.
			if (d is SpeedControlPanel)
				(d as SpeedControlPanel).UpdateIsNotReset();
		}


		#region Update public method

		public void Update()
		{
			// Returns silently when there is no sequence or when TrackIndex is at or beyond the
			// track count; ClipIndex is passed through as is.
			if (this.Sequence == null)
				return;
			if (this.TrackIndex >= this.Sequence.GetTrackCount())
				return;

			ITrack track = this.Sequence.GetTrack((uint)this.TrackIndex);
			
			SpeedMode speedMode = track.GetSpeedMode((uint)this.ClipIndex);
			SpeedOptions speedOptions = track.GetSpeedOptions((uint)this.ClipIndex);
			double speed = track.GetSpeedValue((uint)this.ClipIndex);

			// The slider shows the magnitude and the reverse box shows the sign; for example,
			// speed -0.5 gives 50 with reverse checked.
			SliderSpeedValue = Math.Abs(speed * 100);
			rbStretch.IsChecked = (speedMode == SpeedMode.Stretch);
			// Both Constant and None select the constant button.
			rbConstant.IsChecked = (speedMode != SpeedMode.Stretch);
			// Hold pitch shows as checked when its option bit is set or when the clip has speed
			// mode None, which matches the reset default.
			this.cbHoldPitch.IsChecked = (((int)speedOptions & (int)SpeedOptions.HoldPitch) > 0 || speedMode == SpeedMode.None);

			this.cbReverse.IsChecked = (speed < 0);
			this.cbSmoothMotion.IsChecked = (((int)speedOptions & (int)SpeedOptions.Smooth) > 0);
		}
		#endregion // Update public method
	}
}
