/*
 * Declares the inlay surface model that carries Win32 input. Write-only mouse, hit-test and key
 * setters are paired with Win32 events of matching names. It exposes the Win32 handle, aspect
 * ratio and size, a full-screen state, and an InlayLoaded event. Drop target registration and
 * revocation, the cursor and a selection rectangle flag complete it.
 */
using System;
using System.Windows;
using System.Windows.Input;


namespace Braveren.NGStudio.Api
{
	public interface IInlayEditorModel
	{
		Size AspectRatio { get; set; }
		Size InlaySize { get; }

		int FullScreenState { get; set; }
		bool IsFullScreen { get; } // is FullScreenState not normal
		bool IsInlayLoaded { get; }


		Win32MouseData MouseMove { set; }
		Win32MouseData MouseUp { set; }
		Win32MouseData MouseDown { set; }
		Win32MouseData MouseDoubleDown { set; }
		Win32MouseData NCHITTest { set; }
		Win32KeyData KeyDown { set; }
        Win32KeyData KeyUp { set; }
		IntPtr Win32Handle { get; }

		event Win32MouseEventHandler Win32MouseMove;
		event Win32MouseEventHandler Win32MouseUp;
		event Win32MouseEventHandler Win32MouseDown;
		event Win32MouseEventHandler Win32MouseDoubleDown;
		event Win32MouseEventHandler Win32NCHITTest;
		event InlayLoadedHandler InlayLoaded;
		event Win32KeyEventHandler Win32KeyDown;
		event Win32KeyEventHandler Win32KeyUp;


		/// <summary>
		/// Registration takes an IWin32DropTarget, while Win32RevokeDragDrop takes no argument.
		/// </summary>
		void Win32RegisterDragDrop(IWin32DropTarget target);
		void Win32RevokeDragDrop();

		IDC_STANDARD_CURSORS Cursor { get; set; }

		bool IsSelectionRectangleVisible {get; set;}
	}
}
