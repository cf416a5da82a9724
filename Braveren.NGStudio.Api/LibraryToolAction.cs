/*
 * An observable library tool action. It holds an ID fixed at construction plus a label, tooltip,
 * enabled flag, state and focus flag, and raises PropertyChanged with the property's name when one
 * of these changes. Each setter first compares with the stored value, so assigning the same value
 * raises no event. The two constructors differ in whether a tooltip and enabled flag are given.
 */
using System.ComponentModel;
using System.Windows;


namespace Braveren.NGStudio.Api
{
    public class LibraryToolAction : INotifyPropertyChanged
    {
        /// <summary>
        /// Default is zero, so a new action is in Default until State is set.
        /// </summary>
        public enum ActionState { Default = 0, InProgress };

        public event PropertyChangedEventHandler PropertyChanged;

        string _label;
        string _tooltip;
        int _id;
        bool _isEnabled;
        ActionState _actionState;
        /// <summary>
        /// No setter: the ID comes only from a constructor.
        /// </summary>
        public int Id { get { return _id; } }
        public string Label
        {
            get { return _label; }
            set
            {
                // String != compares by value, so assigning an equal string raises nothing.
                if (_label != value)
                {
                    _label = value;
                    // The name passed must match the property name exactly, or bindings on it will
                    // not refresh.
                    Notify("Label");
                }
            }
        }
        public string ToolTip
        {
            get { return _tooltip; }
            set
            {
                if (_tooltip != value)
                {
                    _tooltip = value;
                    Notify("ToolTip");
                }
            }
        }
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (_isEnabled != value)
                {
                    _isEnabled = value;
                    Notify("IsEnabled");
                }
            }
        }

        public ActionState State
        {
            get { return _actionState; }
            set
            {
                if (_actionState != value)
                {
                    _actionState = value;
                    Notify("State");
                }
            }
        }

        bool _isFocusRequired;
        public bool IsFocusRequired
        {
            get { return _isFocusRequired; }
            set
            {
                if (_isFocusRequired != value)
                {
                    _isFocusRequired = value;
                    Notify("IsFocusRequired");
                }
            }
        }
        /// <summary>
        /// Enables the action; tooltip stays null, state Default and IsFocusRequired false.
        /// </summary>
        public LibraryToolAction(string label, int id)
        {
            _label = label;
            _id = id;
            _isEnabled = true;
        }
        /// <summary>
        /// Sets everything except state and focus flag, which stay Default and false.
        /// </summary>
        public LibraryToolAction(string label, string tooltip, int id, bool isEnabled)
        {
            _label = label;
            _tooltip = tooltip;
            _id = id;
            _isEnabled = isEnabled;
        }
      
        /// <summary>
        /// Raises PropertyChanged only when a handler is attached; with none, the event is null and
        /// the call does nothing.
        /// </summary>
        void Notify(string propName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propName));
        }
    }
}
