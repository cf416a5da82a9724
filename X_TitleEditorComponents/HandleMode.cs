/*
 * Drags handles of title objects and nudges selected objects with the arrow keys, all by building
 * titler commands and sending them through the mode manager's command sequence. On press it
 * records which handle was grabbed and where the press happened. When implicit selection is on, it
 * may also select the object under the pointer first. Each move while pressed sends an
 * asynchronous simulated adjust command, and each one that completes requests a seek. Release
 * sends one synchronous, non-simulated adjust command, but only if the pointer moved from the
 * press point. This class keeps its own press flag, separate from the one in BaseMode, and both
 * are updated in the handlers.
 */
using System;
using System.Windows.Input;
using AppFramework = Braveren.AppFramework;

using System.Windows;
using AppFrameworkWPF = Braveren.AppFramework.WPF;

using Braveren.NGStudio;
using Braveren.NGStudio.Api;

using CommonTypes = Braveren.TaltaNia;
using DebugSupport = Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    /// <summary>
    ///     Mode for changing a handle value, can apply implicit selection for mouse down
    /// </summary>
    public class HandleMode : BaseMode, IHandleMode
    {
        /// <summary>
        ///     CTOR
        /// </summary>
        /// <param name="ModeManger"></param>
        /// <param name="ImplicitMove">move to select object under mouse down</param>
        /// <param name="altAdjustMode"></param>
        public HandleMode( IModeManger ModeManger, bool ImplicitMove, bool altAdjustMode, Point MousePoint, int ID, CommonTypes.MouseFeedbackTypes MouseFeedBackType )
            : base( ModeManger, MousePoint, ID, MouseFeedBackType )
        {
            _implicitMove = ImplicitMove;
            _altAdjustMode = altAdjustMode;
        }
        /// <summary>
        /// Set from the constructor. When true, pressing on an object that is not selected, or
        /// pressing with Ctrl or Shift held, selects or toggles the object under the pointer.
        /// </summary>
        private bool _implicitMove;  // flag for selecting the object under the mouse if not selected

        /// <summary>
        /// used to determine if delta has changed since the mouse down
        /// </summary>
        private Vector _origMousePoint;
        /// <summary>
        /// Separate from BaseMode's private flag. It is set only after OnMouseDown gets past its
        /// manager and adapter check, so without an adapter, moves and releases do nothing.
        /// </summary>
        private bool _isMouseDown = false;

        /// <summary>
        /// Passed unchanged as AltMode on every adjust command this mode builds.
        /// </summary>
        private bool _altAdjustMode;
        
        public override void OnMouseDown( Point MousePoint, int ClickCount )
        {
            base.OnMouseDown( MousePoint, ClickCount );

            if ( ModeManager == null || ModeManager.Adapter == null ) return;

            CommonTypes.MouseFeedbackTypes mouseFeedBack =
                ModeManager.Adapter.Titler.GetMouseFeedbackType( MousePoint.X, MousePoint.Y, 0.0, 0.0 );

            // The handle is fixed at press time, so later moves keep adjusting the same handle
            // even after the pointer leaves it.
            _mouseDownHandleType = ConvertMouseFeedToHandleType( mouseFeedBack );

            _isMouseDown = true;
            _origMousePoint = new Vector( MousePoint.X, MousePoint.Y );

            if ( _implicitMove )
            {
                // Equality means only Ctrl alone or Shift alone counts as a toggle; pressing Ctrl
                // and Shift together is treated as a plain click.
                bool toggle = Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift;
                int mousePick = ModeManager.Adapter.Titler.GetObject(MousePoint.X, MousePoint.Y);
                bool isObjectSelected = ModeManager.Adapter.Titler.IsObjectSelected( mousePick );

                // A plain click on an already selected object keeps the current selection, so a
                // multi-selection can be dragged as a group.
                if ( ! toggle && isObjectSelected )
                    return;

                if ( mousePick == -1 )
                    return;

                // Selection is a zero-size region at the press point, so only the object under the
                // pointer is hit. Toggle adds or removes it instead of replacing the selection.
                var selectRegionCommand = ModeManager.CreateTitleCommand<CommonTypes.ISelectRegionTitleCommand>( );
                if ( selectRegionCommand == null )
                    return;

                selectRegionCommand.Left = MousePoint.X;
                selectRegionCommand.Top = MousePoint.Y;
                selectRegionCommand.Width = 0;
                selectRegionCommand.Height = 0;
                selectRegionCommand.Toggle = false;

                if ( toggle )
                    selectRegionCommand.Toggle = true;

                ModeManager.CommandSequence.Execute( selectRegionCommand );
            }
        }

        /// <summary>
        /// Object, Handle_Move and Input all map to a move. Multiple, the box-selection feedback,
        /// has no case here, so it is logged and becomes HandleTypeToBeDetected.
        /// </summary>
        private CommonTypes.HandleTypes ConvertMouseFeedToHandleType( CommonTypes.MouseFeedbackTypes MouseFeedBack )
        {
            CommonTypes.HandleTypes handleType = CommonTypes.HandleTypes.HandleTypeToBeDetected;
            switch ( MouseFeedBack )
            {
                case CommonTypes.MouseFeedbackTypes.Object:
                case CommonTypes.MouseFeedbackTypes.Handle_Move:
                case CommonTypes.MouseFeedbackTypes.Input:
                    handleType = CommonTypes.HandleTypes.HandleTypeMove;
                    break;
                case CommonTypes.MouseFeedbackTypes.None:
                    handleType = CommonTypes.HandleTypes.HandleTypeNone;
                    break;
                case CommonTypes.MouseFeedbackTypes.Handle_Rotate:
                    handleType = CommonTypes.HandleTypes.HandleTypeRotate;
                    break;
                case CommonTypes.MouseFeedbackTypes.Handle_ScaleLB:
                    handleType = CommonTypes.HandleTypes.HandleTypeResizebottomLeft;
                    break;
                case CommonTypes.MouseFeedbackTypes.Handle_ScaleRT:
                    handleType = CommonTypes.HandleTypes.HandleTypeResizeTopRight;
                    break;
                case CommonTypes.MouseFeedbackTypes.Handle_ScaleLT:
                    handleType = CommonTypes.HandleTypes.HandleTypeResizeTopLeft;
                    break;
                case CommonTypes.MouseFeedbackTypes.Handle_ScaleRB:
                    handleType = CommonTypes.HandleTypes.HandleTypeResizeBottomRight;
                    break;
                case CommonTypes.MouseFeedbackTypes.Handle_ScaleRC:
                    handleType = CommonTypes.HandleTypes.HandleTypeVertResizeMiddleRight;
                    break;
                case CommonTypes.MouseFeedbackTypes.Handle_ScaleCB:
                    handleType = CommonTypes.HandleTypes.HandleTypeHorzResizeMiddleBottom;
                    break;
                case CommonTypes.MouseFeedbackTypes.Handle_ScaleCT:
                    handleType = CommonTypes.HandleTypes.HandleTypeHorzResizeMiddleTop;
                    break;
                case CommonTypes.MouseFeedbackTypes.Handle_ScaleLC:
                    handleType = CommonTypes.HandleTypes.HandleTypeVertResizeMiddleLeft;
                    break;
                case CommonTypes.MouseFeedbackTypes.Handle_ScaleCC:
                    handleType = CommonTypes.HandleTypes.HandleTypeVertResizeElement;
                    break;
                default:
                    string msg = "unexpected handle type received: " + MouseFeedBack.ToString( );
                    DebugSupport.ResDebug.wPrintf( RD.User, RD.Error, msg + "\n" );
                    handleType = CommonTypes.HandleTypes.HandleTypeToBeDetected;
                    break;
            }
            return handleType;
        }

        private CommonTypes.HandleTypes _mouseDownHandleType;

        public override void OnMouseMove( Point MousePoint )
        {
            // The base class leaves the cursor unchanged here because its own press flag is still
            // set.
            base.OnMouseMove( MousePoint );

            if ( ! _isMouseDown ) return;

            var adjustCommandMove = ModeManager.CreateTitleCommand<CommonTypes.IAdjustObjectTitleCommand>();

            if ( adjustCommandMove == null ) return;

            // Simulate marks these as live preview steps. Each carries the pointer's absolute
            // position rather than a delta, and Shift counts only when it is the sole modifier
            // held.
            adjustCommandMove.Simulate = true;
            adjustCommandMove.HandleType = _mouseDownHandleType;
            adjustCommandMove.CurrentX = MousePoint.X;
            adjustCommandMove.CurrentY = MousePoint.Y;
            adjustCommandMove.Shift = ( Keyboard.Modifiers == ModifierKeys.Shift );
            adjustCommandMove.AltMode = _altAdjustMode;
            // Runs asynchronously so dragging does not wait on the titler; each completed step
            // triggers a seek in OnAdjustCmdDone.
            ModeManager.CommandSequence.ExecuteAsync( adjustCommandMove, OnAdjustCmdDone, null );
        }
        private void OnAdjustCmdDone( IAsyncResult ar )
        {
            ModeManager.Adapter.Titler.RequestSeek();
        }

        public override void OnMouseUp( Point MousePoint )
        {
            base.OnMouseUp( MousePoint ); 
            if ( ! _isMouseDown ) return;

            _isMouseDown = false;

            // Subtracting the press point gives the drag distance. A press and release at the same
            // spot, for example (40,25) to (40,25), gives (0,0), so no command is issued and a
            // simple click changes nothing.
            Point pt = MousePoint - _origMousePoint;
            if (pt.X == 0 && pt.Y == 0) return;

            // The final adjust uses the same fields as the preview steps but leaves Simulate
            // unset, and runs synchronously through the command sequence.
            var adjustCommandMove = ModeManager.CreateTitleCommand<CommonTypes.IAdjustObjectTitleCommand>();

            if ( adjustCommandMove == null ) return;

            adjustCommandMove.HandleType = _mouseDownHandleType;
            adjustCommandMove.CurrentX = MousePoint.X;
            adjustCommandMove.CurrentY = MousePoint.Y;
            adjustCommandMove.Shift = ( Keyboard.Modifiers == ModifierKeys.Shift );
            adjustCommandMove.AltMode = _altAdjustMode;
            ModeManager.CommandSequence.Execute( adjustCommandMove );
        }

        public override void OnKeyDown( Key Key, Key SystemKey, ModifierKeys Modifiers )
        {
            if ( ModeManager == null || ModeManager.Adapter == null )
                return;

            // Arrow keys act only when at least one object is selected; any other key leaves dir
            // null and is ignored.
            if ( ModeManager.Adapter.Titler.GetSelectedObjectCount( ) == 0 ) return; 

        
            CommonTypes.MoveDirection? dir = null;

            if (Key== Key.Up )
            {
                dir = CommonTypes.MoveDirection.Up;
            }
            else if (Key== Key.Down )
            {
                dir = CommonTypes.MoveDirection.Down;
            }
            else if (Key== Key.Left )
            {
                dir = CommonTypes.MoveDirection.Left;
            }
            else if (Key== Key.Right )
            {
                dir = CommonTypes.MoveDirection.Right;
            }

            if ( dir != null )
            {

                var moveCommand = ModeManager.CreateTitleCommand<CommonTypes.IMoveObjectTitleCommand>();
                if ( moveCommand == null ) return;

                moveCommand.Direction = dir.Value;
                ModeManager.CommandSequence.Execute( moveCommand );
            }
        }

        public override void Exit( )
        {
            base.Exit( );
        }
    }
}
