/*
 * Borderless, transparent dialog window, kept out of the taskbar, that plays optional storyboards
 * when it first activates and before it closes. Intro storyboards run once: the window storyboard
 * on the owner or main window, and the dialog storyboard on the lightbox itself. The first close
 * request is cancelled while the outro storyboards play. A counter of running outros drops in
 * their Completed handlers, and the one that reaches zero calls Close again, which then goes
 * through. Pressing the left mouse button drags the window unless IsDraggable is false.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.ComponentModel;

namespace LightboxNS
{
	public class Lightbox : Window
	{
		public static readonly DependencyProperty WindowIntroAnimationProperty = DependencyProperty.Register("WindowIntroAnimation", typeof( Storyboard ), typeof( Lightbox ) );
		public static readonly DependencyProperty WindowOutroAnimationProperty = DependencyProperty.Register("WindowOutroAnimation", typeof( Storyboard ), typeof( Lightbox ) );
		public static readonly DependencyProperty DialogIntroAnimationProperty = DependencyProperty.Register("DialogIntroAnimation", typeof( Storyboard ), typeof( Lightbox ) );
		public static readonly DependencyProperty DialogOutroAnimationProperty = DependencyProperty.Register("DialogOutroAnimation", typeof( Storyboard ), typeof( Lightbox ) );
		/// <summary>
		/// Defaults to true, so the window can be dragged unless a style or the caller turns this
		/// off.
		/// </summary>
		public static readonly DependencyProperty IsDraggableProperty = DependencyProperty.Register("IsDraggable", typeof( bool ), typeof( Lightbox ), new PropertyMetadata( true ));
		
		static Lightbox()
		{
			// Overriding these defaults in the static constructor makes every Lightbox
			// transparent, chrome-less and absent from the taskbar without setting them on each
			// instance.
			AllowsTransparencyProperty.OverrideMetadata( typeof( Lightbox ), new FrameworkPropertyMetadata( true ) );
			WindowStyleProperty.OverrideMetadata( typeof( Lightbox ), new FrameworkPropertyMetadata( WindowStyle.None ) );
			ShowInTaskbarProperty.OverrideMetadata( typeof( Lightbox ), new FrameworkPropertyMetadata( false ) );
		}
		
		public Lightbox()
		{
			// The owner is read at construction, so a Lightbox created while no main window exists
			// has no owner, and Host falls back to the main window later.
			Owner = Application.Current.MainWindow;
			WindowStartupLocation = WindowStartupLocation.CenterOwner;
		}
		
		public Storyboard WindowIntroAnimation
		{
			get { return ( Storyboard )GetValue( WindowIntroAnimationProperty ); }
			set { SetValue( WindowIntroAnimationProperty, value ); }
		}
		
		public Storyboard WindowOutroAnimation
		{
			get { return ( Storyboard )GetValue( WindowOutroAnimationProperty ); }
			set { SetValue( WindowOutroAnimationProperty, value ); }
		}
		
		public Storyboard DialogIntroAnimation
		{
			get { return ( Storyboard )GetValue( DialogIntroAnimationProperty ); }
			set { SetValue( DialogIntroAnimationProperty, value ); }
		}
		
		public Storyboard DialogOutroAnimation
		{
			get { return ( Storyboard )GetValue( DialogOutroAnimationProperty ); }
			set { SetValue( DialogOutroAnimationProperty, value ); }
		}
		
		public bool IsDraggable
		{
			get { return ( bool )GetValue( IsDraggableProperty ); }
			set { SetValue( IsDraggableProperty, value ); }
		}
		
		private bool hasBeenActivated;
		
		protected override void OnActivated( EventArgs e )
		{
			base.OnActivated( e );
			// Activation fires each time the window regains focus, and this flag limits the intro
			// storyboards to the first time.
			if ( !hasBeenActivated )
			{
				hasBeenActivated = true;
				Storyboard sb = WindowIntroAnimation;
				if ( sb != null )
				{
					sb.Begin( Host );
				}
				Storyboard sb2 = DialogIntroAnimation;
				if ( sb2 != null )
				{
					sb2.Begin( this );
				}
			}
		}
		
		protected override void OnMouseLeftButtonDown( MouseButtonEventArgs e )
		{
			base.OnMouseLeftButtonDown( e );
			if ( IsDraggable )
			{
				DragMove();
			}
		}
		
		private bool hasBeenClosed;
		private int storyboardWaitCount;
		
		protected override void OnClosing( CancelEventArgs e )
		{
			// On the second close request hasBeenClosed is already set, so closing proceeds
			// without being cancelled.
			if ( !hasBeenClosed )
			{
				e.Cancel = true;
				hasBeenClosed = true;
				Storyboard sb = WindowOutroAnimation;
				if ( sb != null )
				{
					Window win = Host;
					sb.Completed += HandleWindowCloseAnimationCompleted;
					sb.Begin( win );
					++storyboardWaitCount;
				}
				Storyboard sb2 = DialogOutroAnimation;
				if ( sb2 != null )
				{
					sb2.Completed += HandleDialogCloseAnimationCompleted;
					sb2.Begin( this );
					++storyboardWaitCount;
				}
				// With no outro storyboards set, the first close request is allowed through at
				// once.
				if ( storyboardWaitCount == 0 )
				{
					e.Cancel = false;
				}
			}
			base.OnClosing( e );
		}
		
		private void HandleWindowCloseAnimationCompleted( object sender, EventArgs e )
		{
			// The handler is detached before counting so the storyboard does not call back into
			// this window again.
			WindowOutroAnimation.Completed -= HandleWindowCloseAnimationCompleted;
			// Example: with both outros set the count is 2; the first completion drops it to 1,
			// and the second drops it to 0 and calls Close, which now goes through.
			--storyboardWaitCount;
			if ( storyboardWaitCount == 0 )
				Close();
		}
		
		private void HandleDialogCloseAnimationCompleted( object sender, EventArgs e )
		{
			DialogOutroAnimation.Completed -= HandleDialogCloseAnimationCompleted;
			--storyboardWaitCount;
			if ( storyboardWaitCount == 0 )
				Close();
		}
		
		/// <summary>
		/// Target for the window storyboards: the owner, or the application main window when there
		/// is no owner.
		/// </summary>
		private Window Host
		{
			get { return ( Owner != null ) ? Owner : Application.Current.MainWindow; }
		}
	}
}
