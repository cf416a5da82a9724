/*
 * Gives the title editor's interaction modes their shared behaviour: choosing the mouse cursor
 * from what the titler reports under the pointer, and tracking whether a button is held. The
 * constructor and OnMouseDown set the cursor right away. OnMouseMove updates it only while no
 * button is down, so the cursor picked at press time stays fixed for the whole drag until
 * OnMouseUp. SetCursor asks the mode manager's adapter titler for a feedback type at the point.
 * For resize handles it also asks for the object's rotation quadrant, so the arrow cursor follows
 * the object's rotation.
 */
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
    /// Derived modes must supply key handling and may extend the mouse handlers, calling the base
    /// versions so the press flag and cursor stay in step.
    /// </summary>
    public abstract class BaseMode : IMode
    {
        protected IModeManger ModeManager
        {
            get { return _modeManager; }
        }
        /// <summary>
        /// Set only in the constructor and may be null; SetCursor checks for null before using it.
        /// </summary>
        private IModeManger _modeManager;
        private int _id;
        public int ID
        {
            get { return _id; }
        }

        /// <summary>
        /// Stored from the constructor and only exposed; nothing in this class reads it.
        /// </summary>
        private CommonTypes.MouseFeedbackTypes _feedBackType;
        public CommonTypes.MouseFeedbackTypes MouseFeedBackType
        {
            get { return _feedBackType; }
        }

        /// <summary>
        /// True from OnMouseDown until OnMouseUp; it stops OnMouseMove from changing the cursor
        /// during a drag. Derived classes cannot see it.
        /// </summary>
        private bool _isMouseDown = false;

        public abstract void OnKeyDown( Key Key, Key SystemKey, ModifierKeys Modifiers );

        /// <summary>
        /// SetCursor runs before the ID and feedback type are stored, but it only needs the mode
        /// manager, which is assigned first.
        /// </summary>
        public BaseMode( IModeManger ModeManager, Point MousePoint, int ID, CommonTypes.MouseFeedbackTypes MouseFeedBackType )
        {
            _modeManager = ModeManager;
            SetCursor( MousePoint );

            _id = ID;
            _feedBackType = MouseFeedBackType;
        }

        public virtual void OnMouseDown( Point MousePoint, int ClickCount )
        {
            _isMouseDown = true;
            SetCursor( MousePoint );
        }
        public virtual void OnMouseMove( Point MousePoint )
        {
            // While a button is held, the cursor chosen at press time is kept even if the pointer
            // leaves the handle.
            if ( _isMouseDown )
                return;

            SetCursor( MousePoint );
        }

        /// <summary>
        /// Returns early with the cursor unchanged when there is no manager or adapter. It also
        /// leaves the cursor unchanged when a handle case finds no object under the point, or when
        /// the feedback type is not handled.
        /// </summary>
        private void SetCursor( Point MousePoint )
        {
            if ( ModeManager == null || ModeManager.Adapter == null )
                return;

            CommonTypes.MouseFeedbackTypes mouseFeedBack =
            ModeManager.Adapter.Titler.GetMouseFeedbackType( MousePoint.X, MousePoint.Y, 0.0, 0.0 );

            switch ( mouseFeedBack )
            {
                case CommonTypes.MouseFeedbackTypes.None: // The default mode is entity selection
                    {
                        ModeManager.Cursor = Cursors.Arrow;
                        break;
                    }
                case CommonTypes.MouseFeedbackTypes.Object: // The mouse is over an unselected object, so if the user click the object will be selected
                case  CommonTypes.MouseFeedbackTypes.Handle_Move:
                    {
                        ModeManager.Cursor = Cursors.SizeAll;
                        break;
                    }
                case CommonTypes.MouseFeedbackTypes.Handle_Rotate: // The mouse is over a handle to rotate a selected object
                    {
                        // Uses the application-level rotate cursor resource when it exists, read
                        // as a CursorHelper, and falls back to the hand cursor otherwise.
                        if ( Application.Current.Resources.Contains( "TitlePlayerRotateCursor" ) )
                        {
                            ModeManager.Cursor =
                                ( Application.Current.FindResource( "TitlePlayerRotateCursor" ) as Braveren.AppFramework.WPF.CursorHelper ).Cursor;

                        }
                        else
                        {
                            ModeManager.Cursor = Cursors.Hand;
                        }
                        break;
                    }
                case CommonTypes.MouseFeedbackTypes.Handle_ScaleLB: // The mouse is over the bottom left handle to resize a selection
                case CommonTypes.MouseFeedbackTypes.Handle_ScaleRT: // The mouse is over the top right handle to resize a selection
                    {
                        // A point that hits no object returns -1; the method then returns and the
                        // previous cursor stays.
                        int objectIndex = _modeManager.Adapter.Titler.GetObject( MousePoint.X, MousePoint.Y );
                        if ( objectIndex == -1 ) return;
                        int quadrant = _modeManager.Adapter.Titler.GetObjectRotationQuadrant( objectIndex );
                        // All four handle groups step through the same cycle, NESW, NS, NWSE, WE,
                        // one step per quadrant, and differ only in where they start. Corner
                        // handles LB/RT start at NESW, so quadrant 2 gives NWSE. Any value outside
                        // 1 to 3 is treated as quadrant 0.
                        switch ( quadrant )
                        {
                            case 0: default: {	this.ModeManager.Cursor = Cursors.SizeNESW;	break;	}
                            case 1: {	this.ModeManager.Cursor = Cursors.SizeNS;	break;	}
                            case 2: {	this.ModeManager.Cursor = Cursors.SizeNWSE;	break;	}
                            case 3: {	this.ModeManager.Cursor = Cursors.SizeWE;	break;	}
                        }

                        break;
                    }
                case CommonTypes.MouseFeedbackTypes.Handle_ScaleLT: // The mouse is over the top left handle to resize a selection
                case CommonTypes.MouseFeedbackTypes.Handle_ScaleRB: // The mouse is over the bottom right handle to resize a selection
                    {
                        int objectIndex = _modeManager.Adapter.Titler.GetObject( MousePoint.X, MousePoint.Y );
                        if ( objectIndex == -1 ) return;
                        int quadrant = _modeManager.Adapter.Titler.GetObjectRotationQuadrant( objectIndex );

                        // Opposite corners from the block above, so the cycle starts at NWSE:
                        // quadrant 1 gives WE and quadrant 3 gives NS.
                        switch ( quadrant )
                        {
                            case 0: default: {	this.ModeManager.Cursor = Cursors.SizeNWSE;	break;	}
                            case 1: {	this.ModeManager.Cursor = Cursors.SizeWE;	break;	}
                            case 2: {	this.ModeManager.Cursor = Cursors.SizeNESW;	break;	}
                            case 3: {	this.ModeManager.Cursor = Cursors.SizeNS;	break;	}
                        }
                        break;
                    }
                case CommonTypes.MouseFeedbackTypes.Handle_ScaleRC: // The mouse is over the middle right handle to resize a selection
                case CommonTypes.MouseFeedbackTypes.Handle_ScaleLC: // The mouse is over the middle left handle to resize a selection
                    {
                        int objectIndex = _modeManager.Adapter.Titler.GetObject( MousePoint.X, MousePoint.Y );
                        if ( objectIndex == -1 ) return;
                        int quadrant = _modeManager.Adapter.Titler.GetObjectRotationQuadrant( objectIndex );

                        // Side handles start the cycle at WE, so a middle-right handle on an
                        // object in quadrant 1 shows SizeNESW.
                        switch ( quadrant )
                        {
                            case 0: default: {	this.ModeManager.Cursor = Cursors.SizeWE;	break;	}
                            case 1: {	this.ModeManager.Cursor = Cursors.SizeNESW;	break;	}
                            case 2: {	this.ModeManager.Cursor = Cursors.SizeNS;	break;	}
                            case 3: {	this.ModeManager.Cursor = Cursors.SizeNWSE;	break;	}
                        }
                        break;
                    }
                case CommonTypes.MouseFeedbackTypes.Handle_ScaleCB: // The mouse is over the middle bottom handle to resize a selection
                case CommonTypes.MouseFeedbackTypes.Handle_ScaleCT: // The mouse is over the middle top handle to resize a selection
                    {
                        int objectIndex = _modeManager.Adapter.Titler.GetObject( MousePoint.X, MousePoint.Y );
                        if ( objectIndex == -1 ) return;
                        int quadrant = _modeManager.Adapter.Titler.GetObjectRotationQuadrant( objectIndex );

                        // Top and bottom handles start the cycle at NS, so quadrant 2 gives the
                        // horizontal SizeWE arrow.
                        switch ( quadrant )
                        {
                            case 0: default: {	this.ModeManager.Cursor = Cursors.SizeNS;	break;	}
                            case 1: {	this.ModeManager.Cursor = Cursors.SizeNWSE;	break;	}
                            case 2: {	this.ModeManager.Cursor = Cursors.SizeWE;	break;	}
                            case 3: {	this.ModeManager.Cursor = Cursors.SizeNESW;	break;	}
                        }
                        break;
                    }
                case CommonTypes.MouseFeedbackTypes.Handle_ScaleCC:
                    {
                        ModeManager.Cursor = System.Windows.Input.Cursors.Hand;
                        break;
                    }
                case CommonTypes.MouseFeedbackTypes.Multiple: // Box Selection
                    {
                        ModeManager.Cursor = Cursors.Cross;
                        break;
                    }

                case CommonTypes.MouseFeedbackTypes.Input: // Text box click start
                    {
                        // The cursor depends on what kind of object is under the point: a text
                        // object gets the I-beam and a shape gets the move cursor. Any other
                        // object type leaves the cursor unchanged.
                        int objectIndex = _modeManager.Adapter.Titler.GetObject( MousePoint.X, MousePoint.Y );
                        if ( objectIndex == -1 ) return;
                        CommonTypes.TitlerObjectTypes objectType = ModeManager.Adapter.Titler.GetObjectType( objectIndex );
                        switch ( objectType )
                        {
                            case CommonTypes.TitlerObjectTypes.Text:
                                ModeManager.Cursor = Cursors.IBeam;
                                break;
                            case CommonTypes.TitlerObjectTypes.Shape:
                                ModeManager.Cursor = Cursors.SizeAll;
                                break;
                        }
                        break;
                    }
                // Any feedback type not handled above, for example a newly added value, is only
                // logged and the cursor is left as it was.
                default:
                    {
                        string msg = "unexpected mouse feed back type for point selection, type=" + mouseFeedBack.ToString( );
                        DebugSupport.ResDebug.wPrintf( RD.User, RD.Error, msg + "\n" );
                        break;
                    }
            }
        }
        public virtual void OnMouseUp( Point MousePoint )
        {
            _isMouseDown = false;
        }

        public virtual void OnTextCompositionInput( string Text )
        {
            // Intentionally left blank
        }
        /// <summary>
        /// Marks the mode as finished by setting its ID to -1; derived overrides should call this.
        /// </summary>
        public virtual void Exit( )
        {
            _id = -1;
        }
    }

}
