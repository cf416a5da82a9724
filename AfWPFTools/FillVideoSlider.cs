/*
 * Implements a horizontal value slider whose thumb position and value track each other, changed
 * either by clicking a point or by dragging with an acceleration curve. Value is clamped to
 * Minimum..Maximum on every set, and every change moves the read-only ThumbPosX through
 * UpdateSliderThumbPosition, which the template is expected to bind to. Mouse handlers attached in
 * OnApplyTemplate capture the mouse on press. Moves while captured add an accelerated delta to
 * Value, and a release at the press point jumps to the clicked X. IsSliding is true only between
 * the first captured move and the release.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    [TemplatePart( Name = "PART_FillVideoSliderCanvas", Type = typeof( Canvas ) )]
    [TemplatePart( Name = "PART_FillVideoSliderThumb", Type = typeof( FrameworkElement ) )]
    public class FillVideoSlider : Control
    {
        #region Properties

        public double Minimum
        {
            get { return (double)GetValue( MinimumProperty ); }
            set { SetValue( MinimumProperty, value ); }
        }
        /// <summary>
        /// Minimum and Maximum have no change callbacks, so changing them neither re-clamps Value
        /// nor moves the thumb until Value or the size changes.
        /// </summary>
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof( double ), typeof( FillVideoSlider ), new FrameworkPropertyMetadata( (double)0 ) );
        
        public double Maximum
        {
            get { return (double)GetValue( MaximumProperty ); }
            set { SetValue( MaximumProperty, value ); }
        }
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof( double ), typeof( FillVideoSlider ), new FrameworkPropertyMetadata( (double)100 ) );
        
        public double Value
        {
            get { return (double)GetValue( ValueProperty ); }
            set { SetValue( ValueProperty, value ); }
        }
        /// <summary>
        /// Every accepted change, after clamping, runs OnValuePropertyChanged to move the thumb.
        /// </summary>
        public static readonly DependencyProperty ValueProperty
            = DependencyProperty.Register( "Value", typeof( double ), typeof( FillVideoSlider ),
                                           new FrameworkPropertyMetadata( (double)0, OnValuePropertyChanged, OnValuePropertyCoerce ) );

        private static void OnValuePropertyChanged( DependencyObject d, DependencyPropertyChangedEventArgs e )
        {
            FillVideoSlider sldr = d as FillVideoSlider;
            if ( sldr == null )
                return;
            var newValue = (double)e.NewValue;
            sldr.UpdateSliderThumbPosition( newValue );
        }

        /// <summary>
        /// Clamps to Minimum..Maximum. With 0..100, 120 becomes 100 and -5 becomes 0. If Minimum
        /// exceeds Maximum, the result is always Maximum because the Min step runs last.
        /// </summary>
        private static object OnValuePropertyCoerce( DependencyObject d, object value )
        {
            var target = ( FillVideoSlider )d;
            var newValue = ( double )value;

            double minimum = target.Minimum;
            double maximum = target.Maximum;

            double coercedValue = 0f;

            coercedValue = Math.Max( minimum, newValue );
            coercedValue = Math.Min( maximum, coercedValue );            

            return coercedValue;
        }

        //
        // events
        //

        public event RoutedEventHandler ValueChanged
        {
            add { AddHandler( ValueChangedEvent, value ); }
            remove { RemoveHandler( ValueChangedEvent, value ); }
        }
        /// <summary>DependencyProperty for the <see cref="E:ValueChanged"/> event.</summary>
        public static readonly RoutedEvent ValueChangedEvent
            = EventManager.RegisterRoutedEvent( "ValueChanged", RoutingStrategy.Bubble, typeof( RoutedEventHandler ), typeof( FillVideoSlider ) );
        /// <summary>
        /// Raised explicitly by the mouse handlers and UpdateSliderValue, not by the property
        /// callback, so setting Value from code raises no ValueChanged.
        /// </summary>
        private void FireValueChangedEvent()
        {
            RaiseEvent( new RoutedEventArgs( ValueChangedEvent ) );
        }

        //
        // additional properties and events for our needs
        //

        private static readonly DependencyPropertyKey IsSlidingPropertyKey = DependencyProperty.RegisterReadOnly("IsSliding",
            typeof( bool ), typeof( FillVideoSlider ), new FrameworkPropertyMetadata(false));

        /// <summary>DependencyProperty representing whether the value is being modified by sliding the thumb around.</summary>
        public static readonly DependencyProperty IsSlidingProperty = IsSlidingPropertyKey.DependencyProperty;

        /// <summary>Gets a value indicating whether the value is being modified by sliding the thumb around.</summary>
        /// <remarks>Value of <see cref="IsSliding"/> is only <c>true</c> when user slides around using mouse.  By default the value is false.</remarks>
        public bool IsSliding
        {
            get { return (bool)GetValue( IsSlidingProperty ); }
        }

        /// <summary>Sets the <see cref="IsSliding"/> property.  This method is protected since this property is only supposed to change from within this class.</summary>
        protected void SetIsSliding( bool value )
        {
            SetValue( IsSlidingPropertyKey, value );
        }

        /// <summary>
        /// Pixel offset of the thumb's left edge, measured from 0 to SliderWidth.
        /// </summary>
        private static readonly DependencyPropertyKey ThumbPosXPropertyKey = DependencyProperty.RegisterReadOnly("ThumbPosX",
            typeof( double ), typeof( FillVideoSlider ), new FrameworkPropertyMetadata((double)0));

        /// <summary>DependencyProperty representing the slider's thumb position in X</summary>
        public static readonly DependencyProperty ThumbPosXProperty = ThumbPosXPropertyKey.DependencyProperty;

        /// <summary>Gets thumb position in X</summary>
        public double ThumbPosX
        {
            get { return (double)GetValue( ThumbPosXProperty ); }
        }

        /// <summary>Sets the <see cref="ThumbPosX"/> property.  This method is protected since this property is only supposed to change from within this class.</summary>
        protected void SetThumbPosX( double value )
        {
            SetValue( ThumbPosXPropertyKey, value );
        }

        #endregion

        #region Override Methods

        /// <summary>
        /// Template parts are looked up by name, and a missing part leaves its field null.
        /// SliderThumbSize treats a missing thumb as zero width. The mouse and size handlers are
        /// attached to the control itself, not to a template part.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _sliderCanvas = Template.FindName( "PART_FillVideoSliderCanvas", this ) as Canvas;
            _sliderThumb = Template.FindName( "PART_FillVideoSliderThumb", this ) as FrameworkElement;

            this.MouseLeftButtonDown += new MouseButtonEventHandler( OnFillVideoSlider_MouseLeftButtonDown );
            this.MouseMove += new MouseEventHandler( OnFillVideoSlider_MouseMove );
            this.MouseLeftButtonUp += new MouseButtonEventHandler( OnFillVideoSlider_MouseLeftButtonUp );
            this.SizeChanged += new SizeChangedEventHandler( OnFillVideoSlider_SizeChanged );

            this.Cursor = System.Windows.Input.Cursors.SizeWE;
        }

        /// <summary>
        /// A width change changes SliderWidth, so the thumb position is recomputed for the current
        /// Value.
        /// </summary>
        private void OnFillVideoSlider_SizeChanged( object sender, SizeChangedEventArgs e )
        {
            UpdateSliderThumbPosition( this.Value );
        }

        /// <summary>
        /// Both stored points start at the press point. _lastMousePos is advanced by each move,
        /// while _mouseDownStartPos stays fixed for the click test on release.
        /// </summary>
        private void OnFillVideoSlider_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            _mouseDownStartPos = e.GetPosition( this );
            _lastMousePos = _mouseDownStartPos;
            SetIsSliding( false );
            this.CaptureMouse();
        }

        private void OnFillVideoSlider_MouseMove( object sender, MouseEventArgs e )
        {
            // Moves count only while this control holds the capture taken on press, so plain
            // hovering changes nothing.
            if ( this.IsMouseCaptured )
            {
                Point curMousePos = e.GetPosition( this );
                SetIsSliding( true );
                double range = Maximum - Minimum;
                // Rightward and upward motion both increase the value. Example: 3 px right and 2
                // px up since the last event gives 5, and 3 px right and 3 px down gives 0.
                double drag_pixel = ( curMousePos.X - _lastMousePos.X ) + ( _lastMousePos.Y - curMousePos.Y );
                double drag_value = DragDistanceCompute( drag_pixel, range, SliderWidth );
                _lastMousePos = curMousePos;

                var oldVal = Value;
                // The setter clamps the sum, so at a limit the value may not change; ValueChanged
                // fires only when the clamped value differs from the old one.
                Value += drag_value;
                if ( oldVal != Value )
                {
                    FireValueChangedEvent();
                }
            }
        }

        private void OnFillVideoSlider_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
        {
            SetIsSliding( false );
            if ( this.IsMouseCaptured )
            {
                Point endPoint = e.GetPosition( this );
                // _mouseDownStartPos is set only on press, so a release away from the press point
                // counts as a drag. Only a release at the press point jumps to the clicked X.
                double drag_pixel = ( endPoint.X - _mouseDownStartPos.X ) + ( _mouseDownStartPos.Y - endPoint.Y );
                if ( drag_pixel == 0 )
                {
                    // directly move to new location
                    UpdateSliderValue( endPoint.X );
                }
                else
                {
                    // After a drag, one more ValueChanged marks the end of the gesture, even if
                    // the value did not change on the last move.
                    FireValueChangedEvent();
                }
                this.ReleaseMouseCapture();
            }
        }

        private void UpdateSliderThumbPosition( double val )
        {
            if ( ( Maximum - Minimum ) == 0 )
            {
                SetThumbPosX( 0 );
                return;
            }

            // Example: range 0..100, Value 25 and SliderWidth 200 give ThumbPosX 50. A zero range
            // puts the thumb at 0 instead of dividing by zero.
            double pos = ( ( val - Minimum ) / ( Maximum - Minimum ) ) * SliderWidth;
            SetThumbPosX( pos );
        }

        private void UpdateSliderValue( double thumbPosX )
        {
            // With no usable width or range the value is set to 0, which clamping then moves into
            // Minimum..Maximum, and no ValueChanged is raised.
            if ( SliderWidth == 0 || ( Maximum - Minimum ) == 0 )
            {
                Value = 0;
                return;
            }

            // Maps a pixel X linearly onto the range: with 0..100 and width 200, X 50 gives 25. X
            // is not limited first, so a click past the end relies on clamping to stop at Maximum.
            double val = thumbPosX / SliderWidth;
            Value = Minimum + ( Maximum - Minimum ) * val;
            FireValueChangedEvent();
        }        

        #endregion

        #region Misc

        /// <summary>
        /// Turns a pixel delta into a value delta that grows faster than linearly. The sign is
        /// split off, the magnitude is mapped, and the sign is put back. threshold is half the
        /// width passed in, and T, Vs and Ve shape the curve, with Ve equal to the whole range.
        /// </summary>
        private double DragDistanceCompute( double drag_pixel, double range, double wnd_boundary_width )
        {
            int sign = ( drag_pixel >= 0 ) ? 1 : -1;
            drag_pixel = Math.Abs( drag_pixel );

            double threshold = wnd_boundary_width / 2;          

            //
            // tuning constants
            //      
            double T = threshold / 4;  // slow down ratio
            double Vs = 30;     // starting speed 
            double Ve = range;       // ending speed

            // adjustment for small range
            if ( range < Vs )
            {
                // Ranges below the starting speed of 30 use half the threshold for T and half the
                // range for Vs. Example: range 10 gives Vs 5 and Ve 10.
                T = threshold / 2;
                Ve = range; // this value will influece slope when compute idr_0 (sturating speed)
                Vs = Ve / 2;    // avoid negative initial speed drag interval too small
            }

            double distance_idr = 0;
            // A single move of half the slider width or more changes the value by the whole range.
            // Example: width 200 gives a 100 px threshold, so a 100 px jump adds or subtracts the
            // full range, and clamping then stops it at a limit.
            if ( drag_pixel >= threshold )
            {
                distance_idr = Ve;
            }
            else
            {
                // idr integration distance formulation
                double a3 = ( Vs ) / ( T - ( 1.0 / ( threshold * threshold * threshold * threshold ) ) )
                            - ( ( Ve ) / ( T * Math.Pow( threshold, 6 ) - threshold ) );
                double a0 = ( Ve ) / ( Math.Pow( threshold, 5 ) ) - ( Vs ) / ( T * Math.Pow( threshold, 4 ) - 1 )
                            - ( Ve ) / ( T * Math.Pow( threshold, 9 ) - ( Math.Pow( threshold, 5 ) ) );

                // Below the threshold, the delta is a linear term plus a fifth-power term in the
                // pixel magnitude, so larger moves gain value much faster.
                distance_idr = ( a3 * drag_pixel ) + ( a0 * Math.Pow( drag_pixel, 5 ) );
            }

            


            // Restores the direction taken from the signed pixel delta.
            distance_idr *= sign;


            return distance_idr;
        }

        private double SliderThumbSize
        {
            get
            {
                if ( _sliderThumb == null )
                    return 0; // default value if thumb not yet initialized
                else
                    return _sliderThumb.ActualWidth;
            }
        }

        /// <summary>
        /// Thumb width is taken out, so a thumb at SliderWidth has its right edge at the control's
        /// edge. Example: ActualWidth 220 with a 20 px thumb gives 200.
        /// </summary>
        private double SliderWidth
        {
            get
            {
                // NOTE: actual slider width minus thumb width
                return this.ActualWidth - SliderThumbSize;
            }
        }

        private Canvas _sliderCanvas;
        private FrameworkElement _sliderThumb;

        /// <summary>
        /// The press point, used on release to tell a click from a drag, and the previous move
        /// point, used to compute incremental deltas while dragging.
        /// </summary>
        private Point _mouseDownStartPos;
        private Point _lastMousePos;
        #endregion
    }
}
