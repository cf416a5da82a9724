using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// A cursor kept as a resource (for example in a skin), so that code can look it up by key.
    /// </summary>
    public class CursorHelper
    {
        public Cursor Cursor { get; set; }
    }
}
