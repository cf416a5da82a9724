/*
 * Handles selecting and editing the text inside a title's text layer. The mode is either in edit
 * mode or out of it. The constructor can enter edit mode directly, and a plain click on a text
 * object enters it later. Entering registers the inlay type as a text input type and, when that
 * layer is not already the titler's selected input, tells the titler to enter text edit mode for
 * it. In edit mode, clicks move the cursor, drags select letters (run asynchronously as a
 * simulation while moving and applied on release), keys move the cursor or delete, and typed text
 * is inserted. Typing and deletion mark the text as changed. CommitTextEdits, reached through Ctrl
 * with another key or called from outside, turns those changes into one edit command, and Exit
 * unregisters the input type and leaves edit mode.
 */
using System;
using System.Windows;
using System.Windows.Input;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
   public class TextMode : BaseMode, ITextMode
   {
      /// <summary>
      /// True from GotoEditMode until Exit; it gates cursor placement, drag selection and all key
      /// editing.
      /// </summary>
      private bool _isEditModeOn;

      private bool _isMouseDown;
      private Point _mouseDown;
      /// <summary>
      /// Set by any move while the button is down; OnMouseUp applies a final selection only when
      /// this is true.
      /// </summary>
      private bool _hasMouseMoved;
      /// <summary>
      /// Set by typing, deletion or TextChanged; CommitTextEdits issues its command only while this
      /// is true, then clears it.
      /// </summary>
      private bool _textChanged;

      public TextMode(IModeManger ModeManager, Point MousePoint, int ID, MouseFeedbackTypes MouseFeedBackType, bool EnterEditMode)
         : base(ModeManager, MousePoint, ID, MouseFeedBackType)
      {
         if (EnterEditMode)
         {
            GotoEditMode(ID);
         }
      }

      private void GotoEditMode(int ID)
      {
         if (ModeManager == null || ModeManager.Adapter == null) return;

         SingleKeyGesture.RemoveTextInputType(typeof(BraverenInlay));
         SingleKeyGesture.AddTextInputType(typeof(BraverenInlay));

         // The flag below is set whether or not the titler had to be told to enter edit mode.
         if (ModeManager.Adapter.Titler.GetSelectedInputId() != ID) // i.e. inlay selected in codeskin but not in titler
         {
            ModeManager.Adapter.Titler.TextLayer_EnterTextEditMode(ID);
         }
         ResDebug.wPrintf(RD.User, RD.Info, "enter text edit mode\n");
         _isEditModeOn = true;
      }

      override public void OnMouseDown(Point MousePoint, int ClickCount)
      {
         base.OnMouseDown(MousePoint, ClickCount);

         if (ModeManager == null || ModeManager.Adapter == null) return;

         // A double click selects the word under the pointer, and three or more clicks select the
         // whole layer; both return before the drag state is set.
         if (ClickCount == 2)
         {
            // create select command
            ISelectTextLayerWordTitleCommand wordCmd = ModeManager.CreateTitleCommand<ISelectTextLayerWordTitleCommand>();

            if (wordCmd == null) return;

            ModeManager.CommandSequence.Execute(wordCmd);
            return;
         }

         if (ClickCount > 2)
         {
            // select all text in layer command

            int letterCount = ModeManager.Adapter.Titler.TextLayer_GetLetterCount();

            // create select command
            ISelectTextLayerTextTitleCommand textCmd = ModeManager.CreateTitleCommand<ISelectTextLayerTextTitleCommand>();

            if (textCmd == null) return;

            // Starting at 0 with the layer's letter count covers all of its text; for a 12-letter
            // layer the selection is start 0, count 12.
            textCmd.SelectStart = 0;
            textCmd.SelectCount = letterCount;
            ModeManager.CommandSequence.Execute(textCmd);
            return;
         }

         _isMouseDown = true;
         _hasMouseMoved = false;
         _mouseDown = MousePoint;

         ResDebug.wPrintf(RD.User, RD.Info, "text layer: mouse down, edit mode = " + _isEditModeOn + "\n");

         // Only Ctrl alone or Shift alone counts as extending, because of the equality test;
         // pressing both together does not.
         bool isExtending = (Keyboard.Modifiers == ModifierKeys.Control || Keyboard.Modifiers == ModifierKeys.Shift);

         // The check further down treats -1 as meaning no object is under the pointer.
         int id = ModeManager.Adapter.Titler.GetObject(MousePoint.X, MousePoint.Y); // find selected id and test if is inlay and selected

         // In edit mode a click only moves the cursor, selecting up to it when extending, so a
         // click elsewhere does not leave edit mode here.
         if (_isEditModeOn)
         {
            // just move the cursor to where the finger is
            IMoveTextLayerCursorTitleCommand shiftcmd = ModeManager.CreateTitleCommand<IMoveTextLayerCursorTitleCommand>();

            if (shiftcmd == null) return;
            shiftcmd.DoSelect = isExtending;
            shiftcmd.CursorMoveType = CursorMoveTypes.MousePosition;
            ModeManager.CommandSequence.Execute(shiftcmd);
            return;
         }

         // Outside edit mode, a click with a lone Ctrl or Shift issues a zero-size region select
         // at the point with Toggle set, and never enters edit mode.
         if (isExtending)
         {
            // create select command
            ISelectRegionTitleCommand cmd = ModeManager.CreateTitleCommand<ISelectRegionTitleCommand>();

            if (cmd == null) return;
            cmd.Left = MousePoint.X;
            cmd.Top = MousePoint.Y;
            cmd.Width = 0;
            cmd.Height = 0;

            cmd.Toggle = true;

            if (isExtending)
            {
               cmd.Toggle = true;
            }
            ModeManager.CommandSequence.Execute(cmd);
            return;
         }

         // normal mode here, select an object
         if (id != -1 && ModeManager.Adapter.Titler.GetObjectType(id) == TitlerObjectTypes.Text && !isExtending)
         {
            // A plain click on a text object enters edit mode for that object; a click on anything
            // else does nothing further.
            GotoEditMode(id);
         }
      }

      override public void OnMouseMove(Point MousePoint)
      {
         base.OnMouseMove(MousePoint);

         if (_isMouseDown)
         {
            _hasMouseMoved = true;

            // Moves pass Simulate as true and run asynchronously; the release runs the same
            // selection again with Simulate false, synchronously.
            SelectText(MousePoint, true);
         }
      }

      private void SelectText(Point MousePoint, Boolean Simulate)
      {
         if (_isMouseDown && _isEditModeOn)
         {
            // Width and height stay signed here, so a drag up or to the left passes a negative
            // size to GetMouseFeedbackType.
            double width = MousePoint.X - _mouseDown.X;
            double height = MousePoint.Y - _mouseDown.Y;

            if (ModeManager == null || ModeManager.Adapter == null) return;

            MouseFeedbackTypes feedType = ModeManager.Adapter.Titler.GetMouseFeedbackType(_mouseDown.X, _mouseDown.Y, width, height);

            if (feedType == MouseFeedbackTypes.Input)
            {
               int count = ModeManager.Adapter.Titler.GetInputCount();
               int start = ModeManager.Adapter.Titler.GetInputStart();
               // A negative count means the range runs backwards from start, and the swap makes
               // start the lower end; start 10 with count -4 gives end 6, so start becomes 6 and
               // count 4.
               int end = start + count;

               if (end < start)
               {
                  start = end;
                  count = Math.Abs(count);
               }

               // create text(layer) select command

               ISelectTextLayerTextTitleCommand textSelCmd = ModeManager.CreateTitleCommand<ISelectTextLayerTextTitleCommand>();

               if (textSelCmd == null) return;

               textSelCmd.SelectStart = start;
               textSelCmd.SelectCount = count;
               textSelCmd.Simulate = Simulate;

               // Simulated selects request a seek from the titler when they finish; the final
               // select runs synchronously with no callback.
               if (Simulate)
               {
                  // Set up the callback methods.
                  ModeManager.CommandSequence.ExecuteAsync(textSelCmd, OnSelectCmdDone, null);
               }
               else
               {
                  ModeManager.CommandSequence.Execute(textSelCmd);
               }
            }
         }
      }

      // Called when the asynchronous method ends.
      private void OnSelectCmdDone(IAsyncResult ar)
      {
         // Callback for the asynchronous simulated select; its only action is asking the titler to
         // seek.
         ModeManager.Adapter.Titler.RequestSeek();
      }

      override public void OnMouseUp(Point MousePoint)
      {
         base.OnMouseUp(MousePoint);

         // A release with no matching handled press only resets the moved flag.
         if (!_isMouseDown)
         {
            _hasMouseMoved = false;
            return;
         }

         // A click without a drag keeps the cursor position set in OnMouseDown; only a drag
         // applies a final selection.
         if (_hasMouseMoved)
         {
            SelectText(MousePoint, false);
         }
         _hasMouseMoved = false;
         _isMouseDown = false;
      }

      override public void OnKeyDown(Key Key, Key SystemKey, ModifierKeys Modifiers)
      {
         if (ModeManager == null || ModeManager.Adapter == null) return;

         // Keys are ignored while the titler reports no selected input (-1), even when edit mode
         // is on.
         if (ModeManager.Adapter.Titler.GetSelectedInputId() == -1)
         {
            ResDebug.wPrintf(RD.User, RD.Info, "text mode: key down ignored, no input selected\n");
            return;
         }

         if (!_isEditModeOn) return;

         bool isSelecting = false;

         // Shift extends the selection as the cursor moves; Ctrl moves by word for Left/Right, and
         // with any non-navigation, non-delete, non-Escape key it commits the edits.
         if ((Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift)
         {
            isSelecting = true;
         }

         bool moveWord = false;
         if ((Modifiers & ModifierKeys.Control) == ModifierKeys.Control)
         {
            moveWord = true;
         }

         // The six navigation keys build one cursor-move command, and Up, Down, Home and End
         // ignore Ctrl.
         switch (Key)
         {
            case Key.Up:
            case Key.Down:
            case Key.Left:
            case Key.Right:
            case Key.End:
            case Key.Home:
               {
                  // move cursor commands
                  IMoveTextLayerCursorTitleCommand cmd = ModeManager.CreateTitleCommand<IMoveTextLayerCursorTitleCommand>();

                  if (cmd == null) return;

                  cmd.DoSelect = isSelecting;

                  switch (Key)
                  {
                     case Key.Up:
                        cmd.CursorMoveType = CursorMoveTypes.UpLine;
                        break;
                     case Key.Down:
                        cmd.CursorMoveType = CursorMoveTypes.DownLine;
                        break;
                     case Key.Left:
                        if (moveWord)
                        {
                           cmd.CursorMoveType = CursorMoveTypes.LeftWord;
                        }
                        else
                        {
                           cmd.CursorMoveType = CursorMoveTypes.LeftLetter;
                        }
                        break;
                     case Key.Right:
                        if (moveWord)
                        {
                           cmd.CursorMoveType = CursorMoveTypes.RightWord;
                        }
                        else
                        {
                           cmd.CursorMoveType = CursorMoveTypes.RightLetter;
                        }
                        break;
                     case Key.End:
                        cmd.CursorMoveType = CursorMoveTypes.EndLayer;
                        break;
                     case Key.Home:
                        cmd.CursorMoveType = CursorMoveTypes.StartLayer;
                        break;
                     default:
                        ResDebug.wPrintf(RD.User, RD.Error, "unexpected key type (" + Key + ") received in key down for text layer edit mode" + "\n");
                        return;
                  } // end switch

                  ModeManager.CommandSequence.Execute(cmd);
                  break;
               } // end case

            default:
               {
                  // Backspace and Delete remove the selected text when there is some, and
                  // otherwise text to the left or right of the cursor; they call the titler
                  // directly instead of going through CommandSequence.
                  if (Key == Key.Back || Key == Key.Delete)
                  {
                     _textChanged = true;

                     if (ModeManager.Adapter.Titler.TextLayer_GetSelectCount() > 0)
                     {
                        ModeManager.Adapter.Titler.TextLayer_DeleteText(TextDeleteTypes.Selected);
                     }
                     else
                     {
                        if (Key == Key.Back)
                        {
                           ModeManager.Adapter.Titler.TextLayer_DeleteText(TextDeleteTypes.Left);
                        }
                        else
                        {
                           ModeManager.Adapter.Titler.TextLayer_DeleteText(TextDeleteTypes.Right);
                        }
                     }
                  }
                  else if (Key == Key.Escape)
                  {
                     // Escape leaves edit mode without committing, and _textChanged stays set.
                     Exit();
                  }
                  else
                  {
                     // any other key with Ctrl commits the text edits
                     if (moveWord)
                     {
                        // Ctrl held with any other key commits the edits recorded so far.
                        CommitTextEdits();
                     }
                  }
                  break;
               }
         } // switch Key
      }

      override public void OnTextCompositionInput(string Text)
      {
         base.OnTextCompositionInput(Text); // just broadcasts for any expected text input handlers like a bmd clipname to edit, etc.

         if (Text == null) return;

         if (ModeManager == null || ModeManager.Adapter == null) return;

         // The text is marked as changed even for the backspace character, which is then skipped
         // because OnKeyDown already handles deletion.
         _textChanged = true;

         // Assuming this is handled exclusively at the key Down                  
         if (Text == "\u0008")	// Backspace
         {
            return;
         }

         ResDebug.wPrintf(RD.User, RD.Info, "TextInput::OnTextCompositionInput: inlay text input = " + Text + "\n");
         // Text is inserted through the titler directly; the last argument passes whether any text
         // is selected at the moment of insertion.
         ModeManager.Adapter.Titler.TextLayer_InsertText(
            Text,
            -1,
            -1,
            0,
            false, ModeManager.Adapter.Titler.TextLayer_GetSelectCount() > 0);
      }

      /// <summary>
      /// Lets outside code mark the text as changed, so the next commit issues an edit command.
      /// </summary>
      public void TextChanged()
      {
         _textChanged = true;
      }

      public void CommitTextEdits()
      {
         // Nothing is committed when no change has been recorded, and the flag is cleared only
         // after the command has run.
         if (_textChanged && ModeManager != null)
         {
            // edit text / commit
            IEditTextLayerTextTitleCommand cmd = ModeManager.CreateTitleCommand<IEditTextLayerTextTitleCommand>();

            ModeManager.CommandSequence.Execute(cmd);

            _textChanged = false;
         }
      }

      override public void Exit()
      {
         base.Exit();

         // Teardown happens only if edit mode was on, and the flag is cleared before the adapter
         // check, so a missing adapter still leaves the mode switched off.
         if (_isEditModeOn)
         {
            SingleKeyGesture.RemoveTextInputType(typeof(BraverenInlay));

            _isEditModeOn = false;

            if (ModeManager == null || ModeManager.Adapter == null) return;

            ModeManager.Adapter.Titler.TextLayer_ExitTextEditMode();
         }
      }
   }
}
