using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
	// Mouse monitoring utility class
	// Only needs one function - for what screen was a point on,
	// or what's the mouse position
	// Monitors mouse and calls the passed in function with the mouse position
	//
	// Useful for drag operations where the mouse gets captured and so
	// only mouse up followed by mouse down give coords
	public static class MouseUtil
	{

		public delegate void MouseCallback(Point p);

		/// <summary>
		/// Multicast delegate; the hook is installed while it has at least one target and removed
		/// when the last one is unregistered.
		/// </summary>
		private static MouseCallback MouseCallbacks;

		//	Get the current mouse position
		[DllImportAttribute("user32.dll")]
		static extern bool GetCursorPos(ref Win32Point pt);
		[DllImportAttribute("user32.dll")]
		static extern bool ScreenToClient(IntPtr hwnd, ref Win32Point pt);

		// A Windows logical point
		[StructLayout(LayoutKind.Sequential)]
		private struct Win32Point
		{
			public Int32 X;
			public Int32 Y;
		};

		// Grab the current mouse position even if we're being afected (for example) by captured mouse
		public static Point GetPosition(Visual relativeTo)
		{
			Win32Point w32Mouse = new Win32Point();
			GetCursorPos(ref w32Mouse);
			// Without a visual the result stays in screen pixels.
			if (relativeTo == null) return new Point(w32Mouse.X, w32Mouse.Y);
			return relativeTo.PointFromScreen(new Point(w32Mouse.X, w32Mouse.Y));
		}

		// Really simple mouse monitoring - just a call driven by every mouse move
		public const int WH_MOUSE = 7;
		public delegate int HookProc(int nCode, IntPtr wParam, IntPtr lParam);
		/// <summary>
		/// Held in a static field so the delegate passed to native code is not garbage collected
		/// while the hook is installed.
		/// </summary>
		static HookProc MouseHookProcedure;

		[DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
		public static extern int SetWindowsHookEx(int idHook, HookProc lpfn, IntPtr hInstance, int threadId);
		[DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
		public static extern bool UnhookWindowsHookEx(int idHook);
		[DllImport("user32.dll", CharSet = CharSet.Auto, CallingConvention = CallingConvention.StdCall)]
		public static extern int CallNextHookEx(int idHook, int nCode, IntPtr wParam, IntPtr lParam);
		[StructLayout(LayoutKind.Sequential)]
		private class MouseHookStruct
		{
			public Win32Point pt;
			public int hwnd;
			public int wHitTestCode;
			public int dwExtraInfo;
		}

		/// <summary>
		/// Zero means no hook is installed.
		/// </summary>
		static int hHook = 0;

		// Turn mouse monitoring on or off
		static void HookMouse(bool bHook)
		{
			if (bHook)
			{
				// if we're already hooked
				if (hHook != 0) return;
				MouseHookProcedure = new HookProc(MouseHookProc);
				//Set the hook up
				hHook = SetWindowsHookEx(WH_MOUSE, MouseHookProcedure, (System.IntPtr)0, AppDomain.GetCurrentThreadId());
			}
			else
			{
				// Can only unhook if we're already hooked
				if (hHook == 0) return;
				UnhookWindowsHookEx(hHook);
				hHook = 0;
			}
		}


		// The actual hook itself. Sets up the structure and calls the monitoring code
		static int MouseHookProc(int nCode, System.IntPtr wParam, System.IntPtr lParam)
		{
			MouseHookStruct MyMouseHookStruct = (MouseHookStruct)Marshal.PtrToStructure(lParam, typeof(MouseHookStruct));
			// Negative codes must be passed straight on without processing, per the hook contract.
			if (nCode < 0)
			{
				return CallNextHookEx(hHook, nCode, wParam, lParam);
			}
			MouseCallbacks(new Point(MyMouseHookStruct.pt.X, MyMouseHookStruct.pt.Y));

			return CallNextHookEx(hHook, nCode, wParam, lParam);
		}

		// Call when you need to be aware of Mouse Moves
		// Monitoring will turn automatically on or off as required
		public static void RegisterMouseCallback(MouseCallback cb)
		{
			// Registering the same delegate twice needs two unregistrations before the hook is
			// removed.
			MouseCallbacks += cb;
			HookMouse(true);
		}
		// Call when you don't need to monitor mouse moves anymore
		public static void UnregisterMouseCallback(MouseCallback cb)
		{
			MouseCallbacks -= cb;
			if (MouseCallbacks == null) HookMouse(false);
		}
	}
}
