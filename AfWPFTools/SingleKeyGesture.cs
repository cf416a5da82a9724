using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// A key gesture that also takes a key without modifiers, and knows how the key was pressed:
    /// Normal matches a press (and its auto-repeats when ProcessRepeat), Keep matches only the
    /// auto-repeats of a held key, Double only a second press within the double-click time. A
    /// gesture without Control or Alt does not fire while a text input has the keyboard focus, so
    /// typing stays typing; AddTextInputType adds element types that count as text input.
    /// </summary>
    public class SingleKeyGesture : InputGesture
    {
        private static readonly List<Type> _textInputTypes = new List<Type> { typeof(TextBoxBase), typeof(PasswordBox) };

        private int _lastPressTime;

        public SingleKeyGesture(Key key, ModifierKeys modifiers, bool processRepeat)
        {
            if (key == Key.None)
            {
                throw new NotSupportedException("A gesture needs a key.");
            }
            Key = key;
            Modifiers = modifiers;
            ProcessRepeat = processRepeat;
            KeyPressType = KeyPressType.Normal;
        }

        public Key Key { get; private set; }

        public ModifierKeys Modifiers { get; private set; }

        public bool ProcessRepeat { get; set; }

        public KeyPressType KeyPressType { get; set; }

        /// <summary>
        /// The element whose input bindings hold this gesture.
        /// </summary>
        public UIElement UI { get; set; }

        public static void AddTextInputType(Type type)
        {
            if (!_textInputTypes.Contains(type))
            {
                _textInputTypes.Add(type);
            }
        }

        public static void RemoveTextInputType(Type type)
        {
            _textInputTypes.Remove(type);
        }

        public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
        {
            KeyEventArgs args = inputEventArgs as KeyEventArgs;
            if (args == null)
            {
                return false;
            }

            Key key = args.Key == Key.System ? args.SystemKey : args.Key;
            if (key != Key || Keyboard.Modifiers != Modifiers)
            {
                return false;
            }

            if ((Modifiers & (ModifierKeys.Control | ModifierKeys.Alt)) == 0 && IsTextInput(Keyboard.FocusedElement))
            {
                return false;
            }

            switch (KeyPressType)
            {
                case KeyPressType.Keep:
                    return args.IsRepeat;

                case KeyPressType.Double:
                    if (args.IsRepeat)
                    {
                        return false;
                    }
                    int now = args.Timestamp;
                    bool isDouble = _lastPressTime != 0 && unchecked(now - _lastPressTime) <= System.Windows.Forms.SystemInformation.DoubleClickTime;
                    _lastPressTime = isDouble ? 0 : now;
                    return isDouble;

                default:
                    return ProcessRepeat || !args.IsRepeat;
            }
        }

        private static bool IsTextInput(object element)
        {
            if (element == null)
            {
                return false;
            }
            foreach (Type type in _textInputTypes)
            {
                if (type.IsInstanceOfType(element))
                {
                    return true;
                }
            }
            return false;
        }

        public override string ToString()
        {
            string text = "";
            if ((Modifiers & ModifierKeys.Control) != 0) text += "Ctrl+";
            if ((Modifiers & ModifierKeys.Shift) != 0) text += "Shift+";
            if ((Modifiers & ModifierKeys.Alt) != 0) text += "Alt+";
            if ((Modifiers & ModifierKeys.Windows) != 0) text += "Win+";
            return text + ContextGesture.KeyToString(Key);
        }
    }

    /// <summary>
    /// Shows a ContextGesture (or any gesture) as text, e.g. "Ctrl+Shift+S".
    /// </summary>
    public class ContextGestureConverter : System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            ContextGesture contextGesture = value as ContextGesture;
            if (contextGesture != null)
            {
                if (contextGesture.Key == Key.None)
                {
                    return "";
                }
                return new SingleKeyGesture(contextGesture.Key, contextGesture.Modifiers, true).ToString();
            }

            KeyGesture keyGesture = value as KeyGesture;
            if (keyGesture != null)
            {
                return new SingleKeyGesture(keyGesture.Key, keyGesture.Modifiers, true).ToString();
            }
            return value != null ? value.ToString() : "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
