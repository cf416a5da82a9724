/*
 * Builds the title toolbar view over a TitleToolbarModel and pauses playback when the user starts
 * working in it. Tunnelling preview handlers for left and right mouse presses and for key presses
 * all go to PauseIfPlaying. That method treats input inside the transport buttons differently from
 * input anywhere else. Two more handlers turn the titler's natural-position rendering on or off
 * while not playing. A style selector chooses menu styles by the item's exact type.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

using Braveren.AppFramework;
using Braveren.AppFramework.WPF;

using Braveren.TaltaNia;
using Braveren.NGStudio.EditorComponents.TitleEditorComponents;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
        public partial class TitleToolbarViewControl : UserControl
        {
            public TitleToolbarViewControl( AppFramework.WPF.IModel model )
            {
                // The model is set before InitializeComponent, so bindings in the markup see it as
                // soon as the view is built.
                DataContext = model;
                InitializeComponent();
                // Preview events tunnel down from this control, so the pause logic runs before
                // child controls handle the press.
                PreviewMouseLeftButtonDown += new MouseButtonEventHandler( OnPreviewMouse );
                PreviewMouseRightButtonDown += new MouseButtonEventHandler( OnPreviewMouse );
                PreviewKeyDown += new KeyEventHandler( OnPreviewKeyDown );
            }

            void OnPreviewKeyDown( object sender, KeyEventArgs e )
            {
                PauseIfPlaying( sender, e );
            }
            void OnPreviewMouse( object sender, MouseButtonEventArgs e )
            {
                PauseIfPlaying( sender, e );
            }
            /// <summary>
            /// Does nothing unless the data context is a TitleToolbarModel with an adapter and the
            /// model is playing. Input inside the transport buttons turns natural position off and
            /// keeps playing. Input anywhere else turns it on and pauses.
            /// </summary>
            void PauseIfPlaying( object sender, RoutedEventArgs e )
            {
                TitleToolbarModel modelToSync = DataContext as TitleToolbarModel;
                if ( modelToSync != null && modelToSync.Adapter != null )
                {
                    if ( modelToSync.IsPlaying )
                    {
                        // If the original source is not a FrameworkElement, the cast gives null
                        // and the walk returns false, so such input pauses playback.
                        if ( IsElementMyAncestor( e.OriginalSource as FrameworkElement, transportButtons ) )
                            modelToSync.Adapter.Titler.SetRenderNaturalPosition( false, true );
                        else
                        {
                            modelToSync.Adapter.Titler.SetRenderNaturalPosition( true, true );
                            modelToSync.Pause( );
                        }
                    }
                }
            }
            /// <summary>
            /// Walks up the visual tree one parent at a time and matches by reference. The starting
            /// element itself counts as a match, and reaching the root with no match returns false.
            /// </summary>
            bool IsElementMyAncestor( DependencyObject CurrentElement, object ElementToFind )
            {
                if ( CurrentElement == null )
                {
                    return false;
                }

                if ( CurrentElement == ElementToFind )
                {
                    return true;
                }

                return IsElementMyAncestor( VisualTreeHelper.GetParent( CurrentElement ), ElementToFind );
            }
            /// <summary>
            /// Only while not playing, turns natural-position rendering off if the titler reports
            /// it on; when it is already off, no call is made.
            /// </summary>
            void LeaveNaturalPosition( object sender, RoutedEventArgs e )
            {
                TitleToolbarModel modelToSync = DataContext as TitleToolbarModel;
                if ( modelToSync != null && modelToSync.Adapter != null )
                {
                    {
                        if ( !modelToSync.IsPlaying )
                        {
                            if ( modelToSync.Adapter != null )
                                if ( modelToSync.Adapter.Titler.GetRenderNaturalPosition( ) )
                                {
                                    modelToSync.Adapter.Titler.SetRenderNaturalPosition( false, true );
                                }
                        }
                    }
                }
            }
            /// <summary>
            /// Counterpart of LeaveNaturalPosition: while not playing, turns natural-position
            /// rendering on only if it is currently off.
            /// </summary>
            void SetNaturalPosition( object sender, RoutedEventArgs e )
            {
                TitleToolbarModel modelToSync = DataContext as TitleToolbarModel;
                if ( modelToSync != null && modelToSync.Adapter != null )
                {
                    {
                        if ( !modelToSync.IsPlaying )
                        {
                            if ( modelToSync.Adapter != null )
                                if ( ! modelToSync.Adapter.Titler.GetRenderNaturalPosition( ) )
                                {
                                    modelToSync.Adapter.Titler.SetRenderNaturalPosition( true, true );
                                }
                        }
                    }
                }
            }
        }
    public class AlignmentMenuStyleSelector : StyleSelector
    {
        public override Style SelectStyle( object item, DependencyObject container )
        {
            // Compares exact runtime types, so subclasses of MenuItem, Separator or Border get the
            // base selector's result instead of these application styles.
            Type itemType = item.GetType( );
            if ( itemType == typeof( MenuItem ) )
                return (Style)Application.Current.Resources["Skin02_MenuItemPath_Style"];
            if ( itemType == typeof( Separator ) )
                return (Style)Application.Current.Resources["Skin02_Separator_Style"];
            if ( itemType == typeof( Border ) )
                return (Style)Application.Current.Resources["Titler3x3MenuItem"];

            return base.SelectStyle( item, container );
        }
    }
}
