/*
 * Ties one key-plus-modifiers gesture, tagged with a context string, to a command on a WPF element
 * by adding InputBindings to that element's InputBindings collection. Key, Modifiers, Command,
 * CommandParameter, UI and the double/keep option all go through the same cycle. First ReleaseUI
 * removes the bindings added earlier, then the field changes. Then BindUI rebuilds the gesture
 * from _key and _modifiers and binds again, once an element, a gesture and a command are all
 * present. Only Key, Modifiers and Context are serialized. Static Win32 calls translate keys
 * between the current keyboard layout and the US layout, and render a key as its character.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Input;
using System.Windows;

#nullable enable

namespace Braveren.AppFramework.WPF {
    [Serializable()]
    public class ContextGesture : System.Runtime.Serialization.ISerializable, System.ComponentModel.INotifyPropertyChanged {
        /// <summary>
        /// The gesture that BindUI binds; it holds a SingleKeyGesture whenever it was built by
        /// MakeGesture or assigned as a KeyGesture.
        /// </summary>
        private InputGesture? _gesture;
        private Key _key;
        private ModifierKeys _modifiers;
        /// <summary>
        /// Passed to each SingleKeyGesture that MakeGesture and BindUI build; it starts as true.
        /// </summary>
        private bool _processRepeat;
        private string _context;
        private System.Windows.Input.ICommand? _command = null;
        private object? _commandParameter = null;
        /// <summary>
        /// Element whose InputBindings hold the three bindings below. ReleaseUI removes them from
        /// this element, so it must still hold the old element when ReleaseUI runs.
        /// </summary>
        private UIElement? _UI = null;
        private InputBinding? _binding = null;
        /// <summary>
        /// Extra bindings, added only when IsCheckSingleOrDoubleOrRepeat is set; they are null
        /// otherwise and after ReleaseUI.
        /// </summary>
        private InputBinding? _doublePressBinding = null;
        private InputBinding? _keepPressBinding = null;

        private bool _isDisabled = false;

        private bool _isCheckSingleOrDoubleOrRepeat;

        internal bool _createdForMultipleInstance {
            get;
            set;
        } = false;
        internal bool _createdFromDefaultContext {
            get;
            set;
        } = false;

        public event System.ComponentModel.PropertyChangedEventHandler? PropertyChanged;

        /// <summary>
        /// Captures the calling thread's keyboard layout once, so USKey and KeyToString use the
        /// layout that was current at type initialization for the life of the process.
        /// </summary>
        static ContextGesture() {
            HKL_Current = GetKeyboardLayout(0);
            HKL_US = LoadKeyboardLayout("00000409", KLF_NOTELLSHELL);
        }

        /// <summary>
        /// Starts with no key, no modifiers, an empty context and ProcessRepeat true; no gesture
        /// exists until a key is set.
        /// </summary>
        public ContextGesture()
            : base() {
            _context = "";
            _key = Key.None;
            _modifiers = ModifierKeys.None;
            _processRepeat = true;
        }

        /// <summary>
        /// Builds the gesture at once but binds nothing, since no element or command is set yet.
        /// </summary>
        public ContextGesture(string Context, Key Key, ModifierKeys Modifiers) : this() {
            _context = Context;
            _key = Key;
            _modifiers = Modifiers;

            MakeGesture();
        }

        /// <summary>
        /// Restores only key, modifiers and context. ProcessRepeat keeps the true set by this(),
        /// and command, element and disabled state start empty.
        /// </summary>
        protected ContextGesture(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) : this() {
            _key = (System.Windows.Input.Key) info.GetValue("Key", typeof(Key));
            _modifiers = (System.Windows.Input.ModifierKeys) info.GetValue("Modifier", typeof(ModifierKeys));

            MakeGesture();

            _context = info.GetString("Context")!;
        }

        [System.Security.Permissions.SecurityPermission(System.Security.Permissions.SecurityAction.Demand, SerializationFormatter=true)]
        public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) {
            info.AddValue("Key", _key);
            info.AddValue("Modifier", _modifiers);
            info.AddValue("Context", _context);
        }

        /// <summary>
        /// Copies the handler to a local first, so an unsubscribe between the null check and the
        /// call can't leave it null.
        /// </summary>
        private void OnPropertyChanged(string info) {
            var pc = PropertyChanged;

            if (pc != null) {
                pc(this, new System.ComponentModel.PropertyChangedEventArgs(info));
            }
        }

        // Constructs a KeyGesture from _key and _modifiers and sets _gesture
        // Called when invoking the Key or Modifiers setter (e.g. when constructing from persistence code),
        // but not when invoking the Gesture setter (which happens in the capture dialog)
        private void MakeGesture() {
            // Key.None clears Gesture, so clearing Key also clears Gesture. A failed
            // construction leaves Gesture null, and BindUI then binds nothing.
            if (_key != Key.None) {
                try {
                    // Assigning an equal SingleKeyGesture is a no-op through CompareGesture. So
                    // repeated calls from BindUI raise PropertyChanged only when key, modifiers or
                    // ProcessRepeat actually changed.
                    Gesture = new SingleKeyGesture(_key, _modifiers, _processRepeat);
                } catch (System.NotSupportedException) {
                    Gesture = null;
                }
            } else if (_gesture != null) {
                Gesture = null;
            }
        }

        public InputGesture? Gesture {
            get {
                return _gesture;
            }
            // Doesn't rebind: a gesture set here reaches the element only on the next BindUI, and
            // BindUI first rebuilds it from the fields copied below. A gesture that isn't a
            // SingleKeyGesture leaves those fields unchanged, and BindUI replaces it whenever _key
            // is set.
            set {
                // Don't call set{} when nothing changes
                if (!CompareGesture(value)) {
                    // If someone naively assigned a KeyGesture, convert it to a SingleKeyGesture for uniform behavior
                    if (value is KeyGesture) {
                        _gesture = new SingleKeyGesture((value as KeyGesture)!.Key, (value as KeyGesture)!.Modifiers, true);
                    } else {
                        _gesture = value;
                    }

                    // Only Gesture is announced; Key, Modifiers and ProcessRepeat are updated
                    // below without their own notifications.
                    OnPropertyChanged("Gesture");

                    if (_gesture is SingleKeyGesture) {
                        _key = (_gesture as SingleKeyGesture)!.Key;
                        _modifiers = (_gesture as SingleKeyGesture)!.Modifiers;
                        _processRepeat = (_gesture as SingleKeyGesture)!.ProcessRepeat;
                    }
                }
            }
        }

        /// <summary>
        /// Equal only when both are non-null SingleKeyGestures with the same key, modifiers and
        /// ProcessRepeat. Two gestures of any other type, or two nulls, always count as different.
        /// </summary>
        public bool CompareGesture(InputGesture? ig) {
            if (ig == null || _gesture == null || ig.GetType() != _gesture.GetType()) {
                return false;
            }
            return ig is SingleKeyGesture && (ig as SingleKeyGesture)!.Key == (_gesture as SingleKeyGesture)!.Key && (ig as SingleKeyGesture)!.Modifiers == (_gesture as SingleKeyGesture)!.Modifiers && (ig as SingleKeyGesture)!.ProcessRepeat == (_gesture as SingleKeyGesture)!.ProcessRepeat;
        }

        /// <summary>
        /// Renders Key, not USKey, through the layout captured at type initialization.
        /// </summary>
        public string GetKeyToString() {
            return KeyToString(Key);
        }

        [Localizability(LocalizationCategory.NeverLocalize)]
        public Key Key {
            get {
                return this._key;
            }
            set {
                // ReleaseUI runs before the field changes and BindUI after it, where MakeGesture
                // rebuilds the gesture from the new key. Setting Key.None clears the gesture, so
                // nothing is bound again.
                if (_key != value) {
                    ReleaseUI();
                    _key = value;
                    OnPropertyChanged("Key");
                    BindUI();
                }
            }
        }

        [Localizability(LocalizationCategory.NeverLocalize)]
        public ModifierKeys Modifiers {
            get {
                return this._modifiers;
            }
            set {
                // Same release, change and rebind cycle as Key.
                if (_modifiers != value) {
                    ReleaseUI();
                    _modifiers = value;
                    OnPropertyChanged("Modifiers");
                    BindUI();
                }
            }
        }

        [Localizability(LocalizationCategory.NeverLocalize)]
        public bool ProcessRepeat {
            get {
                return this._processRepeat;
            }
            set {
                if (_processRepeat != value) {
                    _processRepeat = value;
                    // Updates the bound gesture in place instead of rebinding. The double and keep
                    // gestures that BindUI built are separate objects and keep their old value
                    // until the next rebind.
                    if (_gesture is SingleKeyGesture) {
                        (_gesture as SingleKeyGesture)!.ProcessRepeat = _processRepeat;
                    }
                    OnPropertyChanged("ProcessRepeat");
                }
            }
        }

        [Localizability(LocalizationCategory.NeverLocalize)]
        public string Context {
            get {
                return this._context;
            }
            // Raises PropertyChanged on every assignment, equal or not, and doesn't touch the
            // bindings.
            set {
                this._context = value;
                OnPropertyChanged("Context");
            }
        }

        internal System.Windows.Input.ICommand? Command {
            get {
                return this._command;
            }
            set {
                // ReleaseUI must remove the bindings that hold the old command before the field
                // changes; a null command leaves nothing bound.
                if (_command != value) {
                    ReleaseUI();
                    _command = value;
                    OnPropertyChanged("Command");
                    BindUI();
                }
            }
        }

        internal object? CommandParameter {
            get {
                return this._commandParameter;
            }
            set {
                if (_commandParameter != value) {
                    ReleaseUI();
                    _commandParameter = value;
                    OnPropertyChanged("CommandParameter");
                    BindUI();
                }
            }
        }

        internal UIElement? UI {
            get {
                return this._UI;
            }
            set {
                // ReleaseUI reads _UI, so it has to run while the field still holds the old
                // element. Unlike the other setters, this one raises no PropertyChanged.
                if (_UI != value) {
                    // Unbind from old UI
                    ReleaseUI();
                    _UI = value;
                    BindUI();
                }
            }
        }

        internal bool IsDisabled {
            get {
                return this._isDisabled;
            }
            set {
                // Change?
                if (_isDisabled != value) {
                    _isDisabled = value;
                    OnPropertyChanged("IsDisabled");

                    // Disabling removes the bindings at once. While disabled, BindUI returns
                    // early, so setters still change fields but nothing is bound until this turns
                    // false again.
                    if (_isDisabled) {
                        ReleaseUI();
                    } else {
                        BindUI();
                    }
                }
            }
        }

        /// <summary>
        /// When set, BindUI adds two more bindings for the same key: a double press that passes
        /// "DoublePress" and a held press that passes "KeepPress" as command parameter.
        /// </summary>
        public bool IsCheckSingleOrDoubleOrRepeat {
            get {
                return _isCheckSingleOrDoubleOrRepeat;
            }
            set {
                if (_isCheckSingleOrDoubleOrRepeat != value) {
                    ReleaseUI();
                    _isCheckSingleOrDoubleOrRepeat = value;
                    BindUI();
                }
            }
        }

        public ViewCommandTemplate? Template {
            get;
            set;
        } = null;

        /// <summary>
        /// Adds bindings without removing any, so it relies on ReleaseUI having run since the last
        /// bind; otherwise the element would hold duplicates.
        /// </summary>
        private void BindUI() {
            if (IsDisabled) {
                return;
            }

            // Rebuilds the gesture first, so a key or modifier change made through the setters
            // takes effect here.
            MakeGesture();

            // Not yet ready, wait until UI opens
            if (UI == null || Gesture == null || Command == null) {
                return;
            }

            (Gesture as SingleKeyGesture)!.UI = UI;
            // The main binding carries CommandParameter, while the two extra bindings below carry
            // fixed strings instead.
            _binding = new System.Windows.Input.InputBinding(Command, Gesture!);
            _binding.CommandParameter = CommandParameter;
            UI.InputBindings.Add(_binding);

            if (IsCheckSingleOrDoubleOrRepeat) {
                SingleKeyGesture? doubleGesture = null;
                SingleKeyGesture? keepGesture = null;

                // Extra gestures are built only from a set key. They share key, modifiers and
                // ProcessRepeat with the main gesture and differ only in KeyPressType.
                if (_key != Key.None) {
                    doubleGesture = new SingleKeyGesture(_key, _modifiers, _processRepeat);
                    doubleGesture.UI = UI;
                    doubleGesture.KeyPressType = KeyPressType.Double;
                    keepGesture = new SingleKeyGesture(_key, _modifiers, _processRepeat);
                    keepGesture.UI = UI;
                    keepGesture.KeyPressType = KeyPressType.Keep;
                }
                
                if (doubleGesture != null) {
                    _doublePressBinding = new System.Windows.Input.InputBinding(Command, doubleGesture);
                    _doublePressBinding.CommandParameter = "DoublePress";
                    UI.InputBindings.Add(_doublePressBinding);
                }

                if (keepGesture != null) {
                    _keepPressBinding = new System.Windows.Input.InputBinding(Command, keepGesture);
                    _keepPressBinding.CommandParameter = "KeepPress";
                    UI.InputBindings.Add(_keepPressBinding);
                }
            }
        }
        /// <summary>
        /// Removes from the current element only those bindings still present in its InputBindings,
        /// then forgets all three so BindUI starts fresh. With no element it returns without
        /// clearing the fields.
        /// </summary>
        private void ReleaseUI() {
            if (_UI == null) {
                return;
            }

            // Release old UI
            if (_UI.InputBindings.IndexOf(_binding) != -1) {
                _UI.InputBindings.Remove(_binding);
            }

            if (_doublePressBinding != null && _UI.InputBindings.IndexOf(_doublePressBinding) != -1) {
                _UI.InputBindings.Remove(_doublePressBinding);
            }

            if (_keepPressBinding != null && _UI.InputBindings.IndexOf(_keepPressBinding) != -1) {
                _UI.InputBindings.Remove(_keepPressBinding);
            }

            _binding = null;
            _doublePressBinding = null;
            _keepPressBinding = null;
        }

        [DllImport("user32.dll")]
        public static extern uint MapVirtualKeyEx(uint uCode, uint uMapType, IntPtr hKL);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr LoadKeyboardLayout(string pwszKLID, uint Flags);

        [DllImport("user32.dll")]
        public static extern IntPtr GetKeyboardLayout(uint idThread);

        /// <summary>
        /// Layout handles set once in the static constructor; USKey compares them to skip
        /// translation when the current layout is the US one.
        /// </summary>
        static readonly IntPtr HKL_US;
        static readonly IntPtr HKL_Current;

        static readonly uint MAPVK_VK_TO_VSC = 0x0;
        static readonly uint MAPVK_VSC_TO_VK = 0x1;
        static readonly uint MAPVK_VK_TO_CHAR = 0x2;

        static readonly uint KLF_ACTIVATE = 0x00000001;
        static readonly uint KLF_NOTELLSHELL = 0x00000080;
        static readonly uint KLF_REORDER = 0x00000008;
        static readonly uint KLF_REPLACELANG = 0x00000010;
        static readonly uint KLF_SUBSTITUTE_OK = 0x00000002;
        static readonly uint KLF_SETFORPROCESS = 0x00000100;

        /// <summary>
        /// Maps through the scan code, that is, the physical key position. The getter takes _key's
        /// scan code in the current layout and returns the key that the US layout puts there. The
        /// setter does the reverse before assigning Key, which rebinds. With AZERTY current, A sits
        /// where US has Q, so the getter turns Key.A into Key.Q, and setting Key.Q stores Key.A.
        /// </summary>
        [Localizability(LocalizationCategory.NeverLocalize)]
        public Key USKey {
            get {
                // Key.None, and a current layout that is the US one, pass through unchanged.
                if (_key == Key.None || HKL_Current == HKL_US) {
                    return _key;
                }
                return KeyInterop.KeyFromVirtualKey((int) (MapVirtualKeyEx(MapVirtualKeyEx((uint) KeyInterop.VirtualKeyFromKey(_key), MAPVK_VK_TO_VSC, HKL_Current), MAPVK_VSC_TO_VK, HKL_US)));
            }
            set {
                if (value == Key.None || HKL_Current == HKL_US) {
                    Key = value;
                    return;
                }

                int vk = KeyInterop.VirtualKeyFromKey(value);
                vk = (int) MapVirtualKeyEx(MapVirtualKeyEx((uint) vk, MAPVK_VK_TO_VSC, HKL_US), MAPVK_VSC_TO_VK, HKL_Current);
                Key = KeyInterop.KeyFromVirtualKey((int) vk);
            }
        }

        /// <summary>
        /// MAPVK_VK_TO_CHAR yields the key's unshifted character in the current layout, or 0 when
        /// there is none. Values up to 0x20 fall back to the enum name, so Key.F1 gives "F1" and
        /// Key.Space (0x20) gives "Space".
        /// </summary>
        internal static string KeyToString(Key k) {
            uint c = MapVirtualKeyEx((uint) KeyInterop.VirtualKeyFromKey(k), MAPVK_VK_TO_CHAR, HKL_Current);
            if (c > 0x0020) {   // Ignore control characters and space
                return ((char) c).ToString();
            }
            return k.ToString();
        }
    }
}
