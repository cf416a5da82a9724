using System.Windows;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
   using ICommand = System.Windows.Input.ICommand;
   /// <summary>
   /// A scrub ruler that places the playhead line through ScrubberMargin and publishes the pixel
   /// width of one frame as FrameOffset.
   /// </summary>
   public class ScrubberControl : DragScrollTimeControl
   {
      public ScrubberControl()
      {
         IsVisibleChanged += OnIsVisibleChanged;
      }

      #region Public Dependency Properties


      public ScrubberView ScrubberType
      {
         get { return (ScrubberView)GetValue(ScrubberTypeProperty); }
         set { SetValue(ScrubberTypeProperty, value); }
      }

      public static readonly DependencyProperty ScrubberTypeProperty =
          DependencyProperty.Register(
              "ScrubberType",
              typeof(ScrubberView),
              typeof(ScrubberControl),
              new PropertyMetadata(ScrubberView.OneSideThumb));

      private static readonly DependencyPropertyKey ScrubberMarginPropertyKey =
          DependencyProperty.RegisterReadOnly(
              "ScrubberMargin",
              typeof(Thickness),
              typeof(ScrubberControl),
              new PropertyMetadata(new Thickness(0)));
      public static readonly DependencyProperty ScrubberMarginProperty =
          ScrubberMarginPropertyKey.DependencyProperty;

      public Thickness ScrubberMargin
      {
         get { return (Thickness)GetValue(ScrubberMarginProperty); }
         private set { SetValue(ScrubberMarginPropertyKey, value); }
      }

      public bool HideScrubber
      {
         get { return (bool)GetValue(HideScrubberProperty); }
         set { SetValue(HideScrubberProperty, value); }
      }

      public static readonly DependencyProperty HideScrubberProperty =
          DependencyProperty.Register(
              "HideScrubber", typeof(bool), typeof(ScrubberControl), new PropertyMetadata(OnHideScrubberChanged));

      /// <summary>
      /// If true the scrub line can be positioned anywhere between start- and endmarker line by simply clicking on the control.
      /// </summary>
      public bool EnableLineScrub
      {
         get { return (bool)GetValue(EnableLineScrubProperty); }
         set { SetValue(EnableLineScrubProperty, value); }
      }

      public static readonly DependencyProperty EnableLineScrubProperty =
          DependencyProperty.Register(
              "EnableLineScrub", typeof(bool), typeof(ScrubberControl));

      /// <summary>
      /// When activating this mode, you will be able to scrub remote to Cliks position.
      /// </summary>
      public bool EnableClickScrub
      {
         get { return (bool)GetValue(EnableClickScrubProperty); }
         set { SetValue(EnableClickScrubProperty, value); }
      }
      public static readonly DependencyProperty EnableClickScrubProperty =
          DependencyProperty.Register(
              "EnableClickScrub", typeof(bool), typeof(ScrubberControl), new PropertyMetadata(true));


      /// <summary>
      /// Show offset arrow
      /// </summary>
      public bool ShowFrameOffsetScrubber
      {
         get { return (bool)GetValue(ShowFrameOffsetScrubberProperty); }
         set { SetValue(ShowFrameOffsetScrubberProperty, value); }
      }
      public static readonly DependencyProperty ShowFrameOffsetScrubberProperty =
          DependencyProperty.Register(
              "ShowFrameOffsetScrubber", typeof(bool), typeof(ScrubberControl));

      /// <summary>
      /// Gets or sets the ScrubCompleteCommand property.  This dependency property 
      /// indicates the command that is invoked whenever to scrub operation is complete.
      /// </summary>
      public ICommand ScrubCompleteCommand
      {
         get { return (ICommand)GetValue(ScrubCompleteCommandProperty); }
         set { SetValue(ScrubCompleteCommandProperty, value); }
      }

      /// <summary>
      /// Identifies the ScrubCompleteCommand dependency property
      /// </summary>
      public static readonly DependencyProperty ScrubCompleteCommandProperty =
          DependencyProperty.Register(
              "ScrubCompleteCommand", typeof(ICommand), typeof(ScrubberControl));


      /// <summary>
      /// Gets or sets the FrameOffsetProperty.  This read only dependency property 
      /// holds indicates the offset of the frame line, at the scrubber
      /// </summary>
      public double FrameOffset
      {
         get { return (double)GetValue(FrameOffsetProperty); }
         private set { SetValue(FrameOffsetPropertyKey, value); }
      }

      /// <summary>
      /// Identifies the FrameOffset dependency property key
      /// </summary> 
      private static readonly DependencyPropertyKey FrameOffsetPropertyKey =
          DependencyProperty.RegisterReadOnly(
              "FrameOffset", typeof(double), typeof(ScrubberControl), new PropertyMetadata((double)0));

      /// <summary>
      /// Identifies the FrameOffset dependency property
      /// </summary>
      public static System.Windows.DependencyProperty FrameOffsetProperty = FrameOffsetPropertyKey.DependencyProperty;


      /// <summary>
      /// Gets or sets the HideWhenOutRange property.  This dependency property 
      /// indicates if the scrubberline should be hidden if outside the range.
      /// </summary>
      public bool HideWhenOutRange
      {
         get { return (bool)GetValue(HideWhenOutRangeProperty); }
         set { SetValue(HideWhenOutRangeProperty, value); }
      }

      /// <summary>
      /// Identifies the HideWhenOutRange dependency property
      /// </summary>
      public static readonly DependencyProperty HideWhenOutRangeProperty =
          DependencyProperty.Register(
              "HideWhenOutRange", typeof(bool), typeof(ScrubberControl), new PropertyMetadata(false));


      /// <summary>
      /// Gets or sets the RedLineVis property.  This read only dependency property 
      /// holds needed visibility for red scrub line.
      /// </summary>
      public Visibility RedLineVis
      {
         get { return (Visibility)GetValue(RedLineVisProperty); }
         set { SetValue(RedLineVisPropertyKey, value); }
      }

      /// <summary>
      /// Identifies the RedLineVis dependency property key
      /// </summary> 
      private static readonly DependencyPropertyKey RedLineVisPropertyKey =
          DependencyProperty.RegisterReadOnly(
              "RedLineVis", typeof(Visibility), typeof(ScrubberControl), new PropertyMetadata(Visibility.Visible));

      /// <summary>
      /// Identifies the RedLineVis dependency property
      /// </summary>
      public static readonly DependencyProperty RedLineVisProperty = RedLineVisPropertyKey.DependencyProperty;


      private static void OnHideScrubberChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
      {
         ScrubberControl sc = d as ScrubberControl;
         if (sc.IsVisible && (!sc.HideScrubber))
         {
            sc.Update();
         }
      }
      #endregion

      private void Update()
      {
         double xCoord = GetXFromTime(ScrubberTime);
         // The line is hidden before the range start regardless of settings; past the range end it
         // is hidden only when HideWhenOutRange is set.
         if ((ScrubberTime < RangeStart) || ((ScrubberTime > RangeEnd) && this.HideWhenOutRange))
         {
            RedLineVis = Visibility.Hidden;
         }
         else
         {
            RedLineVis = Visibility.Visible;
         }
         // The position and offset are left unchanged when the conversion gives an infinity.
         if (!double.IsInfinity(xCoord))
         {
            ScrubberMargin = new Thickness(xCoord, 0, 0, 0);
         }
         // Example: with a frame of 0.04 s, a 10 s span and a width of 1000 px, the offset is 4
         // px.
         double offset = FrameLength > 0.0 ? GetXFromTime(ScrubberTime + FrameLength) - xCoord : 0.0;
         if (!double.IsInfinity(offset))
         {
            FrameOffset = offset;
         }
      }

      /// <summary>
      /// Updates are skipped while the control is hidden and are brought up to date once it becomes
      /// visible.
      /// </summary>
      protected void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
      {
         if (IsVisible)
         {
            Update();
         }
      }

      protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
      {
         base.OnRenderSizeChanged(sizeInfo);
         Update();
      }

      protected override void OnScrubberTimeChanged()
      {
         base.OnScrubberTimeChanged();
         Update();
      }

      protected override void OnVisibleStartTimeChanged()
      {
         base.OnVisibleStartTimeChanged();
         Update();
      }

      protected override void OnVisibleTimespanChanged()
      {
         base.OnVisibleTimespanChanged();
         Update();
      }

      /// <summary>
      /// The completion command runs after every left-button release, including plain clicks.
      /// </summary>
      protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
      {
         base.OnMouseLeftButtonUp(e);
         if (ScrubCompleteCommand != null)
         {
            ScrubCompleteCommand.Execute(null);
         }
      }
   }
}
