/*
 * Shows the video output that InlayConnector holds for the handle in hWnd, either as a WPF Image
 * filled by WPFInlay or through a Win32Inlay child. The dependency properties forward most
 * settings to InlayConnector, keyed by hWnd. A half-second timer checks the current buffer type
 * and hit-tests whether other visuals cover the image. It then sets TriggerWin32DisplayMode, whose
 * callback enables the target side and starts an 80 ms switch timer that commits Win32DisplayMode.
 * Win32DisplayModeChanged then adds or removes the Win32 child and flips CopyToDX9 and
 * DisplayHWND. Measure and arrange keep all children at one aspect ratio.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

using Braveren.NGStudio.EditorComponents.Util.AggregatorEvents;
using Braveren.NGStudio.EditorComponents.Util.AggregatorEventArgs;

using AID = Braveren.AppFramework.ResDebug;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
	public class BraverenInlay : Grid
	{
		/// <summary>
		/// Period in milliseconds of mOverlapTimer, so the WPF or Win32 decision is re-evaluated
		/// twice per second.
		/// </summary>
		private const Int32 OverlapTimerPeriod = 500;
		/// <summary>
		/// Period in milliseconds of mWin32InlaySizeTimer, which polls the buffer aspect ratio into
		/// InternalAspectRatio.
		/// </summary>
		private const Int32 Win32InlaySizeTimer = 60;

		/// <summary>
		/// Runs OnOverlapTimerChange; restarted on Loaded and stopped on Unloaded.
		/// </summary>
		private System.Windows.Threading.DispatcherTimer mOverlapTimer;

		/// <summary>
		/// Instance variables.
		/// </summary>
		private System.Windows.Threading.DispatcherTimer mSwitchTimer;

		/// <summary>
		/// Started when Win32 mode is activated and stopped when WPF mode is activated or the
		/// control unloads.
		/// </summary>
		private System.Windows.Threading.DispatcherTimer mWin32InlaySizeTimer;

		/// <summary>
		/// Shared aggregator instance, used to receive OnPlayerModeChanged events for this inlay's
		/// JobID.
		/// </summary>
		private AppFramework.WPF.EventAggregator.IEventAggregator _eventAggregator;

		/// <summary>
		///  Win32 window to be used in case inlay is in win32 mode.
		/// </summary>
		private Win32Inlay mWin32Inlay;

		/// <summary>
		/// Last handle stored by OnhWndChanged; a differing new handle while loaded triggers
		/// re-registration in mHWndInlay, and the value is copied into the Win32 child when it is
		/// created.
		/// </summary>
		private IntPtr mWin32Handle;

		/// <summary>
		/// Image to be used in case inlay is in WPF mode.
		/// </summary>
		public System.Windows.Controls.Image mWPFImage;

		/// <summary>
		/// Fills mWPFImage from connector samples; its bEnable is kept opposite to the Win32
		/// child's except during a pending switch.
		/// </summary>
		private WPFInlay mWPFInlay;

		/// <summary>
		/// True between Loaded and Unloaded; registration in mHWndInlay happens only while loaded,
		/// so a handle change while unloaded is just stored.
		/// </summary>
		private bool								mLoaded;

		/// <summary>
		/// Null until the first overlap check computes it; after that the cached value is reused
		/// for the life of the control.
		/// </summary>
		private bool?								_bWindowTransparent;

		/// <summary>
		/// Dependency properties.
		/// </summary>
		public static readonly DependencyProperty hWndProperty =
								DependencyProperty.Register("hWnd",
								typeof(IntPtr),
								typeof(BraverenInlay),
								new UIPropertyMetadata(IntPtr.Zero, OnhWndChanged));
		/// <summary>
		/// Identifies this inlay in every InlayConnector call, so all forwarded settings and
		/// samples belong to whatever handle is current.
		/// </summary>
		public IntPtr hWnd
		{
			get { return (IntPtr)GetValue(hWndProperty); }
			set { SetValue(hWndProperty, value); }
		}

		public static readonly DependencyProperty JobIDProperty =
								DependencyProperty.Register("JobID",
								typeof(uint),
								typeof(BraverenInlay),
								new UIPropertyMetadata((uint)0, OnJobIDChanged));
		/// <summary>
		/// Zero resets the connector display mode in OnJobIDChanged; non-zero values are matched
		/// against InvokedID in OnPlayerModeChangedHandler.
		/// </summary>
		public uint JobID
		{
			get { return (uint)GetValue(JobIDProperty); }
			set { SetValue(JobIDProperty, value); }
		}

		public static readonly DependencyProperty ClearOnZeroJobIDProperty =
						DependencyProperty.Register("ClearOnZeroJobID",
						typeof(bool),
						typeof(BraverenInlay),
						new UIPropertyMetadata(false));
		/// <summary>
		/// Read only when JobID becomes zero, to also clear the connector queues and reset the WPF
		/// bitmap.
		/// </summary>
		public bool ClearOnZeroJobID
		{
			get { return (bool)GetValue(ClearOnZeroJobIDProperty); }
			set { SetValue(ClearOnZeroJobIDProperty, value); }
		}

		public static readonly DependencyProperty AspectRatioProperty =
								DependencyProperty.Register("AspectRatio",
								typeof(double),
								typeof(BraverenInlay),
								new FrameworkPropertyMetadata(4.0 / 3.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
		/// <summary>
		/// Fallback ratio used by CalculateInlaySize while InternalAspectRatio is 0; defaults to
		/// 4:3, and a change remeasures the control.
		/// </summary>
		public double AspectRatio
		{
			get { return (double)GetValue(AspectRatioProperty); }
			set { SetValue(AspectRatioProperty, value); }
		}

		public static readonly DependencyProperty OriginalSizeProperty =
								DependencyProperty.Register("OriginalSize",
								typeof(Size),
								typeof(BraverenInlay),
								new FrameworkPropertyMetadata(new Size(720, 576), FrameworkPropertyMetadataOptions.AffectsMeasure));
		/// <summary>
		/// Returned unchanged by MeasureOverride when the parent measures with an infinite width or
		/// height, so the control still gets a finite size.
		/// </summary>
		public Size OriginalSize
		{
			get { return (Size)GetValue(OriginalSizeProperty); }
			set { SetValue(OriginalSizeProperty, value); }
		}

		public static readonly DependencyProperty HideInlayHWndProperty =
						DependencyProperty.Register("HideInlayHWnd",
						typeof(bool),
						typeof(BraverenInlay),
						new UIPropertyMetadata(false, OnHideInlayHWndPropertyChanged));
		/// <summary>
		/// Matters only while Win32DisplayMode is true: hiding routes to the WPF branch of
		/// Win32DisplayModeChanged, which removes the Win32 child.
		/// </summary>
		public bool HideInlayHWnd
		{
			get { return (bool)GetValue(HideInlayHWndProperty); }
			set { SetValue(HideInlayHWndProperty, value); }
		}

		public static readonly DependencyProperty IsPlayingProperty =
						DependencyProperty.Register("IsPlaying",
						typeof(bool),
						typeof(BraverenInlay),
						new UIPropertyMetadata(false, OnIsPlayingChanged));
		/// <summary>
		/// Read by the overlap timer; while false the inlay always requests WPF mode.
		/// </summary>
		public bool IsPlaying
		{
			get { return (bool)GetValue(IsPlayingProperty); }
			set { SetValue(IsPlayingProperty, value); }
		}

		public static readonly DependencyProperty InternalAspectRatioProperty =
								DependencyProperty.Register("InternalAspectRatio",
								typeof(double),
								typeof(BraverenInlay),
								new FrameworkPropertyMetadata(0.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
		/// <summary>
		/// Written by the size timer from the buffer aspect; 0 means fall back to AspectRatio.
		/// </summary>
		public double InternalAspectRatio
		{
			get { return (double)GetValue(InternalAspectRatioProperty); }
			set { SetValue(InternalAspectRatioProperty, value); }
		}

		public static readonly DependencyProperty PixelAspectProperty =
								DependencyProperty.Register("PixelAspect",
								typeof(double),
								typeof(BraverenInlay),
								new FrameworkPropertyMetadata(4.0 / 3.0, FrameworkPropertyMetadataOptions.AffectsMeasure));
		public double PixelAspect
		{
			get { return (double)GetValue(PixelAspectProperty); }
			set { SetValue(PixelAspectProperty, value); }
		}

		public static readonly DependencyProperty SyncMasterHWndProperty =
						DependencyProperty.Register("SyncMasterHWnd",
						typeof(IntPtr),
						typeof(BraverenInlay),
						new UIPropertyMetadata(IntPtr.Zero, OnSyncMasterHWndPropertyChanged));
		/// <summary>
		/// Sent with this inlay's hWnd to InlayConnector.UpdateMasterObject on every change.
		/// </summary>
		public IntPtr SyncMasterHWnd
		{
			get { return (IntPtr)GetValue(SyncMasterHWndProperty); }
			set { SetValue(SyncMasterHWndProperty, value); }
		}

		/// <summary>
		/// Set by the overlap timer from the buffer type; when it becomes true the WPF bitmap is
		/// reset and Win32DisplayMode is turned on.
		/// </summary>
		public static readonly DependencyProperty ForceWin32Property =
								DependencyProperty.Register("Win32Only",
								typeof(bool),
								typeof(BraverenInlay),
								new UIPropertyMetadata(false, OnForceWin32PropertyChanged));
		public bool ForceWin32
		{
			get { return (bool)GetValue(ForceWin32Property); }
			set { SetValue(ForceWin32Property, value); }
		}

		/// <summary>
		/// Applied to mWPFImage only when the value changes, so the default Unspecified is never
		/// set explicitly on the image.
		/// </summary>
		public static readonly DependencyProperty ScalingModeProperty =
						DependencyProperty.Register("ScalingMode",
						typeof(BitmapScalingMode),
						typeof(BraverenInlay),
						new FrameworkPropertyMetadata(BitmapScalingMode.Unspecified, FrameworkPropertyMetadataOptions.None, OnScalingModeChanged));
		public BitmapScalingMode ScalingMode
		{
			get { return (BitmapScalingMode)GetValue(ScalingModeProperty); }
			set { SetValue(ScalingModeProperty, value); }
		}

		// Copy to DX9 property
		public static readonly DependencyProperty CopyToDX9Property = DependencyProperty.Register("CopyToDX9", typeof(bool), typeof(BraverenInlay),
																																	new UIPropertyMetadata(false, OnCopyToDX9PropertyChanged));

		// Copy to DX9
		public bool CopyToDX9
		{
			get
			{
				return (bool)GetValue(CopyToDX9Property);
			}
			set
			{
				SetValue(CopyToDX9Property, value);
			}
		}
		/// <summary>
		/// Forwarded to InlayConnector.SetDisplayHWND; Win32 mode sets it true and WPF mode sets it
		/// false.
		/// </summary>
		public static readonly DependencyProperty DisplayHWNDProperty = DependencyProperty.Register("DisplayHWND", typeof(bool), typeof(BraverenInlay),
																																	new UIPropertyMetadata(false, OnDisplayHWNDPropertyChanged));

		// Display HWND property
		public bool DisplayHWND
		{
			get
			{
				return (bool)GetValue(DisplayHWNDProperty);
			}
			set
			{
				SetValue(DisplayHWNDProperty, value);
			}
		}

		// PlaybackDisplayMode property
		public static readonly DependencyProperty DisplayModeProperty = DependencyProperty.Register("DisplayMode", typeof(Braveren.TaltaNia.PlaybackDisplayMode), typeof(BraverenInlay),
																																	new UIPropertyMetadata(Braveren.TaltaNia.PlaybackDisplayMode.PS_Default,
																																							OnPlaybackDisplayModeChanged));

		/// <summary>
		/// Pushed to the connector on change; a zero JobID resets the connector mode directly
		/// without touching this property, so assigning the same value again afterwards raises no
		/// callback.
		/// </summary>
		public Braveren.TaltaNia.PlaybackDisplayMode DisplayMode
		{
			get
			{
				return (Braveren.TaltaNia.PlaybackDisplayMode)GetValue(DisplayModeProperty);
			}
			set
			{
				SetValue(DisplayModeProperty, value);
			}
		}

		// Win32 display mode
		public static readonly DependencyProperty Win32DisplayModeProperty = DependencyProperty.Register("Win32DisplayMode", typeof(bool), typeof(BraverenInlay),
																																	new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.None, OnWin32DisplayModePropertyChanged));

		// Win32 Display mode
		public bool Win32DisplayMode
		{
			// Committed mode; the overlap timer never sets it directly but requests it through
			// TriggerWin32DisplayMode and the switch timer.
			get
			{
				return (bool)GetValue(Win32DisplayModeProperty);
			}
			set
			{
				SetValue(Win32DisplayModeProperty, value);
			}
		}

		// trigger Win32 display mode
		public static readonly DependencyProperty TriggerWin32DisplayModeProperty = DependencyProperty.Register("TriggerWin32DisplayMode", typeof(bool), typeof(BraverenInlay),
																																					new FrameworkPropertyMetadata(true, FrameworkPropertyMetadataOptions.None, OnTriggerWin32DisplayModePropertyChanged));

		// trigger Win32 Display mode
		public bool TriggerWin32DisplayMode
		{
			get
			{
				return (bool)GetValue(TriggerWin32DisplayModeProperty);
			}
			set
			{
				SetValue(TriggerWin32DisplayModeProperty, value);
			}
		}

		/// <summary>
		/// Non-zero job IDs are only logged; every action below depends on the new value being
		/// zero.
		/// </summary>
		private static void OnJobIDChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			var inlay = d as BraverenInlay;
			UInt32 newValue = (uint)e.NewValue;

			if (AID.Is_wPrintf_User_Level_Active(AID.Debug, AID.PropertyChanges))
			{
				AID.wPrintf(AID.Debug, AID.PropertyChanges, String.Format("BraverenInlay({0}) - PropertyChange - JobIDChanged (old: {1} - new: {2}) \n",
										inlay.hWnd, e.OldValue.ToString(), e.NewValue.ToString()));
			}

			// A zero JobID always puts the display mode back to PS_Default. Queues and the image are
			// cleared only when ClearOnZeroJobID is set.
			if (newValue == 0)
			{
				InlayConnector.SetDisplayMode(inlay.hWnd, Braveren.TaltaNia.PlaybackDisplayMode.PS_Default);

				// Clear the inlay
				if (inlay.ClearOnZeroJobID)
				{
					InlayConnector.ClearQueues(inlay.hWnd);
					// Resets the WPF bitmap through InitIopBitmap so no stale frame remains
					// visible.
					inlay.ClearWPF();
				}
			}
		}

		private static void OnIsPlayingChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
		}


		/// <summary>
		/// Only while Win32DisplayMode is true: hiding calls Win32DisplayModeChanged(false) and
		/// unhiding calls it with true; in WPF mode the value is just remembered for the next
		/// switch.
		/// </summary>
		private static void OnHideInlayHWndPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (AID.Is_wPrintf_User_Level_Active(AID.Debug, AID.PropertyChanges))
			{
				AID.wPrintf(AID.Debug, AID.PropertyChanges, String.Format("BraverenInlay - PropertyChange - HideInlayHWnd (old: {0} - new: {1}) \n",
										e.OldValue.ToString(), e.NewValue.ToString()));
			}

			BraverenInlay owner = d as BraverenInlay;
			Boolean bHide = (Boolean)e.NewValue;

			if (owner.Win32DisplayMode)
				owner.Win32DisplayModeChanged(!bHide);
		}

		private static void OnCopyToDX9PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (AID.Is_wPrintf_User_Level_Active(AID.Debug, AID.PropertyChanges))
			{
				AID.wPrintf(AID.Debug, AID.PropertyChanges, String.Format("BraverenInlay - PropertyChange - CopyToDX9 (old: {0} - new: {1}) \n",
										e.OldValue.ToString(), e.NewValue.ToString()));
			}

			// The value goes to the connector under the current hWnd; UpdateHWndState resends it
			// whenever the handle changes or the control loads.
			BraverenInlay owner = d as BraverenInlay;
			Boolean bCopyToDX9 = (Boolean)e.NewValue;

			InlayConnector.SetCopyToDX9(owner.hWnd, bCopyToDX9);
		}

		private static void OnDisplayHWNDPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (AID.Is_wPrintf_User_Level_Active(AID.Debug, AID.PropertyChanges))
			{
				AID.wPrintf(AID.Debug, AID.PropertyChanges, String.Format("BraverenInlay - PropertyChange - DisplayHWnd (old: {0} - new: {1}) \n",
										e.OldValue.ToString(), e.NewValue.ToString()));
			}

			BraverenInlay owner = d as BraverenInlay;
			Boolean bDisplayHWND = (Boolean)e.NewValue;

			InlayConnector.SetDisplayHWND(owner.hWnd, bDisplayHWND);
		}

		private static void OnPlaybackDisplayModeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (AID.Is_wPrintf_User_Level_Active(AID.Debug, AID.PropertyChanges))
			{
				AID.wPrintf(AID.Debug, AID.PropertyChanges, String.Format("BraverenInlay - PropertyChange - DisplayHWnd (old: {0} - new: {1}) \n",
										e.OldValue.ToString(), e.NewValue.ToString()));
			}

			// Forwards the new mode under the current hWnd; changes arrive from bindings or from
			// OnPlayerModeChangedHandler.
			BraverenInlay owner = d as BraverenInlay;
			Braveren.TaltaNia.PlaybackDisplayMode mode = (Braveren.TaltaNia.PlaybackDisplayMode)e.NewValue;

			InlayConnector.SetDisplayMode(owner.hWnd, mode);
		}

		private static void OnForceWin32PropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (AID.Is_wPrintf_User_Level_Active(AID.Debug, AID.PropertyChanges))
			{
				AID.wPrintf(AID.Debug, AID.PropertyChanges, String.Format("BraverenInlay - PropertyChange - ForceWin32 (old: {0} - new: {1}) \n",
										e.OldValue.ToString(), e.NewValue.ToString()));
			}

			BraverenInlay owner = d as BraverenInlay;
			Boolean bForce = (Boolean)e.NewValue;

			// Only a change to true acts; a later change to false leaves Win32DisplayMode as it is
			// until the overlap timer requests otherwise through the trigger.
			if (bForce)
			{
				owner.ClearWPF();
				owner.Win32DisplayMode = true;
			}
		}

		/// <summary>
		/// The new value is stored in mWin32Handle and the Win32 child, and connector state moves
		/// from the old handle to the new one. UpdateHWndState then resends the flags under the new
		/// handle.
		/// </summary>
		private static void OnhWndChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (AID.Is_wPrintf_User_Level_Active(AID.Debug, AID.PropertyChanges))
			{
				AID.wPrintf(AID.Debug, AID.PropertyChanges, String.Format("BraverenInlay - PropertyChange - hWnd (old: {0:X} - new: {1:X}) \n",
							  (IntPtr)e.OldValue, (IntPtr)e.NewValue));
			}

			BraverenInlay owner = d as BraverenInlay;
			IntPtr hWnd = (IntPtr)e.NewValue;

			if (owner.mLoaded)
			{
				if (hWnd != owner.mWin32Handle)
				{
					owner.UnregisterHwnd(owner.hWnd);
					owner.RegisterHWnd(hWnd);
				}
			}

			owner.mWin32Handle = hWnd;

			// Set handle to Win32Inlay if exists
			if (owner.mWin32Inlay != null)
				owner.mWin32Inlay.Win32Handle = hWnd;

			// Receives both the old and the new handle so the connector can carry its state across
			// the change.
			InlayConnector.UpdateHandles((IntPtr)e.OldValue, (IntPtr)e.NewValue);

			// Needed because the property callbacks fire only on change, so CopyToDX9 and
			// DisplayHWND would otherwise never be sent under the new handle.
			owner.UpdateHWndState();
		}

		private static void OnScalingModeChanged(System.Windows.DependencyObject d, System.Windows.DependencyPropertyChangedEventArgs e)
		{
			if (AID.Is_wPrintf_User_Level_Active(AID.Debug, AID.PropertyChanges))
			{
				AID.wPrintf(AID.Debug, AID.PropertyChanges, String.Format("BraverenInlay - PropertyChange - ScalingMode (old: {0} - new: {1}) \n",
										e.OldValue.ToString(), e.NewValue.ToString()));
			}

			// Only the WPF image is affected; the Win32 child is not scaled through this property.
			BraverenInlay owner = d as BraverenInlay;
			BitmapScalingMode mode = (BitmapScalingMode)e.NewValue;

			if (owner.mWPFImage != null)
			{
				RenderOptions.SetBitmapScalingMode(owner.mWPFImage, mode);
			}
		}

		private static void OnWin32DisplayModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (AID.Is_wPrintf_User_Level_Active(AID.Debug, AID.PropertyChanges))
			{
				AID.wPrintf(AID.Debug, AID.PropertyChanges, String.Format("BraverenInlay - PropertyChange - Win32DisplayMode (old: {0} - new: {1}) \n",
										e.OldValue.ToString(), e.NewValue.ToString()));
			}

			// The trigger is set first so its callback sees equal values and stops any pending
			// switch timer. Then the mode is applied: setting this to true makes the trigger true,
			// the callback stops the timer, and Win32DisplayModeChanged(true) runs.
			BraverenInlay owner = d as BraverenInlay;
			Boolean bWin32 = (Boolean)e.NewValue;

			// Set trigger to Equal Value
			owner.TriggerWin32DisplayMode = bWin32;
			owner.Win32DisplayModeChanged(bWin32);
		}

		private static void OnTriggerWin32DisplayModePropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (AID.Is_wPrintf_User_Level_Active(AID.Debug, AID.PropertyChanges))
			{
				AID.wPrintf(AID.Debug, AID.PropertyChanges, String.Format("BraverenInlay - PropertyChange - TriggerWin32DisplayMode (old: {0} - new: {1}) \n",
										e.OldValue.ToString(), e.NewValue.ToString()));
			}

			// A request equal to the committed mode cancels any pending switch. Otherwise the
			// target side is enabled at once and the 80 ms switch timer commits later. Example:
			// playing and unobstructed sets the trigger true, DisplayHWND becomes true, and 80 ms
			// later Win32DisplayMode follows; covering the image inside that window sets the
			// trigger back to false and stops the timer.
			BraverenInlay owner = d as BraverenInlay;
			Boolean bTriggerWin32 = (Boolean)e.NewValue;

			if (owner.Win32DisplayMode == bTriggerWin32)
			{
				owner.mSwitchTimer.Stop();
				return;
			}

			// Setup DX9 Resources
			if (bTriggerWin32)
			{
				// Both sides are enabled during the 80 ms window, so the display has output from
				// either path until the commit.
				owner.mWin32Inlay.bEnable = true;
				owner.DisplayHWND = true;
				owner.mSwitchTimer.Start();
			}
			else
			{
				// Copy to the WPF side is turned on early so a frame is available when the switch
				// commits.
				owner.mWPFInlay.bEnable = true;
				owner.CopyToDX9 = true;
				owner.mSwitchTimer.Start();
			}
		}

		/// <summary>
		/// The log text reuses the hWnd label, but the value shown is the sync master handle.
		/// </summary>
		private static void OnSyncMasterHWndPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
		{
			if (AID.Is_wPrintf_User_Level_Active(AID.Debug, AID.PropertyChanges))
			{
				AID.wPrintf(AID.Debug, AID.PropertyChanges, String.Format("BraverenInlay - PropertyChange - hWnd (old: {0:X} - new: {1:X}) \n",
											(IntPtr)e.OldValue, (IntPtr)e.NewValue));
			}

			BraverenInlay owner = d as BraverenInlay;
			IntPtr hWndSync = (IntPtr)e.NewValue;

			InlayConnector.UpdateMasterObject(owner.hWnd, hWndSync);
		}

		/// <summary>
		/// Static and shared by every instance, so each access locks the list itself; List.Add does
		/// not check for duplicates and Remove drops only the first match.
		/// </summary>
		private static List<IntPtr> mHWndInlay = new List<IntPtr>();

		/// <summary>
		/// Resends the current flag values keyed by hWnd, since the change callbacks send them only
		/// when a value changes.
		/// </summary>
		private void UpdateHWndState()
		{
			InlayConnector.SetCopyToDX9(hWnd, CopyToDX9);
			InlayConnector.SetDisplayHWND(hWnd, DisplayHWND);
		}

		/// <summary>
		/// True with HideInlayHWnd false shows the Win32 child and stops copying to WPF; any other
		/// combination returns to WPF, first copying the connector's current frame into the image.
		/// </summary>
		private void Win32DisplayModeChanged(bool bWin32)
		{
			// Activate win32 
			if (bWin32 && HideInlayHWnd == false)
			{
				if (AID.Is_wPrintf_User_Level_Active(AID.Debug, AID.Mode))
				{
					AID.wPrintf(AID.Debug, AID.Mode, String.Format("BraverenInlay - Change Display Mode - Activate Win32 mode \n"));
				}

				AID.wPrintf(168u, 5u, "Inlay - switch mode - Activate Win32\n");

				DisplayHWND = true;              // Force the DX9 presentation to be ommited
				// While in Win32 mode the size timer keeps InternalAspectRatio in step with the
				// buffer, which drives measure and the Win32 child's InlaySize.
				mWin32InlaySizeTimer.Start();

				if (mWin32Inlay != null)
				{
					mWin32Inlay.bEnable = true;
					// The Contains check keeps repeated activations from adding the same element
					// twice, which the panel would reject because a visual can have only one
					// parent.
					if (!Children.Contains(mWin32Inlay))
					{
						Children.Add(mWin32Inlay);
						InvalidateVisual();
					}
				}
				if (mWPFInlay != null)
				{
					mWPFInlay.bEnable = false;
				}
				CopyToDX9 = false;            // Force the DX9 to not copy to our HWND
			}
			else // Activate handle DX9 and WPF
			{
				if (AID.Is_wPrintf_User_Level_Active(AID.Debug, AID.Mode))
				{
					AID.wPrintf(AID.Debug, AID.Mode, String.Format("BraverenInlay - Change Display Mode - Activate WPF mode \n"));
				}

				// Copy is re-enabled before the current sample is read, so the WPF side receives
				// frames again from here on.
				CopyToDX9 = true;             // Force the DX9 to copy to our HWND

				// Copy current frame to WPF
				InlaySample sample = InlayConnector.GetCurrentMediaSample(hWnd);
				if (sample != null)
				{
					switch (sample.GetType())
					{
					case InlaySample.BufferType.BufferTypeMode1:
						// Ensure that WPF shows the right HWND
						if (mWPFInlay != null)
						{
							mWPFInlay.UpdateD3DImage(sample);
						}
						break;

					case InlaySample.BufferType.BufferTypeMode2:
						// Ensure that WPF shows the right HWND
						if (mWPFInlay != null)
						{
							mWPFInlay.UpdateIopBitmap(sample);
						}
						break;
					}

					// Released whenever a sample was returned, whatever its buffer type.
					sample.Release();
				}

				// Enable WPF
				if (mWPFInlay != null)
				{
					mWPFInlay.bEnable = true;
				}

				// Disable Win32 inlay
				if (mWin32Inlay != null)
				{
					Children.Remove(mWin32Inlay);
					mWin32Inlay.bEnable = false;
				}
				DisplayHWND = false;

				// Stopping the poll leaves InternalAspectRatio at its last value, so WPF mode
				// keeps the last Win32 aspect.
				mWin32InlaySizeTimer.Stop();
			}
		}

		/// <summary>
		/// Constructor.
		/// </summary>

		public BraverenInlay()
		{
			// Both inlays are created up front, but only the WPF image becomes a child here; the
			// Win32 child is added when Win32 mode activates. The initial state is WPF mode.
			if (AID.Is_wPrintf_User_Level_Active(AID.Debug, AID.Init))
			{
				AID.wPrintf(AID.Debug, AID.Init, String.Format("BraverenInlay - Created \n"));
			}

			UseLayoutRounding = true;
			SnapsToDevicePixels = true;

			CreateWin32Inlay();
			CreateWPFInlay();

			Children.Add(mWPFImage);

			CopyToDX9 = true;           // Force DX9 to copy to our WPF
			DisplayHWND = false;        // Force to not show the DX9 handle
			mWin32Inlay.bEnable = false;    // DX9 resources not used
			mWPFInlay.bEnable = true;       // WPF resources are used

			Loaded += BraverenInlay_Loaded;
			Unloaded += BraverenInlay_Unloaded;

			// The DispatcherTimer constructor that takes a callback starts the timer, so the
			// overlap timer and size timer run from construction onward.
			mOverlapTimer = new System.Windows.Threading.DispatcherTimer(
				TimeSpan.FromMilliseconds(OverlapTimerPeriod),
				System.Windows.Threading.DispatcherPriority.Normal, 
				OnOverlapTimerChange, Dispatcher);

			mWin32InlaySizeTimer = new System.Windows.Threading.DispatcherTimer(
				TimeSpan.FromMilliseconds(Win32InlaySizeTimer),
				System.Windows.Threading.DispatcherPriority.Normal, 
				OnWin32InlaySizeTimer, Dispatcher);

			mSwitchTimer = new System.Windows.Threading.DispatcherTimer(
				TimeSpan.FromSeconds(0.08),
				System.Windows.Threading.DispatcherPriority.Normal, 
				OnSwitchTimerChange, Dispatcher);
			// The switch timer is stopped at once so it runs only when a trigger change starts it.
			mSwitchTimer.Stop();

			_eventAggregator = AppFramework.WPF.EventAggregator.EventAggregator.GetInstance();
			_eventAggregator.GetEvent<OnPlayerModeChanged>().Subscribe(OnPlayerModeChangedHandler);
		}

		private void OnPlayerModeChangedHandler(OnPlayerModeChangedArgs args)
		{
			// JobID is widened to long for the comparison; events for other IDs leave this inlay
			// unchanged.
			if ((long)JobID == args.InvokedID)
			{
				DisplayMode = args.DisplayMode;
			}
		}

		/// <summary>
		/// Also called from Loaded, because Unloaded disposes the Win32 child and sets the field to
		/// null.
		/// </summary>
		private void CreateWin32Inlay()
		{
			mWin32Inlay = new Win32Inlay();
			mWin32Inlay.SnapsToDevicePixels = true;
			mWin32Inlay.UseLayoutRounding = true;
			mWin32Inlay._BraverenInlay = this;
			mWin32Inlay.Win32Handle = mWin32Handle;
		}
	
		/// <summary>
		/// InitIopBitmap prepares the WPF bitmap; ClearWPF calls it again to reset the image.
		/// </summary>
		private void CreateWPFInlay()
		{
			mWPFInlay = new WPFInlay();
			mWPFInlay.mBraverenInlay = this;
			mWPFImage = new System.Windows.Controls.Image();
			mWPFImage.SnapsToDevicePixels = true;
			mWPFImage.UseLayoutRounding = true;
			mWPFImage.Stretch = System.Windows.Media.Stretch.Fill;

			mWPFInlay.InitIopBitmap();
		}

		/// <summary>
		/// Clear WPF inlay
		/// </summary>
		private void ClearWPF()
		{
			if (mWPFInlay != null)
			{
				mWPFInlay.InitIopBitmap();
			}
		}

		#region HWnd Mapping

		// Register HWnd from the HWND to instance mapping.
		private void RegisterHWnd(IntPtr inHWnd)
		{
			// A zero handle is never added to the registry.
			if (inHWnd == IntPtr.Zero)
			{
				return;
			}

			// Locks the shared static list, since every instance writes to it.
			lock (mHWndInlay)
			{
				mHWndInlay.Add(hWnd);
			}
		}

		// Unregister HWND.
		private void UnregisterHwnd(IntPtr inHWnd)
		{
			// Zero handles were never registered, so there is nothing to remove.
			if (inHWnd == IntPtr.Zero)
			{
				return;
			}

			lock (mHWndInlay)
			{
				mHWndInlay.Remove(inHWnd);
			}
		}

		#endregion

		/// <summary>
		/// Event handlers.
		/// </summary>
		private void BraverenInlay_Loaded(object sender, System.Windows.RoutedEventArgs e)
		{

			if (AID.Is_wPrintf_User_Level_Active(AID.Debug, AID.Init))
			{
				AID.wPrintf(AID.Debug, AID.Init, String.Format("BraverenInlay - Braveren Inlay Loaded \n"));
			}

			// Registration happens once per load cycle; a repeated Loaded without Unloaded does
			// not add again.
			if (!mLoaded)
			{
				RegisterHWnd(hWnd);
			}

			mLoaded = true;

			// Recreates the Win32 child disposed by a previous Unloaded; the new one takes the
			// current mWin32Handle.
			if(this.mWin32Inlay == null)
			{
				CreateWin32Inlay();
			}

			if (mWPFInlay != null)
			{
				mWPFInlay.Loaded();
			}

			// Apply the current display mode
			Win32DisplayModeChanged(Win32DisplayMode);

			// Resends the flags under hWnd, since the switch above may not have changed them.
			UpdateHWndState();

			if (this.Win32DisplayMode && this.mWin32Inlay != null)
			{
				this.mWin32Inlay.Refresh();
			}

			// Restarts the overlap polling that Unloaded stopped.
			this.mOverlapTimer.Start();
		}

		private void BraverenInlay_Unloaded(object sender, System.Windows.RoutedEventArgs e)
		{
			if (AID.Is_wPrintf_User_Level_Active(AID.Debug, AID.Init))
			{
				AID.wPrintf(AID.Debug, AID.Init, String.Format("BraverenInlay - Braveren Inlay Unladed \n"));
			}

			// Unregisters only if Loaded had registered the handle.
			if (mLoaded)
			{
				UnregisterHwnd(hWnd);
			}

			mLoaded = false;

			// All three timers stop so no callback touches the connector or a disposed child while
			// unloaded.
			this.mOverlapTimer.Stop();
			this.mSwitchTimer.Stop();
			this.mWin32InlaySizeTimer.Stop();

			if (mWPFInlay != null)
			{
				mWPFInlay.Unloaded();
			}

			// The Win32 child is removed and disposed rather than kept, and Loaded creates a fresh
			// one.
			if (mWin32Inlay != null)
			{
				mWin32Inlay.bEnable = false;
				Children.Remove(mWin32Inlay);
				mWin32Inlay.Dispose();
				mWin32Inlay = null;
			}
		}

		/// <summary>
		/// Calculate inlay size.
		/// </summary>
		/// <param name="availableSize"></param>
		protected Size CalculateInlaySize(Size availableSize)
		{
			// Fits the largest rectangle with the target ratio into the available size. Example:
			// 1000x500 at 4:3 is wider than the ratio, so width becomes 666.67, rounded to
			// 667x500; 800x900 gives height 800/1.333 = 600, so 800x600.
			double width = availableSize.Width;
			double height = availableSize.Height;

			double external = width / height;
			double internaleAspectRatio = this.InternalAspectRatio;

			if (internaleAspectRatio == 0)
			{
				internaleAspectRatio = AspectRatio;
			}

			// With zero height the ratio test is skipped and height is derived from width; at 0x0
			// the division yields NaN, and the else branch then gives height 0.
			if (height > 0 && external > internaleAspectRatio)
			{
				width = internaleAspectRatio * height;
			}
			else
			{
				height = width / internaleAspectRatio;
			}

			width = Math.Round(width);
			height = Math.Round(height);

			return new Size(width, height);
		}

		/// <summary>
		/// MeasureOverride
		/// </summary>
		/// <param name="availableSize"></param>
		protected override Size MeasureOverride(Size availableSize)
		{
			// Infinite constraints return OriginalSize without measuring the children.
			if (Double.IsInfinity(availableSize.Height) || Double.IsInfinity(availableSize.Width))
			{
				return OriginalSize;
			}

			// With both ratios zero the children measure and fill the whole available size.
			if (InternalAspectRatio == 0 && AspectRatio == 0)
			{
				// No constraint
				foreach (UIElement child in Children)
					child.Measure(availableSize);

				return availableSize;
			}

			Size sizeInlay = CalculateInlaySize(availableSize);

			foreach (UIElement child in Children)
				child.Measure(sizeInlay);

			// The Win32 child receives the fitted size so its hosted window matches the WPF
			// layout.
			if (mWin32Inlay != null)
				mWin32Inlay.InlaySize = new Size(sizeInlay.Width, sizeInlay.Height);

			return sizeInlay;
		}

		/// <summary>
		/// ArrangeOverride
		/// </summary>
		/// <param name="finalSize"></param>
		protected override Size ArrangeOverride(Size finalSize)
		{
			// Arrange repeats the fit so the final rectangle matches the one used in measure.
			if (InternalAspectRatio == 0 && AspectRatio == 0)
			{
				// No constraint
				foreach (UIElement child in Children)
					child.Arrange(new Rect(new Point(0, 0), finalSize));

				return finalSize;
			}

			Size sizeInlay = CalculateInlaySize(finalSize);

			foreach (UIElement child in Children)
			{
				// Every child is placed at the top-left corner, so leftover space stays to the
				// right or below.
				child.Arrange(new Rect(new Point(0, 0), sizeInlay));
			}

			return sizeInlay;
		}

		public void OnSwitchTimerChange(object sender, EventArgs e)
		{
			// Stopped first because a DispatcherTimer repeats; the commit must run once per
			// request.
			mSwitchTimer.Stop();

			this.Win32DisplayMode = TriggerWin32DisplayMode;
		}

		public void OnWin32InlaySizeTimer(object sender, EventArgs e)
		{
			// Zero from the connector is ignored, so InternalAspectRatio keeps its last valid
			// value.
			double aspectRatio = InlayConnector.GetCurrentBufferAspect(hWnd);
			if (aspectRatio != 0)
				InternalAspectRatio = aspectRatio;
		}

		public void OnOverlapTimerChange(object sender, EventArgs e)
		{
			// The checks run in order: an invalid buffer changes nothing; a Mode3 buffer forces
			// Win32; otherwise ForceWin32 is cleared and WPF is requested while not playing or
			// while covered, and Win32 only when playing and uncovered.
			InlaySample.BufferType bufferType = InlayConnector.GetCurrentBufferType(hWnd);
			switch (bufferType)
			{
			case InlaySample.BufferType.BufferTypeInvalid:
				return;

			case InlaySample.BufferType.BufferTypeMode3:
				this.ForceWin32 = true;
				break;

			default:
				this.ForceWin32 = false;
				break;
			}

			if (this.ForceWin32)
				return;

			if (!this.IsPlaying)
			{
				this.TriggerWin32DisplayMode = false;
				return;
			}

			bool overlap = IsOverlap(mWPFImage);

			if (overlap)
			{
				this.TriggerWin32DisplayMode = false;
				return;
			}

			this.TriggerWin32DisplayMode = true;
		}

		/// <summary>
		/// Returns true, meaning WPF must stay, when the image has no size, a transparent window
		/// hosts it, this control is clipped, or hit testing is not supported. Otherwise it
		/// hit-tests the image area from the root visual and returns false if the image is reached
		/// before any visible element.
		/// </summary>
		private bool IsOverlap(FrameworkElement element)
		{
			// Letters are appended as the checks progress, and the finished string is written to
			// the trace in finally.
			string vnx = "a";

			try
			{
				if (mWPFImage.ActualWidth == 0 || mWPFImage.ActualHeight == 0)
				{
					return true;
				}

				if(_bWindowTransparent == null)
				{
					_bWindowTransparent = this.IsWindowTransparent(element);
				}
				if(_bWindowTransparent.Value)
				{
					return true;
				}

				if(this.Clip != null)
				{
					return true;
				}

				DependencyObject sourceElement = element; 
				DependencyObject root;

				// Walks up to the topmost visual ancestor so the hit test covers everything that
				// could draw over the image.
				while( (root = VisualTreeHelper.GetParent(sourceElement)) != null)
					sourceElement = root;

				UIElement root2 = sourceElement as UIElement;
				Visual visRoot = sourceElement as Visual;

				// The rectangle starts at this control's origin in root coordinates and takes the
				// image's size, since the image is arranged at the control's top-left corner.
				Point point = this.TranslatePoint(new Point(0, 0), root2);

				RectangleGeometry r = new RectangleGeometry(new Rect(point.X, point.Y, element.ActualWidth, element.ActualHeight));

				List<DependencyObject> _hitResultsList = new List<DependencyObject>();

				try
				{
					VisualTreeHelper.HitTest(
						visRoot,
						 delegate (DependencyObject o)
				   {
					   // Hidden elements are skipped together with their subtrees, so they cannot
					   // count as covering the image.
					   return  (o is UIElement) ? (((UIElement)o).Visibility == Visibility.Hidden) ? HitTestFilterBehavior.ContinueSkipSelfAndChildren : HitTestFilterBehavior.Continue : HitTestFilterBehavior.Continue;
				   },
						result =>
						{
							_hitResultsList.Add(result.VisualHit);
							return HitTestResultBehavior.Continue;
						},
					   new GeometryHitTestParameters(r));

				}
				catch (NotSupportedException)
				{
					return true;
				}

				// Nothing hit at all counts as uncovered.
				if (_hitResultsList.Count == 0)
				{
					return false;
				}

				vnx += "f";

				// Hits are walked from the first one returned; reaching the image ends the search
				// as uncovered, and a visible element before it counts as covering.
				for (Int32 i = 0; i < _hitResultsList.Count; i++)
				{
					if (_hitResultsList[i] == element)
					{
						return false;
					}
					vnx += "g";
					if (IsVisible(_hitResultsList[i]))
					{
						return true;
					}
					vnx += "h";
				}
				vnx += "i";
				return true;
			}
			finally
			{
				// Trace this thillness...
				Braveren.AppFramework.DebugLog.Traceln(
						2u,
						3u,
						"BraverenInlay(hWnd {0:x}): WPF={1}, Win32={2}, IsOverlap={3}", 
						hWnd.ToInt32(),
						(mWPFInlay.bEnable ? "ON " : "OFF"),
						(mWin32Inlay.bEnable ? "ON " : "OFF"),
						vnx);
			}
		}

		/// <summary>
		/// Result is cached in _bWindowTransparent by IsOverlap, so a later change of
		/// AllowsTransparency is not noticed.
		/// </summary>
		private bool IsWindowTransparent(FrameworkElement element)
		{
			DependencyObject sourceElement = element;
			DependencyObject parent;
			while ((parent = VisualTreeHelper.GetParent(sourceElement)) != null)
			{
				if (parent is Window && (parent as Window).AllowsTransparency == true)
				{
					return true;
				}

				sourceElement = parent;
			}

			return false;
		}

		/// <summary>
		/// Recurses up the visual tree: any FrameworkElement ancestor with zero opacity, IsVisible
		/// false, or zero size makes the object count as invisible; other visuals skip the checks
		/// but still test their parents, and reaching the root gives true.
		/// </summary>
		private Boolean IsVisible(DependencyObject obj)
		{
			FrameworkElement element = obj as FrameworkElement;
			if (element != null)
			{
				if (element.Opacity == 0)
				{
					return false;
				}

				if (!element.IsVisible)
				{
					return false;
				}

				if (element.ActualWidth == 0 ||
					element.ActualHeight == 0)
				{
					return false;
				}
			}

			DependencyObject parent = VisualTreeHelper.GetParent(obj);

			if (parent == null)
			{
				return true;
			}

			return IsVisible(parent);
		}
	}
}
