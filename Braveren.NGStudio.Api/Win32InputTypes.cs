using System.Windows.Input;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Called on a Win32 key event.
    /// </summary>
    public delegate void Win32KeyEventHandler(Key Key, char KeyChar, ModifierKeys Modifiers);

    /// <summary>
    /// Called on a Win32 mouse event.
    /// </summary>
    public delegate void Win32MouseEventHandler(int wParam, int x, int y);

    /// <summary>
    /// Data of a Win32 key event.
    /// </summary>
    public struct Win32KeyData
    {
        /// <summary>
        /// Plain value copy of a key event.
        /// </summary>
        public Key Key;
        public char KeyChar;
        public ModifierKeys Modifiers;
    }

    /// <summary>
    /// Data of a Win32 mouse event.
    /// </summary>
    public struct Win32MouseData
    {
        /// <summary>
        /// wParam is the raw message parameter; x and y are the pointer coordinates.
        /// </summary>
        public int wParam;
        public int x;
        public int y;
    }
}
