using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Text;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// This is a compound control for setting font attributes such as bold, color, alignment, etc.
    /// It is design that it can be "parameterized" with respect to how it is displayed individually
    /// and collectively.  It can be shown (or hidden) either or collectively.
    /// </summary>
    [TemplatePart(Name = "PART_BoldButton", Type = typeof(StateButton))]
    [TemplatePart(Name = "PART_ItalicButton", Type = typeof(StateButton))]
    [TemplatePart(Name = "PART_UnderlineButton", Type = typeof(StateButton))]
    [TemplatePart(Name = "PART_AlignLeftButton", Type = typeof(StateButton))]
    [TemplatePart(Name = "PART_AlignCenterButton", Type = typeof(StateButton))]
    [TemplatePart(Name = "PART_AlignRightButton", Type = typeof(StateButton))]
    [TemplatePart(Name = "PART_AlignJustifyButton", Type = typeof(StateButton))]
    [TemplatePart(Name = "PART_TextFlow", Type = typeof(Selector))]
    [TemplatePart(Name = "PART_Names", Type = typeof(Selector))]
    [TemplatePart(Name = "PART_Sizes", Type = typeof(BraverenComboBox))]
    [TemplatePart(Name = "PART_IncreaseSizeButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_DecreaseSizeButton", Type = typeof(ButtonBase))]
    [TemplatePart(Name = "PART_Color", Type = typeof(BraverenColorPicker))]
    public class BraverenFontAttributeControl : Control, INotifyPropertyChanged
    {
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
        public event PropertyChangedEventHandler PropertyChanged;

        #region Static Data Members

        /// <summary>
        /// This is built at most once per process and shared by all instances. It is null until the
        /// first request for Win32 names.
        /// </summary>
        private static ICollection<System.Windows.Media.FontFamily> Win32Fonts;

        #endregion

        #region Sub Control Data Members

        private StateButton _BoldButton;
        private StateButton _ItalicButton;
        private StateButton _UnderlineButton;
        private StateButton _AlignLeftButton;
        private StateButton _AlignCenterButton;
        private StateButton _AlignRightButton;
        private StateButton _AlignJustifyButton;
        private Selector _TextFlowSelector;
        private Selector _NameSelector;
        private BraverenComboBox _SizeSelector;
        private ButtonBase _IncreaseSizeButton;
        private ButtonBase _DecreaseSizeButton;
        private BraverenColorPicker _ColorControl;

        #endregion

        #region Data Properties

        public static readonly DependencyProperty BoldProperty = DependencyProperty.Register("Bold", typeof(bool), typeof(BraverenFontAttributeControl), new FrameworkPropertyMetadata(false, OnBoldChanged));

        /// <summary>
        /// Indicates if the bold button is in a checked state
        /// </summary>
        public bool Bold
        {
            get { return (bool)GetValue(BoldProperty); }
            set { SetValue(BoldProperty, value); }
        }
        private static void OnBoldChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fa = d as BraverenFontAttributeControl;
            // Before the template is applied the button is null. The value is still stored, and
            // ShowSubControls copies it into the button later.
            if (null == fa || null == fa._BoldButton) return;

            // StateButton takes its state as an int, so the enum is cast.
            fa._BoldButton.State = (bool)e.NewValue ? (int)StateButton.States.Checked : (int)StateButton.States.UnChecked;
            fa.OnPropertyChanged("Bold");
        }

        public static readonly DependencyProperty ItalicProperty = DependencyProperty.Register("Italic", typeof(bool), typeof(BraverenFontAttributeControl), new FrameworkPropertyMetadata(false, OnItalicChanged));

        /// <summary>
        /// Indicates if the italics button is in a checked state
        /// </summary>
        public bool Italic
        {
            get { return (bool)GetValue(ItalicProperty); }
            set { SetValue(ItalicProperty, value); }
        }
        private static void OnItalicChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fa = d as BraverenFontAttributeControl;
            if (null == fa || null == fa._ItalicButton) return;

            fa._ItalicButton.State = (bool)e.NewValue ? (int)StateButton.States.Checked : (int)StateButton.States.UnChecked;
            fa.OnPropertyChanged("Italic");
        }

        public static readonly DependencyProperty UnderlineProperty = DependencyProperty.Register("Underline", typeof(bool), typeof(BraverenFontAttributeControl), new FrameworkPropertyMetadata(false, OnUnderlineChanged));

        /// <summary>
        /// Indicates if the underline button is in a checked state
        /// </summary>
        public bool Underline
        {
            get { return (bool)GetValue(UnderlineProperty); }
            set { SetValue(UnderlineProperty, value); }
        }
        private static void OnUnderlineChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fa = d as BraverenFontAttributeControl;
            if (null == fa || null == fa._UnderlineButton) return;

            fa._UnderlineButton.State = (bool)e.NewValue ? (int)StateButton.States.Checked : (int)StateButton.States.UnChecked;
            fa.OnPropertyChanged("Underline");
        }

        public static readonly DependencyProperty AlignmentProperty = DependencyProperty.Register("Alignment", typeof(BraverenFontAttributeTextAlignment), typeof(BraverenFontAttributeControl), new FrameworkPropertyMetadata(BraverenFontAttributeTextAlignment.UnSpecified, OnAlignmentChanged));

        /// <summary>
        /// Indicates that one of the alignment buttons are in a checked state
        /// </summary>
        public BraverenFontAttributeTextAlignment Alignment
        {
            get { return (BraverenFontAttributeTextAlignment)GetValue(AlignmentProperty); }
            set { SetValue(AlignmentProperty, value); }
        }
        private static void OnAlignmentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fa = d as BraverenFontAttributeControl;
            // This callback does not bail out on missing buttons; each of the four is updated only
            // if present.
            if (null == fa) return;

            BraverenFontAttributeTextAlignment newtextAlignment = (BraverenFontAttributeTextAlignment)e.NewValue;

            // At most one alignment button ends up checked. UnSpecified leaves all four unchecked.
            if (null != fa._AlignLeftButton)
            {
                fa._AlignLeftButton.State = (newtextAlignment == BraverenFontAttributeTextAlignment.Left) ? (int)StateButton.States.Checked : (int)StateButton.States.UnChecked;
            }
            if (null != fa._AlignRightButton)
            {
                fa._AlignRightButton.State = (newtextAlignment == BraverenFontAttributeTextAlignment.Right) ? (int)StateButton.States.Checked : (int)StateButton.States.UnChecked;
            }
            if (null != fa._AlignCenterButton)
            {
                fa._AlignCenterButton.State = (newtextAlignment == BraverenFontAttributeTextAlignment.Center) ? (int)StateButton.States.Checked : (int)StateButton.States.UnChecked;
            }
            if (null != fa._AlignJustifyButton)
            {
                fa._AlignJustifyButton.State = (newtextAlignment == BraverenFontAttributeTextAlignment.Justify) ? (int)StateButton.States.Checked : (int)StateButton.States.UnChecked;
            }
            fa.OnPropertyChanged("Alignment");
        }

        /// <summary>
        /// This is one converter instance shared by all controls. It turns a selected FontFamily
        /// into the name string stored in FontFamilyName.
        /// </summary>
        private static FontFamilyToNameString FF2NS = new FontFamilyToNameString();

        public static readonly DependencyProperty FontFamilyNameProperty = DependencyProperty.Register("FontFamilyName", typeof(string), typeof(BraverenFontAttributeControl), new FrameworkPropertyMetadata(OnFontFamilyNameChanged));

        /// <summary>
        /// Indicates the current selected fontface
        /// </summary>
        public string FontFamilyName
        {
            get { return (string)GetValue(FontFamilyNameProperty); }
            set { SetValue(FontFamilyNameProperty, value); }
        }
        private static void OnFontFamilyNameChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fa = d as BraverenFontAttributeControl;
            if (null == fa) return;

            // The selector can only select this if one of its items compares equal to a new
            // FontFamily built from the same name.
            var newFamily = new System.Windows.Media.FontFamily((string)e.NewValue);
            if (null != fa._NameSelector)
            {
                fa._NameSelector.SelectedItem = newFamily;
                fa.OnPropertyChanged("FontFamilyName");
            }
         }

         /// <summary>
         /// The default is the system families. OnWin32NamesPropertyChanged replaces it, and may
         /// set it to null while Win32 names are loading.
         /// </summary>
         public static readonly DependencyProperty SupportedFontFamiliesProperty = DependencyProperty.Register("SupportedFontFamilies", typeof(ICollection<System.Windows.Media.FontFamily>), typeof(BraverenFontAttributeControl), new FrameworkPropertyMetadata(Fonts.SystemFontFamilies, OnSupportedFontFamiliesChanged));

        /// <summary>
        /// The control will be supplied with a collection of FontFamilies that can be selected
        /// </summary>
        public ICollection<System.Windows.Media.FontFamily> SupportedFontFamilies
        {
            get { return (ICollection<System.Windows.Media.FontFamily>)GetValue(SupportedFontFamiliesProperty); }
            set { SetValue(SupportedFontFamiliesProperty, value); }
        }
        private static void OnSupportedFontFamiliesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fa = d as BraverenFontAttributeControl;
            if (null != fa)
            {
                fa.OnPropertyChanged("SupportedFontFamilies");
            }
        }

        /// <summary>
        /// Use this to specify if the control should overwrite the supplied supported fonts with Win32 names (true)
        /// or the normal friendly names (false). Unless there is a compelling reason you should set it to true and
        /// install the application with WinFonts.exe utility.
        /// </summary>
        public static readonly DependencyProperty Win32NamesProperty =
            DependencyProperty.Register("Win32Names", typeof(bool), typeof(BraverenFontAttributeControl), new FrameworkPropertyMetadata
                (false, OnWin32NamesPropertyChanged));

        public bool Win32Names
        {
            get { return (bool)GetValue(Win32NamesProperty); }
            set { SetValue(Win32NamesProperty, value); }
        }

        private static void OnWin32NamesPropertyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fa = d as BraverenFontAttributeControl;
            if (null == fa) return;

            var newSetting = (bool)e.NewValue;
            if (newSetting == true)
            {
                // Win32Fonts is static, so all instances share one list. Once it is non-null it is
                // never rebuilt; later instances and later toggles reuse it.
                if (Win32Fonts == null)
                {
                    var i32 = PublicInterface.Get<IFindWin32FontNames>();
                    if (null == i32)
                    {
                        // Without an IFindWin32FontNames, the system families are cached as the
                        // "Win32" list. Later requests therefore use that list and do not look for
                        // the interface again.
                        Win32Fonts = Fonts.SystemFontFamilies;
                    }
                    else
                    {
                        // The names are not ready yet. A lookup is started and this instance waits
                        // for FontNamesReady. Until then SupportedFontFamilies is null, so the
                        // name selector has no fonts to offer.
                        if (false == i32.HasFontNames)
                        {
                            i32.FindFontNames();
                            i32.FontNamesReady += fa.OnWin32FontNamesReady;
                            fa.SupportedFontFamilies = null;
                            return;
                        }
                        else
                        {
                            fa.CreateWin32FontList(i32);
                        }
                    }
                }
                // This is reached when the list already existed or was just built synchronously
                // above.
                fa.SupportedFontFamilies = Win32Fonts;
            }
            else
            {
                // Turning the option off restores the system families, but the cached Win32 list
                // is kept for the next time it is turned on.
                fa.SupportedFontFamilies = Fonts.SystemFontFamilies;
            }
        }

        private void CreateWin32FontList(IFindWin32FontNames i32)
        {
            // Another instance's ready handler may already have built the shared list. Returning
            // here keeps it from being filled twice with duplicate entries.
            if (Win32Fonts != null) return;

            // use a full collection to keep the order 
            Win32Fonts = new System.Collections.ObjectModel.Collection<System.Windows.Media.FontFamily>();

            XmlLanguage userUiLanguage = System.Windows.Markup.XmlLanguage.GetLanguage(
                System.Globalization.CultureInfo.InstalledUICulture.Name);

            // Walk entries of System Drawing's list of installed fonts for user's UI Culture.
            foreach (var systemFont in new InstalledFontCollection().Families)
            {
                // This starts from the family's Name and is replaced by its name in the installed
                // UI culture when that culture is available. That localized name is the key passed
                // to GetWin32FontName.
                string systemFontDisplayName = systemFont.Name;

                if (System.Globalization.CultureInfo.InstalledUICulture != null)
                {
                    systemFontDisplayName = systemFont.GetName(System.Globalization.CultureInfo.InstalledUICulture.LCID);
                }

                if (systemFontDisplayName != null)
                {
                    // See if this font has a Win32Name
                    string win32FontName = i32.GetWin32FontName(systemFontDisplayName);
                    // Fonts with no Win32 name are left out, so the list can hold fewer families
                    // than are installed, or none at all.
                    if (win32FontName != null)
                    {
                        // Make from System Drawing FontFamily to WPF FontFamily.
                        var wpfFontWithDisplayName = new FontFamilyWithDisplayName(systemFontDisplayName);
                        // The WPF family is built from the localized display name, and the Win32
                        // name goes into DisplayName.
                        wpfFontWithDisplayName.DisplayName = win32FontName;
                        Win32Fonts.Add(wpfFontWithDisplayName);
                    }
                }
            }
        }

        private void OnWin32FontNamesReady(object sender, EventArgs e)
        {
            // The sender must be the name finder itself. Any other sender is ignored, and this
            // handler stays subscribed.
            IFindWin32FontNames i32 = sender as IFindWin32FontNames;

            if (null == i32) return;

            this.CreateWin32FontList(i32);

            // Win32Names may have been turned off while the lookup was running. In that case the
            // list is still built but not applied, so the system families set meanwhile stay in
            // place.
            if (Win32Names == true)
            {
                SupportedFontFamilies = Win32Fonts;
            }

            // Unsubscribing makes this handler run once per lookup.
            i32.FontNamesReady -= OnWin32FontNamesReady;
        }

        public static readonly DependencyProperty SelectedFontSizeProperty = DependencyProperty.Register("SelectedFontSize", typeof(UInt32), typeof(BraverenFontAttributeControl), new FrameworkPropertyMetadata(OnSelectedFontSizeChanged));

        /// <summary>
        /// Indicates the selected font size.
        /// </summary>
        public UInt32 SelectedFontSize
        {
            get { return (UInt32)GetValue(SelectedFontSizeProperty); }
            set { SetValue(SelectedFontSizeProperty, value); }
        }
        private static void OnSelectedFontSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fa = d as BraverenFontAttributeControl;
            if (null == fa) return;

            var newSelectedFontSize = (UInt32)e.NewValue;
            if (null != fa._SizeSelector)
            {
                // if the size isn't in their pre-defined selection list then we will blank out the combo slot
                if (false == fa._SizeSelector.Items.Contains(newSelectedFontSize))
                {
                    fa._SizeSelector.SelectedItem = null;
                }
            }
            fa.OnPropertyChanged("SelectedFontSize");
        }

        /// <summary>
        /// This collection is a shared default for every instance that does not set FontSizes. The
        /// size-stepping code expects it to stay in ascending order.
        /// </summary>
        private static readonly ObservableCollection<uint> _DefaulFontSizes = new ObservableCollection<uint> {8, 9, 10, 11, 12, 14, 16, 18, 20, 24, 26, 28, 36, 48, 60, 72, 96, 120, 128, 136, 164 };
        public static readonly DependencyProperty FontSizesProperty = DependencyProperty.Register("FontSizes", typeof(ICollection<uint>), typeof(BraverenFontAttributeControl), new FrameworkPropertyMetadata(_DefaulFontSizes, OnFontSizesChanged));

        /// <summary>
        /// The control will be supplied with a collection of text size that can be selected
        /// </summary>
        public ICollection<uint> FontSizes
        {
            get { return (ICollection<uint>)GetValue(FontSizesProperty); }
            set { SetValue(FontSizesProperty, value); }
        }
        private static void OnFontSizesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fa = d as BraverenFontAttributeControl;
            if (null != fa)
            {
                fa.OnPropertyChanged("FontSizes");
            }
        }

        public static readonly DependencyProperty TextFlowProperty = DependencyProperty.Register("TextFlow", typeof(BraverenFontAttributeTextFlowModes), typeof(BraverenFontAttributeControl), new FrameworkPropertyMetadata(OnTextFlowChanged));

        /// <summary>
        /// Indicates the currently selected text flow mode
        /// </summary>
        public BraverenFontAttributeTextFlowModes TextFlow
        {
            get { return (BraverenFontAttributeTextFlowModes)GetValue(TextFlowProperty); }
            set { SetValue(TextFlowProperty, value); }
        }
        private static void OnTextFlowChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fa = d as BraverenFontAttributeControl;
            if (null == fa) return;

            BraverenFontAttributeTextFlowModes newTextFlow = (BraverenFontAttributeTextFlowModes)e.NewValue;
            if (null != fa._TextFlowSelector)
            {
                fa._TextFlowSelector.SelectedItem = newTextFlow;
            }
            fa.OnPropertyChanged("TextFlow");
        }

        /// <summary>
        /// This list is a shared default for every instance that does not set TextFlowModes.
        /// </summary>
        private static readonly ObservableCollection<BraverenFontAttributeTextFlowModes> _DefaulTextFlowModes = new ObservableCollection<BraverenFontAttributeTextFlowModes> 
        { BraverenFontAttributeTextFlowModes.LeftRightTopBottom, BraverenFontAttributeTextFlowModes.RightLeftTopBottom, BraverenFontAttributeTextFlowModes.TopBottomLeftRight,
          BraverenFontAttributeTextFlowModes.TopBottomRightLeft, BraverenFontAttributeTextFlowModes.BottomTopRightLeft, BraverenFontAttributeTextFlowModes.BottomTopLeftRight,
          BraverenFontAttributeTextFlowModes.LeftRightBottomTop, BraverenFontAttributeTextFlowModes.RightLeftBottomTop };
        public static readonly DependencyProperty TextFlowModesProperty = DependencyProperty.Register("TextFlowModes", typeof(ICollection<BraverenFontAttributeTextFlowModes>), typeof(BraverenFontAttributeControl), new FrameworkPropertyMetadata(_DefaulTextFlowModes, OnTextFlowModesChanged));

        /// <summary>
        /// The control will be supplied with a collection of BraverenFontAttributeTextFlowModes enitities to display that can be selected amon others
        /// </summary>
        public ICollection<BraverenFontAttributeTextFlowModes> TextFlowModes
        {
            get { return (ICollection<BraverenFontAttributeTextFlowModes>)GetValue(TextFlowModesProperty); }
            set { SetValue(TextFlowModesProperty, value); }
        }
        private static void OnTextFlowModesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fa = d as BraverenFontAttributeControl;
            if (null != fa)
            {
                fa.OnPropertyChanged("TextFlowModes");
            }
        }

        public static readonly DependencyProperty CurrentColorProperty = DependencyProperty.Register("CurrentColor", typeof(System.Windows.Media.Color), typeof(BraverenFontAttributeControl), new FrameworkPropertyMetadata(System.Windows.Media.Colors.Black, OnCurrentColorChanged));

        /// <summary>
        /// Indicates the selected font color.
        /// </summary>
        public System.Windows.Media.Color CurrentColor
        {
            get { return (System.Windows.Media.Color)GetValue(CurrentColorProperty); }
            set { SetValue(CurrentColorProperty, value); }
        }
        private static void OnCurrentColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fa = d as BraverenFontAttributeControl;
            if (null == fa) return;

            var newCurrentColor = (System.Windows.Media.Color)e.NewValue;
            if (null != fa._ColorControl)
            {
                fa._ColorControl.CurrentColorHex = newCurrentColor.ToString();
                fa.OnPropertyChanged("CurrentColor");
            }
        }
        /// <summary>
        /// This is true while the color picker reports Sliding. The value is only set from
        /// OnColorPropertyChanged.
        /// </summary>
        public static readonly DependencyProperty ChangingProperty = DependencyProperty.Register("Changing", typeof(bool), typeof(BraverenFontAttributeControl), new FrameworkPropertyMetadata(false));
        public bool Changing
        {
            get { return (bool)GetValue(ChangingProperty); }
            set { SetValue(ChangingProperty, value); }
        }

        /// <summary>
        /// This is a plain CLR property rather than a dependency property, so it raises
        /// PropertyChanged itself. It reapplies the sub-control states only when the value actually
        /// changes.
        /// </summary>
        private BraverenFontAttributeControlInactiveStateAction _InactiveStateAction = BraverenFontAttributeControlInactiveStateAction.Disable;
        /// <summary>
        /// Indicates whether the sub-controls should be Hidden or Disabled when a sub-control is not active
        /// </summary>
        public BraverenFontAttributeControlInactiveStateAction InactiveAction
        {
            get
            {
                return _InactiveStateAction;
            }
            set
            {
                if (_InactiveStateAction != value)
                {
                    _InactiveStateAction = value;
                    OnPropertyChanged("InactiveAction");
                    ShowSubControls();
                }
            }
        }

        /// <summary>
        /// By default every sub-control is active.
        /// </summary>
        public static readonly DependencyProperty ActiveControlsProperty = DependencyProperty.Register("ActiveControls", typeof(BraverenFontAttributeEditMask), typeof(BraverenFontAttributeControl), new FrameworkPropertyMetadata(BraverenFontAttributeEditMask.AllButtons, OnActiveControlsChanged));

        /// <summary>
        /// The list of active controls (i.e. whether they are enabled or disabled).
        /// </summary>
        public BraverenFontAttributeEditMask ActiveControls
        {
            get { return (BraverenFontAttributeEditMask)GetValue(ActiveControlsProperty); }
            set { SetValue(ActiveControlsProperty, value); }
        }
        private static void OnActiveControlsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var fa = d as BraverenFontAttributeControl;
            if (null == fa) return;

            fa.OnPropertyChanged("ActiveControls");
            fa.ShowSubControls();
        }

        /// <summary>
        /// Determines the view & enabled state given the requested sub-control
        /// </summary>
        /// <param name="ac">input sub-control</param>
        private void GetVisbleEnabled(BraverenFontAttributeEditMask ac, ref Visibility v, ref bool e)
        {
            // Both outputs are reset on every call, so a result from the previous sub-control
            // never carries over in ShowSubControls.
            v = Visibility.Visible;
            e = true;

            // A sub-control is active if any of its bits overlap ActiveControls. When inactive,
            // Disable keeps it visible but disabled. Hide uses Hidden, which still reserves its
            // layout space.
            if ((ac & ActiveControls) == BraverenFontAttributeEditMask.None)
            {
                if (_InactiveStateAction == BraverenFontAttributeControlInactiveStateAction.Disable)
                {
                    e = false;
                }
                else
                {
                    v = Visibility.Hidden;
                }
            }
        }

        /// <summary>
        /// This method performs the actual hiding/showing of controls.
        /// </summary>
        private void ShowSubControls()
        {
            // v and e are reused for each group and overwritten by every GetVisbleEnabled call.
            // Each group's lines must therefore follow that group's call.
            Visibility v = Visibility.Visible;
            bool e = true;

            // Bold
            GetVisbleEnabled(BraverenFontAttributeEditMask.Bold, ref v, ref e);
            if (null != _BoldButton)
            {
                _BoldButton.Visibility = v;
                _BoldButton.IsEnabled = e;
                _BoldButton.State = Bold ? (int)StateButton.States.Checked : (int)StateButton.States.UnChecked;

            }

            // Italics
            GetVisbleEnabled(BraverenFontAttributeEditMask.Italics, ref v, ref e);
            if (null != _ItalicButton)
            {
                _ItalicButton.Visibility = v;
                _ItalicButton.IsEnabled = e;
                _ItalicButton.State = Italic ? (int)StateButton.States.Checked : (int)StateButton.States.UnChecked;
            }

            // Underline
            GetVisbleEnabled(BraverenFontAttributeEditMask.Underline, ref v, ref e);
            if (null != _UnderlineButton)
            {
                _UnderlineButton.Visibility = v;
                _UnderlineButton.IsEnabled = e;
                _UnderlineButton.State = Underline ? (int)StateButton.States.Checked : (int)StateButton.States.UnChecked;
            }

            // Alignment
            GetVisbleEnabled(BraverenFontAttributeEditMask.Alignment, ref v, ref e);
            BraverenFontAttributeTextAlignment alignment = Alignment;
            if (null != _AlignLeftButton)
            {
                _AlignLeftButton.Visibility = v;
                _AlignLeftButton.IsEnabled = e;
                _AlignLeftButton.State = (alignment == BraverenFontAttributeTextAlignment.Left) ? (int)StateButton.States.Checked : (int)StateButton.States.UnChecked;
            }
            if (null != _AlignCenterButton)
            {
                _AlignCenterButton.Visibility = v;
                _AlignCenterButton.IsEnabled = e;
                _AlignCenterButton.State = (alignment == BraverenFontAttributeTextAlignment.Center) ? (int)StateButton.States.Checked : (int)StateButton.States.UnChecked;
            }
            if (null != _AlignRightButton)
            {
                _AlignRightButton.Visibility = v;
                _AlignRightButton.IsEnabled = e;
                _AlignRightButton.State = (alignment == BraverenFontAttributeTextAlignment.Right) ? (int)StateButton.States.Checked : (int)StateButton.States.UnChecked;
            }
            if (null != _AlignJustifyButton)
            {
                _AlignJustifyButton.Visibility = v;
                _AlignJustifyButton.IsEnabled = e;
                _AlignJustifyButton.State = (alignment == BraverenFontAttributeTextAlignment.Justify) ? (int)StateButton.States.Checked : (int)StateButton.States.UnChecked;
            }

            // Text Flow
            GetVisbleEnabled(BraverenFontAttributeEditMask.TextFlow, ref v, ref e);
            if (null != _TextFlowSelector)
            {
                _TextFlowSelector.Visibility = v;
                _TextFlowSelector.IsEnabled = e;
                _TextFlowSelector.SelectedItem = TextFlow;
            }

            // Font
            GetVisbleEnabled(BraverenFontAttributeEditMask.Family, ref v, ref e);
            if (null != _NameSelector)
            {
                _NameSelector.Visibility = v;
                _NameSelector.IsEnabled = e;
                if (null != FontFamilyName)
                {
                    var newFamily = new System.Windows.Media.FontFamily(FontFamilyName);
                    _NameSelector.SelectedItem = newFamily;
                }
            }

            // Size
            GetVisbleEnabled(BraverenFontAttributeEditMask.Size, ref v, ref e);
            if (null != _SizeSelector)
            {
                _SizeSelector.Visibility = v;
                _SizeSelector.IsEnabled = e;
                // if the size isn't in their pre-defined selection list then we will blank out the combo slot
                if (false == _SizeSelector.Items.Contains(SelectedFontSize))
                {
                    _SizeSelector.SelectedItem = null;
                }
                else
                {
                    _SizeSelector.SelectedItem = SelectedFontSize;
                }
                // The text is always set, so a size missing from the list is still shown as a
                // number in the combo.
                _SizeSelector.Text = SelectedFontSize.ToString();
            }
            if (null != _IncreaseSizeButton)
            {
                _IncreaseSizeButton.Visibility = v;
                _IncreaseSizeButton.IsEnabled = e;
            }
            if (null != _DecreaseSizeButton)
            {
                _DecreaseSizeButton.Visibility = v;
                _DecreaseSizeButton.IsEnabled = e;
            }

            // Color Picker
            GetVisbleEnabled(BraverenFontAttributeEditMask.Color, ref v, ref e);
            if (null != _ColorControl)
            {
                // Unlike the other parts, the color picker is Collapsed rather than Hidden, so it
                // gives up its layout space.
                _ColorControl.Visibility = v == Visibility.Visible ? Visibility.Visible : Visibility.Collapsed;
                _ColorControl.IsEnabled = e;
                // WPF Color.ToString gives "#AARRGGBB", so black is sent as "#FF000000".
                _ColorControl.CurrentColorHex = CurrentColor.ToString();
                // if the fill type is gradient then set the LastGradientColorString otheriwse the LastSolidColorString
                // this means the next time the user swaps between gradient and solid fill the right color gets entered
                if (_ColorControl.IsGradientMode)
                    _ColorControl.LastGradientColorString = CurrentColor.ToString();
                else
                    _ColorControl.LastSolidColorString = CurrentColor.ToString();
                // The alpha slider is shown only when every bit of the Alpha mask is in
                // ActiveControls.
                _ColorControl.IsAlphaSliderVisibleInSolidMode = ((BraverenFontAttributeEditMask.Alpha & ActiveControls) == BraverenFontAttributeEditMask.Alpha);
            }
        }

        #endregion

        #region Sub Control Handlers

        /// <summary>
        /// A template may be applied more than once. Handlers are detached from the old parts
        /// before each lookup, so old parts stop calling into this control and re-found parts are
        /// not subscribed twice.
        /// </summary>
        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();

            // Bold button
            if (null != _BoldButton)
            {
                _BoldButton.Click -= OnBoldButtonClick;
            }
            _BoldButton = Template.FindName("PART_BoldButton", this) as StateButton;
            if (null != _BoldButton)
            {
                _BoldButton.Click += OnBoldButtonClick;
            }

            // Italics button
            if (null != _ItalicButton)
            {
                _ItalicButton.Click -= OnItalicButtonClick;
            }
            _ItalicButton = Template.FindName("PART_ItalicButton", this) as StateButton;
            if (null != _ItalicButton)
            {
                _ItalicButton.Click += OnItalicButtonClick;
            }

            // Underline button
            if (null != _UnderlineButton)
            {
                _UnderlineButton.Click -= OnUnderlineButtonClick;
            }
            _UnderlineButton = Template.FindName("PART_UnderlineButton", this) as StateButton;
            if (null != _UnderlineButton)
            {
                _UnderlineButton.Click += OnUnderlineButtonClick;
            }

            // Align Left/Center/Right buttons
            if (null != _AlignLeftButton)
            {
                _AlignLeftButton.Click -= OnAlignmentButtonClick;
            }
            _AlignLeftButton = Template.FindName("PART_AlignLeftButton", this) as StateButton;
            if (null != _AlignLeftButton)
            {
                _AlignLeftButton.Click += OnAlignmentButtonClick;
            }

            if (null != _AlignCenterButton)
            {
                _AlignCenterButton.Click -= OnAlignmentButtonClick;
            }
            _AlignCenterButton = Template.FindName("PART_AlignCenterButton", this) as StateButton;
            if (null != _AlignCenterButton)
            {
                _AlignCenterButton.Click += OnAlignmentButtonClick;
            }

            if (null != _AlignRightButton)
            {
                _AlignRightButton.Click -= OnAlignmentButtonClick;
            }
            _AlignRightButton = Template.FindName("PART_AlignRightButton", this) as StateButton;
            if (null != _AlignRightButton)
            {
                _AlignRightButton.Click += OnAlignmentButtonClick;
            }

            if (null != _AlignJustifyButton)
            {
                _AlignJustifyButton.Click -= OnAlignmentButtonClick;
            }
            _AlignJustifyButton = Template.FindName("PART_AlignJustifyButton", this) as StateButton;
            if (null != _AlignJustifyButton)
            {
                _AlignJustifyButton.Click += OnAlignmentButtonClick;
            }

            // Text Flow selector
            if (null != _TextFlowSelector)
            {
                _TextFlowSelector.SelectionChanged -= OnTextFlowSelected;
            }
            _TextFlowSelector = Template.FindName("PART_TextFlow", this) as Selector;
            if (null != _TextFlowSelector)
            {
                _TextFlowSelector.SelectionChanged += OnTextFlowSelected;
            }

            // Font Family selector
            if (null != _NameSelector)
            {
                _NameSelector.SelectionChanged -= OnNameSelected;
            }
            _NameSelector = Template.FindName("PART_Names", this) as Selector;
            if (null != _NameSelector)
            {
                _NameSelector.SelectionChanged += OnNameSelected;
            }

            // Font Size selector
            if (null != _SizeSelector)
            {
                _SizeSelector.SelectionChanged -= OnSizeSelected;
                _SizeSelector.LostFocus -= OnSizeLostFocus;
                _SizeSelector.KeyUp -= OnSizeKeyUp;
            }
            _SizeSelector = Template.FindName("PART_Sizes", this) as BraverenComboBox;
            if (null != _SizeSelector)
            {
                // hook up the selected handler so we can capture the selected steps value
                _SizeSelector.SelectionChanged += OnSizeSelected;

                // hook up the LostFocus event so if the user types something in we can process it
                _SizeSelector.LostFocus += OnSizeLostFocus;

                // hook up the key up event so we can catch the return
                _SizeSelector.KeyUp += OnSizeKeyUp;
            }

            // increase/decrease font size buttons for keyboard users
            if (null != _IncreaseSizeButton)
            {
                _IncreaseSizeButton.Click -= OnIncreaseSizeButtonClick;
            }
            _IncreaseSizeButton = Template.FindName("PART_IncreaseSizeButton", this) as ButtonBase;
            if (null != _IncreaseSizeButton)
            {
                _IncreaseSizeButton.Click += OnIncreaseSizeButtonClick;
            }
            if (null != _DecreaseSizeButton)
            {
                _DecreaseSizeButton.Click -= OnDecreaseSizeButtonClick;
            }
            _DecreaseSizeButton = Template.FindName("PART_DecreaseSizeButton", this) as ButtonBase;
            if (null != _DecreaseSizeButton)
            {
                _DecreaseSizeButton.Click += OnDecreaseSizeButtonClick;
            }

            // Color Picker
            if (null != _ColorControl)
            {
                _ColorControl.PropertyChanged -= OnColorPropertyChanged;
            }
            _ColorControl = Template.FindName("PART_Color", this) as BraverenColorPicker;
            if (null != _ColorControl)
            {
                _ColorControl.PropertyChanged += OnColorPropertyChanged;
            }

            // Values set before the template existed never reached the parts, because the change
            // callbacks return early on null parts. This pushes the current state into the new
            // parts.
            ShowSubControls();
            // This runs after the parts are wired up.
            InitCommands();
        }

        /// <summary>
        /// This one handles the control logic for when the bold button is clicked.
        /// </summary>
        /// <param name="sender">The Button the generated the event.</param>
        /// <param name="e">Not used.  Relevant information is in the sender.</param>
        private void OnBoldButtonClick(object sender, RoutedEventArgs e)
        {
            // This click handler doesn't need to do much since we rely on binding to do most 
            // the update so here we just toggle the boolean.
            Bold = !Bold;
        }

        /// <summary>
        /// This one handles the control logic for when the italic button is clicked.
        /// </summary>
        /// <param name="sender">The Button the generated the event.</param>
        /// <param name="e">Not used.  Relevant information is in the sender.</param>
        private void OnItalicButtonClick(object sender, RoutedEventArgs e)
        {
            // This click handler doesn't need to do much since we rely on binding to do most 
            // the update so here we just toggle the boolean.
            Italic = !Italic;
        }

        /// <summary>
        /// This one handles the control logic for when the underline button is clicked.
        /// </summary>
        /// <param name="sender">The Button the generated the event.</param>
        /// <param name="e">Not used.  Relevant information is in the sender.</param>
        private void OnUnderlineButtonClick(object sender, RoutedEventArgs e)
        {
            // This click handler doesn't need to do much since we rely on binding to do most 
            // the update so here we just toggle the boolean.
            Underline = !Underline;
        }

        /// <summary>
        /// This one handles the control logic for when any of the align buttons are clicked.
        /// </summary>
        /// <param name="sender">The Button the generated the event.</param>
        /// <param name="e">Not used.  Relevant information is in the sender.</param>
        private void OnAlignmentButtonClick(object sender, RoutedEventArgs e)
        {
            // Work out which of the buttons generated the event then set the 
            // appropriate alignment
            if (sender == _AlignLeftButton)
            {
                Alignment = BraverenFontAttributeTextAlignment.Left;
            }
            else if (sender == _AlignCenterButton)
            {
                Alignment = BraverenFontAttributeTextAlignment.Center;
            }
            else if (sender == _AlignRightButton)
            {
                Alignment = BraverenFontAttributeTextAlignment.Right;
            }
            else if (sender == _AlignJustifyButton)
            {
                Alignment = BraverenFontAttributeTextAlignment.Justify;
            }
        }

        /// <summary>
        /// This one handles the control logic for when a new item is selected from the Text Flow Selector.
        /// </summary>
        /// <param name="sender">The Button the generated the event.</param>
        /// <param name="e">Not used.  Relevant information is in the sender.</param>
        private void OnTextFlowSelected(object sender, SelectionChangedEventArgs e)
        {
            // Make sure we've got the right type, some value and then set it.
            if (null == e.AddedItems || 0 == e.AddedItems.Count || !(e.AddedItems[0] is BraverenFontAttributeTextFlowModes?)) return;
            // A boxed enum passes the nullable type test, so only real flow-mode items get this
            // far.
            var mode = e.AddedItems[0] as BraverenFontAttributeTextFlowModes?;
            if (mode.HasValue == true)
                TextFlow = mode.Value;
        }

        /// <summary>
        /// This one does the same stuff as above but for when a new font family is selected.
        /// </summary>
        /// <param name="sender">The Button the generated the event.</param>
        /// <param name="e">Not used.  Relevant information is in the sender.</param>
        private void OnNameSelected(object sender, SelectionChangedEventArgs e)
        {
            if (null == e.AddedItems || 0 == e.AddedItems.Count) return;
            // The selector may hold name strings or FontFamily objects. Both are reduced to a
            // name, and any other item type is ignored.
            if (e.AddedItems[0] is string)
            {
                FontFamilyName = e.AddedItems[0] as string;
            }
            else if (e.AddedItems[0] is System.Windows.Media.FontFamily)
            {
                this.FontFamilyName = (string)FF2NS.Convert(e.AddedItems[0] as System.Windows.Media.FontFamily, typeof(string), null, CultureInfo.CurrentCulture);
            }
        }

        /// <summary>
        /// Handles the problem of capturing the selected font size from the size selection combo box.
        /// </summary>
        /// <param name="sender">The Button the generated the event.</param>
        /// <param name="e">Not used.  Relevant information is in the sender.</param>
        private void OnSizeSelected(object sender, SelectionChangedEventArgs e)
        {
            // Only boxed uint items are accepted. A boxed int from a differently typed list is
            // ignored.
            if (null == e.AddedItems || 0 == e.AddedItems.Count || !(e.AddedItems[0] is UInt32?)) return;

            var fontsize = e.AddedItems[0] as UInt32?;
            if (fontsize.HasValue == true)
                SelectedFontSize = fontsize.Value;
        }

        /// <summary>
        /// Handle the scenario when the user focus is moved away from the font size combo box. We'll check
        /// if the user has actually entered a valid number and if so set it otherwise we'll restore
        /// whatever the last setting was.
        /// </summary>
        /// <param name="sender">The Button the generated the event.</param>
        /// <param name="e">Not used.  Relevant information is in the sender.</param>
        private void OnSizeLostFocus(object sender, RoutedEventArgs e)
        {
            UInt32 size;
            // Text that is empty, negative, non-numeric, fractional or above 4294967295 fails to
            // parse. In that case the last committed size is shown again.
            if (UInt32.TryParse(_SizeSelector.Text, out size))
            {
                SelectedFontSize = size;
            }
            else
            {
                _SizeSelector.Text = this.SelectedFontSize.ToString();
            }
        }

        /// <summary>
        /// Handle what happens when the user hits RETURN in the font size combo box. This is similar
        /// to above so we can arguably have a single function perform both tasks. However, at a later date
        /// we might do other things when losing focus so I've left it like this.
        /// </summary>
        /// <param name="sender">The Button the generated the event.</param>
        /// <param name="e">Not used.  Relevant information is in the sender.</param>
        private void OnSizeKeyUp(object sender, KeyEventArgs e)
        {
            // Only Return commits the typed size. Other keys leave the text as typed until focus
            // is lost.
            if (e.Key != Key.Return) return;

            UInt32 size;
            if (UInt32.TryParse(_SizeSelector.Text, out size))
            {
                SelectedFontSize = size;
            }
            else
            {
                _SizeSelector.Text = this.SelectedFontSize.ToString();
            }
        }

        /// <summary>
        /// Handle what happens when the Increase font siza button is pushed. If the current size doesn't match one
        /// in our current shortcut list of sizes then we set it to the next available size after the closest size match
        /// that's bigger than the current size. If there is no bigger size then we'll increment it by 10. 
        /// The code can support sizes that change between 1-10, although in reality this probably won't be
        /// meaningful to the user.
        /// 8,	9,	10,	11,	12,	14,	16,	18,	20,	24,	26,	28,	36,	48,	60,	72,	96,	120,	128,136,164
        /// </summary>
        /// <param name="sender">The Button the generated the event.</param>
        /// <param name="e">Not used.  Relevant information is in the sender.</param>
        private void OnIncreaseSizeButtonClick(object sender, RoutedEventArgs e)
        {
            UInt32 newsize;
            // The typed text is parsed first, so stepping starts from a value the user typed but
            // has not committed yet. If the text does not parse as an unsigned number, the
            // committed SelectedFontSize is used instead.
            if (false == UInt32.TryParse(_SizeSelector.Text, out newsize))
            {
                newsize = SelectedFontSize;
            }

            // This takes the first preset larger than the current size, so it relies on FontSizes
            // being in ascending order. For example, typed 13 steps to 14 and 12 steps to 14. An
            // unsorted collection would jump to whichever larger value comes first.
            foreach (UInt32 fontSize in this.FontSizes)
            {
                if (newsize < fontSize)
                {
                    this.SetSizeSelectorValue(fontSize);
                    SelectedFontSize = fontSize;
                    return;
                }
            }

            // No preset is larger than the current size, so the size rounds up to the next
            // multiple of 10. For example, 164 becomes 164 + 10 - 4 = 170, 170 becomes 180, and
            // 175 becomes 180. With an empty FontSizes, 0 becomes 10.
            this.SetSizeSelectorValue(newsize + 10 - (newsize % 10));
            SelectedFontSize = newsize + 10 - (newsize % 10);
        }

        /// <summary>
        /// The converse of the above except that if we go below the lopwest value then we'll decrement by
        /// 1. We don't allow the minimum font size to be < 2.
        /// </summary>
        /// <param name="sender">The Button the generated the event.</param>
        /// <param name="e">Not used.  Relevant information is in the sender.</param>
        private void OnDecreaseSizeButtonClick(object sender, RoutedEventArgs e)
        {
            // Returning for sizes 0 and 1 stops the single-step decrement from going below 1. It
            // also keeps the unsigned subtraction at the end from wrapping around to 4294967295.
            if (SelectedFontSize < 2)
                return;

            UInt32 newsize;
            if (false == UInt32.TryParse(_SizeSelector.Text, out newsize))
            {
                newsize = SelectedFontSize;
            }
            // ICollection has no indexer, so the sizes are copied into an array to allow walking
            // backwards by index.
            UInt32[] fontSizes = new UInt32[FontSizes.Count];
            this.FontSizes.CopyTo(fontSizes, 0);

            // Above the preset range, the size steps down by 10. This depends on the last element
            // being the largest preset. For example, with 164 last, 180 becomes 170 and 175
            // becomes 165. At 170 the result 160 is not above 164, so the loop below picks 164
            // instead. The newsize > 10 test keeps the unsigned subtraction from wrapping, and the
            // Length test keeps the index from being -1.
            if (fontSizes.Length != 0 && newsize > 10 && (newsize - 10) > fontSizes[fontSizes.Length-1])
            {
                this.SetSizeSelectorValue(newsize - 10);
                SelectedFontSize = newsize - 10;
                return;
            }

            // FontSizes is sorted ascending, select the largest size smaller than current size.
            for (int i = fontSizes.Length - 1; i >= 0; i--)
            {
                if (fontSizes[i] < newsize)
                {
                    this.SetSizeSelectorValue(fontSizes[i]);
                    SelectedFontSize = fontSizes[i];
                    return;
                }
            }

            // This decrements by one below the preset range, for example 8 becomes 7. The guard at
            // the top means SelectedFontSize is at least 2 here, so the result is at least 1 and
            // never wraps.
            SetSizeSelectorValue(SelectedFontSize - 1);
            SelectedFontSize -= 1;
        }


        /// <summary>
        /// Pretty self explanatory.
        /// </summary>
        /// <param name="value"></param>
        private void SetSizeSelectorValue(UInt32 value)
        {
            // Selection and text are both set, so the combo shows the number even when the value
            // is not in the list.
            _SizeSelector.SelectedItem = value;
            _SizeSelector.Text = value.ToString();
        }


        /// <summary>
        /// This one is the event handler that is called when the COLOR PICKER control indicates that
        /// a property has changed.
        /// </summary>
        /// <param name="sender">The instance of COLOR PICKER that has changed</param>
        /// <param name="e">The property that changed</param>
        private void OnColorPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var cp = sender as BraverenColorPicker;
            if (null == cp) return;

            if (e.PropertyName == "CurrentColorHex")
            {
                var newCurrentColor = ColorSpaceHelper.HexToColor(cp.CurrentColorHex);
                // Setting CurrentColor writes the hex back into the picker, which raises
                // CurrentColorHex again. This equality test ends that loop.
                if (CurrentColor != newCurrentColor)
                    CurrentColor = newCurrentColor;
            }
            else if (e.PropertyName == "Sliding")
            {
                // Changing mirrors the picker's Sliding flag, so listeners can tell that a color
                // drag is still in progress.
                if (Changing != cp.Sliding)
                    Changing = cp.Sliding;
            }
        }

        #endregion

        #region Commands

        public ModelCommand BoldCommand
        {
            get;
            set;
        }

        private void BoldCommandExecute(object Parameter)
        {
            this.Bold = !this.Bold;
        }

        private bool BoldCommandCanExecute(object Parameter)
        {
            Visibility v = Visibility.Visible;
            bool e = true;
            // The command is available only while the bold sub-control is enabled, according to
            // the same rules that drive the button.
            GetVisbleEnabled(BraverenFontAttributeEditMask.Bold, ref v, ref e);
            return e;
        }

        public ModelCommand ItalicsCommand
        {
            get;
            set;
        }

        private void ItalicsCommandExecute(object Parameter)
        {
            this.Italic = !this.Italic;
        }

        private bool ItalicsCommandCanExecute(object Parameter)
        {
            Visibility v = Visibility.Visible;
            bool e = true;
            GetVisbleEnabled(BraverenFontAttributeEditMask.Italics, ref v, ref e);
            return e;
        }

        public ModelCommand UnderlineCommand
        {
            get;
            set;
        }

        private void UnderlineCommandExecute(object Parameter)
        {
            this.Underline = !this.Underline;
        }

        private bool UnderlineCommandCanExecute(object Parameter)
        {
            Visibility v = Visibility.Visible;
            bool e = true;
            GetVisbleEnabled(BraverenFontAttributeEditMask.Underline, ref v, ref e);
            return e;
        }

        private void InitCommands()
        {
            ViewCommand viewCommand;
            // The commands are registered once per control. A reapplied template finds the
            // existing entry and returns.
            if (null != CommandRegistry.GetViewCommands(this)) return;
            var viewCommands = new ViewCommandList();

            viewCommand = new ViewCommand(
                "BraverenFontAttributeControl.Bold",
                "BraverenFontAttributeControl.Bold",
                null,
                new ContextGesture(CommandRegistry.DefaultContext, Key.B, ModifierKeys.Control));
            viewCommand.Command = new ModelCommand(BoldCommandExecute, BoldCommandCanExecute);
            viewCommands.Add(viewCommand);

            viewCommand = new ViewCommand(
                "BraverenFontAttributeControl.Italics",
                "BraverenFontAttributeControl.Italics",
                null,
                new ContextGesture(CommandRegistry.DefaultContext, Key.I, ModifierKeys.Control));
            viewCommand.Command = new ModelCommand(ItalicsCommandExecute, ItalicsCommandCanExecute);
            viewCommands.Add(viewCommand);

            viewCommand = new ViewCommand(
                "BraverenFontAttributeControl.Underline",
                "BraverenFontAttributeControl.Underline",
                null,
                new ContextGesture(CommandRegistry.DefaultContext, Key.U, ModifierKeys.Control));
            viewCommand.Command = new ModelCommand(UnderlineCommandExecute, UnderlineCommandCanExecute);
            viewCommands.Add(viewCommand);

            CommandRegistry.SetViewCommands(this, viewCommands);
        }

        #endregion
    }
}
