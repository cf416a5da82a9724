/*
 * Keeps a bindable picture of the titler's current selection (font family, size, style flags,
 * alignment, flow and editable text) and turns UI commands into title commands. Change
 * notifications reach OnTitleChangedUIThread, which re-reads the adapter's titler through
 * CalculateCurrentFont and CalculateTextField and writes the results into properties that raise
 * PropertyChanged. Most font commands go through SetCurrentFontCommand, which builds an
 * ISetTextLayerFontTitleCommand and runs it on CommandSequence. Live-text keys call titler
 * text-layer methods directly, and CommitTextCommand later records them as one edit command.
 * _allowFontCmdUpdate is cleared while the model copies titler state into its own properties, so
 * SetCurrentFontCommand ignores commands fired during that time, and family checks use a lazily
 * fetched font-name service whose FontNamesReady event re-checks the current family.
 */
namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows.Media;
    using System.Windows.Input;
    using System.Windows.Media;

    using Braveren.AppFramework;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.EditorComponents;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.ElromexTools;
    using Braveren.TaltaNia;

    using ICommand = System.Windows.Input.ICommand;

    /// <summary>
    /// One instance serves one title editor, but the font size limits it checks against are static
    /// and therefore shared by every instance.
    /// </summary>
    public class FontAttributesModel : BaseTitleEditorModel, IFontAttributesModel
    {
        #region Construction & Destruction

        /// <summary>
        /// Only the four size-step commands get CanExecute predicates; every other command is
        /// always executable and checks its parameter inside Execute instead.
        /// </summary>
        public FontAttributesModel()
        {
            _fontSizeCommand = new ModelCommand(FontSizeCommandExecute);
            _fontFamilyCommand = new ModelCommand(FontFamilyCommandExecute);

            _incrementRelativeFontSize = new ModelCommand(IncrementRelativeFontSizeExecute, IncrementRelativeFontSizeCanExecute);
            _incrementFontSizeBySinglePoint = new ModelCommand(IncrementFontSizeBySinglePointExecute, IncrementFontSizeBySinglePointCanExecute);
            _decrementRelativeFontSize = new ModelCommand(DecrementRelativeFontSizeExecute, DecrementRelativeFontSizeCanExecute);
            _decrementFontSizeBySinglePoint = new ModelCommand(DecrementFontSizeBySinglePointExecute, DecrementFontSizeBySinglePointCanExecute);

            _italicFontCommand = new ModelCommand(ItalicFontCommandExecute);
            _boldFontCommand = new ModelCommand(BoldFontCommandExecute);
            _underlineFontCommand = new ModelCommand(UnderlineFontCommandExecute);
            _strikeThroughFontCommand = new ModelCommand(StrikeThroughFontCommandExecute);
            _textAlignCommand = new ModelCommand(TextAlignCommandExecute);
            _textFlowCommand = new ModelCommand(TextFlowCommandExecute);
            _liveTextKeyDownCommand = new ModelCommand(LiveTextKeyDownCommandExecute);

            // Reading the property fetches and caches the service, so this check also resolves it;
            // when no service is registered nothing is subscribed and later reads try the lookup
            // again.
            if (FindWin32FontNamesInterface != null)
                FindWin32FontNamesInterface.FontNamesReady += OnFontNamesReady;

            _inShutdown = false;
        }

        #endregion

        #region IDynamicEditor Members

        public override string Description
        {
            get { return "Font Attributes Model"; }
        }

        #region Shutdown()

        /// <summary>
        /// _inShutdown is set first so TextSelectionUpdate stops forwarding selections, and the
        /// FontNamesReady handler is removed so the service no longer reaches this model; the
        /// method returns true whatever the base call does.
        /// </summary>
        public override bool Shutdown()
        {
            _inShutdown = true;

            if (FindWin32FontNamesInterface != null)
                FindWin32FontNamesInterface.FontNamesReady -= OnFontNamesReady;

            base.Shutdown();
            MemDebug.ShouldCollect(this, "TitleEditorModel", typeof(FontAttributesModel).Name + " Model");

            return true;
        }

        #endregion

        #region OnXXX()

        /// <summary>
        /// Flags are gathered over the whole batch, so many SelectSet, FontCurrent or TextChange
        /// entries still cause only one recalculation of each kind after the loop. SceneChange
        /// reinitializes at once, and a batch holding SceneChange plus SelectSet recalculates again
        /// afterwards. SelectClear refreshes only the text fields and leaves the font values as
        /// they were; ObjectAdded, ObjectDeleted and unlisted types change nothing.
        /// </summary>
        public override void OnTitleChangedUIThread(TitleChangedEventArgs changedArgs)
        {
            base.OnTitleChangedUIThread(changedArgs);

            bool updateCurrentFont = false;
            bool updateTextField = false;

            foreach ( TitleChangedInfo changeInfo in changedArgs.ChangedObjectIds )
            {
                switch ( changeInfo.type )
                {
                    case TitlerNotificationTypes.SceneChange:
                        InitializeModel();
                        break;

                    case TitlerNotificationTypes.SelectSet:
                        updateCurrentFont = true;
                        updateTextField = true;
                        break;

                    case TitlerNotificationTypes.FontCurrent:
                        updateCurrentFont = true;
                        updateTextField = true;
                        break;

                    case TitlerNotificationTypes.TextChange:
                        updateCurrentFont = true;
                        updateTextField = true;
                        break;

                    case TitlerNotificationTypes.SelectClear:
                        updateTextField = true;
                        break;

                    case TitlerNotificationTypes.ObjectAdded:
                        break;

                    case TitlerNotificationTypes.ObjectDeleted:
                        break;
                }
            }

            if ( updateCurrentFont )
                CalculateCurrentFont();
            if ( updateTextField )
                CalculateTextField();
        }

        /// <summary>
        /// A null summary from the titler only disables font selection and returns, so every other
        /// property keeps its previous value; alignment and flow are likewise copied only when the
        /// titler reports something other than Unknown.
        /// </summary>
        private void CalculateCurrentFont() 
        {
            if ( Adapter == null ) { return; }

            IFontDetails currentFont = Adapter.Titler.CalculateCurrentFont();

            if ( currentFont == null )
            {
                IsFontSelectionEnabled = false;
                return;
            }

            // Calculate Text Alignment and Text Flow
            TextAlignTypes textAlignType = Adapter.Titler.CalculateTextAlignType();
            if ( textAlignType != TextAlignTypes.Unknown )
                TextAlignType = textAlignType;

            TextFlowTypes textFlowType = Adapter.Titler.CalculateTextFlowType();
            if ( textFlowType != TextFlowTypes.Unknown )
                TextFlowType = textFlowType;

            // Selection counts as editable only when the titler reports both a family name and a
            // non-zero point height.
            if ( string.IsNullOrEmpty( currentFont.FontFamily ) || currentFont.PointsHeight == 0 )
                IsFontSelectionEnabled = false;
            else
                IsFontSelectionEnabled = true;

            // Writes from here to the restore below come from the titler, so any command a bound
            // control fires in reaction is dropped by SetCurrentFontCommand's first check instead
            // of being sent back.
            _allowFontCmdUpdate = false;

            // A selection mixing families sets _isFontFamilyBlank before SetFontFamily("") so
            // UpdateFontFamily's blank branch accepts the empty name. When the name list is not
            // loaded the range check accepts "" first and sets IsFontFamilyValid back to true. An
            // empty family with no mix leaves the blank flag and the stored name unchanged and
            // only marks the family invalid.
            if ( currentFont.DoesSelectionInludeOtherFontFamilies )
            {
                _isFontFamilyBlank = true;
                IsFontFamilyValid = false;
                SetFontFamily("");
            }
            else if ( string.IsNullOrEmpty( currentFont.FontFamily ) )
                IsFontFamilyValid = false;
            else
            {
                // The blank flag is cleared first, so an unknown name takes UpdateFontFamily's
                // error branch and SetFontFamily stores DefaultFontFamily instead.
                _isFontFamilyBlank = false;
                IsFontFamilyValid = true;
                SetFontFamily(currentFont.FontFamily);
            }

            // Calculate Font Size
            int oldFontSize = FontSize;
            // The old size and validity are kept so the step commands' CanExecute is re-queried
            // only when either one actually changes.
            bool oldIsFontSizeValid = IsFontSizeValid;

            // -1 marks a size mix; with _isFontSizeBlank set, the FontSize setter stores it even
            // when it lies outside the limits instead of throwing. A point height of 0 only marks
            // the size invalid and keeps the previous value.
            if ( currentFont.DoesSelectionIncludeOtherFontSizes )
            {
                _isFontSizeBlank = true;
                IsFontSizeValid = false;
                FontSize = -1;
            }
            else if ( currentFont.PointsHeight == 0 )
                IsFontSizeValid = false;
            else
            {
                // With the blank flag cleared, an out-of-range height makes the setter throw, and
                // the catch substitutes DefaultFontSize. For example, with limits 8 and 144 a
                // height of 200 is rejected and the size becomes 72.
                _isFontSizeBlank = false;
                IsFontSizeValid = true;
                try
                {
                    FontSize = currentFont.PointsHeight;
                }
                catch
                {
                    FontSize = DefaultFontSize;
                }
            }

            // Calculate Font Bold, Italic, Underline & Strikethrough types
            if ( currentFont.DoesSelectionIncludeOtherFontBolds )
                IsBold = null;
            else
                IsBold = currentFont.IsBold;

            // As for bold, null marks a selection holding both values; the toggle commands later
            // turn null into false.
            if ( currentFont.DoesSelectionIncludeOtherFontItalics )
                IsItalic = null;
            else
                IsItalic = currentFont.IsItalic;

            if ( currentFont.DoesSelectionIncludeOtherFontUnderlines )
                IsUnderline = null;
            else
                IsUnderline = currentFont.IsUnderline;

            // Strikethrough has no mixed state here and always takes the value the titler reports.
            IsStrikeThrough = currentFont.IsStrikeThrough;
            // The flag is restored before the CanExecute refresh so the step commands are
            // evaluated against the final size.
            _allowFontCmdUpdate = true;

            if ( oldFontSize != FontSize || oldIsFontSizeValid != IsFontSizeValid )
                UpdateCanExecuteStatusIncDecCmds();
        }

        /// <summary>
        /// SelectionCount is read first because it decides whether SelectionStart holds the caret
        /// position (nothing selected) or the start of the selection.
        /// </summary>
        private void CalculateTextField()
        {
            if ( Adapter == null ) { return; }

            SelectionCount = (int)Adapter.Titler.TextLayer_GetSelectCount();
            if ( SelectionCount == 0 )
                SelectionStart = (int)Adapter.Titler.TextLayer_GetCurrentCursor();
            else
                SelectionStart = (int)Adapter.Titler.TextLayer_GetSelectStart();

            // Text is exposed only when exactly one object is selected and that object is a text
            // layer.
            if ( Adapter.Titler.GetSelectedObjectCount() == 1 && Adapter.Titler.GetObjectType( Adapter.Titler.GetSelectedObject((uint)0) ) == TitlerObjectTypes.Text )
            {
                IsTextEditable = true;
                // The skip flag is held while Text is assigned, so selection updates the bound
                // text box reports in reaction are not sent back to the titler by
                // TextSelectionUpdate.
                _skipTextSelectionUpdate = true;
                Text = Adapter.Titler.TextLayer_GetText();
                _skipTextSelectionUpdate = false;
            }
            else
            {
                IsTextEditable = false;
                Text = string.Empty;
            }
        }

        #endregion

        #region Misc()

        /// <summary>
        /// Both limits are set to 72 so that only 72 passes the range check until InitializeModel
        /// reads the titler's limits; that is what lets SetDefaultFonts assign FontSize = 72
        /// without throwing.
        /// </summary>
        public override void ResetModel()
        {
            _minFontSize = DefaultFontSize;
            _maxFontSize = DefaultFontSize;

            SetDefaultFonts();

            IsFontSelectionEnabled = false;
            IsTextEditable = false;
        }

        /// <summary>
        /// The order matters: the limits are read first so that the default size and
        /// CalculateCurrentFont are checked against the titler's range. The defaults are then
        /// overwritten by the selection's values. The font-name search starts last, and its
        /// FontNamesReady event later re-checks the family.
        /// </summary>
        public override void InitializeModel()
        {
            if ( Adapter == null ) { return; }

            _minFontSize = (int)Adapter.Titler.GetFontMinSize();
            _maxFontSize = (int)Adapter.Titler.GetFontMaxSize();

            SetDefaultFonts();
            
            CalculateCurrentFont();
            CalculateTextField();

            if ( FindWin32FontNamesInterface != null )
                FindWin32FontNamesInterface.FindFontNames();
        }

        public override void OnDocumentSet()
        {
        }

        protected override void ForceDocumentUpdate()
        {
        }

        #endregion
        #endregion

        #region IFontAttributes Members

        #region FontFamily

        public bool IsFontFamilyValid
        {
            get { return _isFontFamilyValid; }
            private set { _isFontFamilyValid = value; OnPropertyChanged("IsFontFamilyValid"); }
        }

        /// <summary>
        /// Falls back to a fixed family name when no font-name service is registered.
        /// </summary>
        public string DefaultFontFamily
        {
            get 
            {
               if (FindWin32FontNamesInterface != null)
                    return FindWin32FontNamesInterface.DefaultFontFamily;

               return "Times New Roman";
            }
        }

        /// <summary>
        /// Never throws: if UpdateFontFamily rejects the name, DefaultFontFamily is stored without
        /// being checked and IsFontFamilyValid stays false from the rejection.
        /// </summary>
        private void SetFontFamily(string fontfamily)
        {
            if (UpdateFontFamily(fontfamily))
                return;

            _fontFamily = DefaultFontFamily;

            ResDebug.wPrintf(RD.User, RD.Error, "SetFontFamily(). Invalid Font: " + fontfamily + "Using default font: " + _fontFamily + "\n");

            OnPropertyChanged("FontFamily");
        }

        /// <summary>
        /// There are three outcomes. A name the service accepts is stored as valid. A name that
        /// fails while _isFontFamilyBlank is set is stored anyway, marked invalid, and still
        /// reported as success, so SetFontFamily does not substitute the default. Any other name
        /// stores nothing and returns false. IsFontFamilyValid raises PropertyChanged in every
        /// branch because its setter has no equality check.
        /// </summary>
        private bool UpdateFontFamily(string fontfamily)
        {
            bool isParamValid = false; // were we able to set FontFamily to the parameter value?

            if (IsFontFamilyWithinValidRange(fontfamily))
            {                
                IsFontFamilyValid = true;
                ResDebug.wPrintf(RD.User, RD.Info, "UpdateFontFamily() - Font family changed, found in map, new value = " + fontfamily + "\n");

                _fontFamily = fontfamily;                               
                isParamValid = true;
                OnPropertyChanged("FontFamily");
            }
            else if (_isFontFamilyBlank)
            {               
                IsFontFamilyValid = false;
                ResDebug.wPrintf(RD.User,RD.Info, "UpdateFontFamily() - Font family changed, font family blank, new value = " + fontfamily + "\n");
                
                _fontFamily = fontfamily;                              
                isParamValid = true;
                OnPropertyChanged("FontFamily");
            }
            else
            {               
                IsFontFamilyValid = false;
                ResDebug.wPrintf(RD.User, RD.Error, "UpdateFontFamily() - Invalid Font:" + fontfamily + "\n");
                isParamValid = false;
            }

            return isParamValid;
        }

        /// <summary>
        /// The lookup result is cached only when non-null, so each access repeats the lookup until
        /// a service is found.
        /// </summary>
        IFindWin32FontNames FindWin32FontNamesInterface
        {
            get
            {
                if ( _findFontWin32NamesInterface == null )
                    _findFontWin32NamesInterface = PublicInterface.Get<IFindWin32FontNames>();
                return _findFontWin32NamesInterface;
            }
        }

        /// <summary>
        /// The public write path only stores the value and sends no command; a rejected name throws
        /// and _fontFamily keeps its previous value, with no default substituted.
        /// </summary>
        public string FontFamily
        {
            get { return _fontFamily; }
            set 
            {
                if ( !UpdateFontFamily(value) )
                {
                    ResDebug.wPrintf( RD.User, RD.Error, "FontFamily Property Exception. Invalid Font:" + value + "\n" );
                    throw new Exception("invalid font family");
                }
            }
        }

        #endregion

        #region FontSize

        public bool IsFontSizeValid
        {
            get { return _isFontSizeValid; }
            private set { _isFontSizeValid = value; OnPropertyChanged("IsFontSizeValid"); }
        }

        public int DefaultFontSize
        {
            get { return _defaultFontSize; }
        }

        /// <summary>
        /// An in-range value sets IsFontSizeValid, which raises PropertyChanged even when the size
        /// is unchanged, before the equality check. An out-of-range value is stored only while
        /// _isFontSizeBlank is set. Otherwise the setter marks the size invalid and throws without
        /// changing _fontSize; with limits 8 and 144, 150 throws and 144 is accepted.
        /// </summary>
        public int FontSize
        {
            get { return _fontSize; }
            set
            {
                if ( IsFontSizeWithinValidRange(value) )
                {
                    IsFontSizeValid = true;

                    if ( _fontSize == value )
                        return;

                    ResDebug.wPrintf(RD.User, RD.Info, "font size change, new value = " + value + "\n");
                    _fontSize = value;
                    OnPropertyChanged("FontSize");
                }
                else if (_isFontSizeBlank)
                {
                    IsFontSizeValid = false;
                    _fontSize = value;
                    OnPropertyChanged("FontSize");
                }
                else
                {
                    IsFontSizeValid = false;
                    throw new Exception("invalid font size");
                }
            }
        }

        #endregion

        #region Italic, Bold, Underline

        /// <summary>
        /// Null means the selection mixes bold and regular text; setting the property only updates
        /// the model and sends nothing to the titler.
        /// </summary>
        public bool? IsBold
        {
            get { return _isBold; }
            set
            {
                if (_isBold == value)
                    return;

                _isBold = value;
                OnPropertyChanged("IsBold");
            }
        }

        public bool? IsItalic
        {
            get { return _isItalic; }
            set
            {
                if (_isItalic == value)
                    return;

                _isItalic = value;
                OnPropertyChanged("IsItalic");
            }
        }

        public bool? IsUnderline
        {
            get { return _isUnderline; }
            set
            {
                if (_isUnderline == value)
                    return;

                _isUnderline = value;
                OnPropertyChanged("IsUnderline");
            }
        }

        public bool IsStrikeThrough
        {
            get { return _isStrikeThrough; }
            set
            {
                if ( _isStrikeThrough == value )
                    return;

                _isStrikeThrough = value;
                OnPropertyChanged("IsStrikeThrough");
            }
        }

        #endregion

        #region Text Align & Text Flow

        /// <summary>
        /// Setting this only updates the bound value; TextAlignCommand is what changes the titler.
        /// </summary>
        public TextAlignTypes TextAlignType
        {
            get { return _textAlignType; }
            internal set
            {
                if ( value == _textAlignType )
                    return;

                _textAlignType = value;
                OnPropertyChanged("TextAlignType");
            }
        }

        public TextFlowTypes TextFlowType
        {
            get { return _textFlowType; }
            internal set
            {
                if ( value == _textFlowType )
                    return;

                _textFlowType = value;
                OnPropertyChanged("TextFlowType");
            }
        }

        #endregion

        #endregion
        #region Commands

        /// <summary>
        /// Raised with a null argument from OnCommandExecuted, and only after font commands.
        /// </summary>
        internal event CommandCompletedEventHandler CommandCompleted;

        #region Font family

        public ICommand FontFamilyCommand
        {
            get { return  _fontFamilyCommand; }
        }

        /// <summary>
        /// Non-string parameters and names that fail the service check are dropped without touching
        /// any state. IsFontFamilyValid is set before sending because SetCurrentFontCommand copies
        /// the family only when it is true.
        /// </summary>
        private void FontFamilyCommandExecute(object parameter)
        {
            if (!(parameter is string))
                return;

            string Family = parameter as string;

            if (IsFontFamilyWithinValidRange(Family))
            {
                IsFontFamilyValid = true;
                ResDebug.wPrintf(RD.User, RD.Info, "new font family: " + Family + "\n");
                SetCurrentFontCommand(Family, null, null, null, null, null, null, null);
            }
        }

        #endregion

        #region Font size

        public ICommand FontSizeCommand
        {
            get { return _fontSizeCommand; }
        }

        /// <summary>
        /// Only a boxed int is accepted. IsFontSizeValid is set so SetCurrentFontCommand copies the
        /// size, while FontSize itself is not written here.
        /// </summary>
        private void FontSizeCommandExecute(object parameter)
        {
            if (!(parameter is int))
                return; 

            int font_size = (int)parameter;

            if ( IsFontSizeWithinValidRange(font_size) )
            {
                IsFontSizeValid = true;
                ResDebug.wPrintf(RD.User, RD.Info, "new font size, new value = " + font_size + "\n");
                SetCurrentFontCommand(null, font_size, null, null, null, null, null, null);
            }
        }

        public ICommand IncrementRelativeFontSize
        {
            get { return _incrementRelativeFontSize; }
        }

        private void IncrementRelativeFontSizeExecute(object parameter)
        {
            ResDebug.wPrintf(RD.User, RD.Info, "increment relative font size\n");
            SetCurrentFontCommand(null, null, true, null, null, null, null, null);
        }

        /// <summary>
        /// Requires the feature flag and an adapter. While the size is invalid (for example a mix
        /// shown as -1) the command stays enabled without any range check. Otherwise it asks the
        /// titler for the next larger size from FontSize and allows growth only if that size is
        /// within the limits.
        /// </summary>
        private bool IncrementRelativeFontSizeCanExecute(object Parameter)
        {
            if (!IsFeatureEnabled[PixieFeatureenum.AVX5881c_DLHD_Titler_8bit_Alpha_Branding_Channels_480_and_576_Feature.ToString()])
                return false;

            if (Adapter == null)
                return false;

            return !IsFontSizeValid || IsFontSizeWithinValidRange(Adapter.Titler.GetFontGrowSize(FontSize));
        }

        public ICommand IncrementFontSizeBySinglePoint
        {
            get { return _incrementFontSizeBySinglePoint; }
        }

        /// <summary>
        /// The increment goes through the FontSize setter, which throws if the result leaves the
        /// range; the CanExecute check keeps bound controls from reaching that case. For example,
        /// 72 becomes 73, and 73 is sent as an explicit size.
        /// </summary>
        private void IncrementFontSizeBySinglePointExecute(object parameter)
        {
            FontSize += 1;
            ResDebug.wPrintf(RD.User, RD.Info, "font size increment, new value = " + FontSize + "\n");
            SetCurrentFontCommand(null, FontSize, null, null, null, null, null, null);
        }

        /// <summary>
        /// Tests the size one point up; for the mix marker -1 this tests 0.
        /// </summary>
        private bool IncrementFontSizeBySinglePointCanExecute(object Parameter)
        {
            if ( Adapter == null )
                return false;

            return IsFontSizeWithinValidRange(FontSize + 1);
        }

        public ICommand DecrementRelativeFontSize
        {
            get { return _decrementRelativeFontSize; }
        }

        /// <summary>
        /// Sends only the shrink flag; SetCurrentFontCommand uses it only when no explicit size is
        /// passed, which is always the case here.
        /// </summary>
        private void DecrementRelativeFontSizeExecute(object parameter)
        {
            ResDebug.wPrintf(RD.User, RD.Info, "decrement relative font size\n");
            SetCurrentFontCommand(null, null, null, true, null, null, null, null);
        }

        /// <summary>
        /// Mirrors the relative increment check, using the titler's shrink size instead of its grow
        /// size.
        /// </summary>
        private bool DecrementRelativeFontSizeCanExecute(object Parameter)
        {
            if (!IsFeatureEnabled[PixieFeatureenum.AVX5881c_DLHD_Titler_8bit_Alpha_Branding_Channels_480_and_576_Feature.ToString()])
                return false;
            
            if ( Adapter == null )
                return false;

            return !IsFontSizeValid || IsFontSizeWithinValidRange(Adapter.Titler.GetFontShrinkSize(FontSize));
        }

        public ICommand DecrementFontSizeBySinglePoint
        {
            get { return _decrementFontSizeBySinglePoint; }
        }

        /// <summary>
        /// The FontSize setter throws if FontSize - 1 is below the minimum; for example, 73 becomes
        /// 72 and is sent as an explicit size.
        /// </summary>
        private void DecrementFontSizeBySinglePointExecute(object parameter)
        {
            FontSize -= 1;
            ResDebug.wPrintf(RD.User, RD.Info, "font size decrement, new value = " + FontSize + "\n");
            SetCurrentFontCommand(null, FontSize, null, null, null, null, null, null);
        }

        /// <summary>
        /// Tests the size one point down; for the mix marker -1 this tests -2.
        /// </summary>
        private bool DecrementFontSizeBySinglePointCanExecute(object Parameter)
        {
            if ( Adapter == null )
                return false;

            return IsFontSizeWithinValidRange(FontSize - 1);
        }

        #endregion

        #region Italic, Bold, Underline 

        public ICommand ItalicFontCommand
        {
            get { return _italicFontCommand; }
        }

        /// <summary>
        /// A bool parameter is sent as it is and IsItalic is left alone. Without one the current
        /// state is toggled and written back: true becomes false, false becomes true, and null
        /// (mixed) becomes false.
        /// </summary>
        private void ItalicFontCommandExecute(object parameter)
        {
            bool newIsItalicValue;

            if (parameter is bool)
                newIsItalicValue = (bool)parameter;
            else
            {
                newIsItalicValue = IsItalic.HasValue ? !IsItalic.Value : false;
                IsItalic = newIsItalicValue;
            }

            ResDebug.wPrintf(RD.User, RD.Info, "font italic change, new value = " + newIsItalicValue + "\n");

            SetCurrentFontCommand(null, null, null, null, newIsItalicValue, null, null, null);
        }

        public ICommand BoldFontCommand
        {
            get { return _boldFontCommand; }
        }

        /// <summary>
        /// Follows the same parameter and toggle rules as the italic command.
        /// </summary>
        private void BoldFontCommandExecute(object parameter)
        {
            bool newIsBoldValue;
            if (parameter is bool)
                newIsBoldValue = (bool)parameter;
            else
            {
                newIsBoldValue = IsBold.HasValue ? !IsBold.Value : false;
                IsBold = newIsBoldValue;
            }

            ResDebug.wPrintf(RD.User, RD.Info, "font bold change, new value = " + newIsBoldValue + "\n");

            SetCurrentFontCommand(null, null, null, null, null, newIsBoldValue, null, null);
        }

        public ICommand UnderlineFontCommand
        {
            get { return _underlineFontCommand; }
        }

        /// <summary>
        /// Follows the same parameter and toggle rules as the italic command.
        /// </summary>
        private void UnderlineFontCommandExecute(object parameter)
        {
            bool newIsUnderlineValue;
            if (parameter is bool)
                newIsUnderlineValue = (bool)parameter;
            else
            {
                newIsUnderlineValue = IsUnderline.HasValue ? !IsUnderline.Value : false;
                IsUnderline = newIsUnderlineValue;
            }

            ResDebug.wPrintf(RD.User, RD.Info, "font underline change, new value = " + newIsUnderlineValue + "\n");

            SetCurrentFontCommand(null, null, null, null, null, null, newIsUnderlineValue, null);
        }

        public ICommand StrikeThroughFontCommand
        {
            get { return _strikeThroughFontCommand; }
        }

        /// <summary>
        /// Unlike the other style commands, there is no toggle: only a bool parameter does
        /// anything, and IsStrikeThrough is not written.
        /// </summary>
        private void StrikeThroughFontCommandExecute(object parameter)
        {
            if (parameter is bool)
            { 
                bool isStrikeThrough = (bool)parameter;

                ResDebug.wPrintf(RD.User, RD.Info, "font strikethrough change, new value = " + isStrikeThrough.ToString() + "\n");
                SetCurrentFontCommand(null, null, null, null, null, null, null, isStrikeThrough);
            }
        }

        #endregion

        #region Set current font

        /// <summary>
        /// Nothing is sent while the model is copying titler state, without an adapter, or when no
        /// object is selected. Callers pass null for every attribute they do not change, so one
        /// method serves all font commands.
        /// </summary>
        private void SetCurrentFontCommand(string fontFamily, int? fontSize, bool? growFontRelative, bool? shrinkFontRelative, bool? isItalic, bool? isBold, bool? isUnderline, bool? isStrikeout)
        {
            if ( !_allowFontCmdUpdate )
                return;

            if ( Adapter == null )
                return;

            if ( Adapter.Titler.GetSelectedObjectCount() <= 0 )
                return;

            ResDebug.wPrintf(RD.User, RD.Info, "Start:SetCurrentFont\n");
            // The refresh happens before the command runs, so the predicates still see the current
            // FontSize; CalculateCurrentFont refreshes them again if the titler's size changes.
            UpdateCanExecuteStatusIncDecCmds();

            ISetTextLayerFontTitleCommand setFontCmd = CreateTitleCommand<ISetTextLayerFontTitleCommand>();
            if ( setFontCmd == null )
                return;

            // The family is copied only while IsFontFamilyValid is true, which is why
            // FontFamilyCommandExecute sets it just before calling.
            if ( IsFontFamilyValid && fontFamily != null )
                setFontCmd.FontFamily = fontFamily;

            // An explicit positive size wins over grow, and grow wins over shrink. FontSizeCommand
            // with 24 sends FontSize 24, while the relative commands pass no size and send only
            // their flag. A size passed while IsFontSizeValid is false is dropped.
            if ( IsFontSizeValid && fontSize.HasValue && fontSize.Value > 0 )
                setFontCmd.FontSize = fontSize.Value;
            else if ( growFontRelative == true )
                setFontCmd.FontSizeGrowRelative = true;
            else if ( shrinkFontRelative == true )
                setFontCmd.FontSizeShrinkRelative = true;

            // Each style flag is set only when given, so the command changes just the attributes
            // the caller asked for.
            if ( isItalic.HasValue )
                setFontCmd.IsItalic = isItalic.Value;
            if ( isBold.HasValue )
                setFontCmd.IsBold = isBold.Value;
            if ( isUnderline.HasValue )
                setFontCmd.IsUnderline = isUnderline.Value;
            if ( isStrikeout.HasValue )
                setFontCmd.IsStrikeout = isStrikeout.Value;

            CommandSequence.Execute(setFontCmd);
        }

        /// <summary>
        /// Only font commands raise CommandCompleted; alignment, flow, selection and edit-text
        /// commands do not.
        /// </summary>
        protected override void OnCommandExecuted(object sender, CommandExecutedEventArgs e)
        {
            base.OnCommandExecuted(sender, e);

            if ( e.CustomCommandInfo.CommandType == typeof(ISetTextLayerFontTitleCommand) && CommandCompleted != null )
                CommandCompleted(null);
        }

        /// <summary>
        /// Raises CanExecuteChanged on the four size-step commands so bound controls query their
        /// predicates again.
        /// </summary>
        private void UpdateCanExecuteStatusIncDecCmds()
        {
            _incrementRelativeFontSize.OnCanExecuteChanged();
            _incrementFontSizeBySinglePoint.OnCanExecuteChanged();
            _decrementRelativeFontSize.OnCanExecuteChanged();
            _decrementFontSizeBySinglePoint.OnCanExecuteChanged();
        }

        #endregion

        #region Text Alignment & Text Flow

        public ICommand TextAlignCommand
        {
            get { return _textAlignCommand; }
        }

        /// <summary>
        /// Not gated by _allowFontCmdUpdate or the selection count. The property is set right after
        /// the command executes, without waiting for a titler notification, and nothing changes if
        /// the command cannot be created.
        /// </summary>
        private void TextAlignCommandExecute(object parameter)
        {
            if ( parameter is TextAlignTypes )
            {
                TextAlignTypes alignType    = (TextAlignTypes)parameter;

                ISetTextLayerAlignmentCommand setTextAlignmentCmd = CreateTitleCommand<ISetTextLayerAlignmentCommand>();
                if ( setTextAlignmentCmd == null )
                    return;

                setTextAlignmentCmd.AlignmentType = alignType;
                CommandSequence.Execute(setTextAlignmentCmd);

                TextAlignType = alignType;
            }
        }

        public ICommand TextFlowCommand
        {
            get { return _textFlowCommand; }
        }

        /// <summary>
        /// Works like TextAlignCommandExecute: the flow command runs first and TextFlowType is then
        /// set locally.
        /// </summary>
        private void TextFlowCommandExecute(object parameter)
        {
            if ( parameter is TextFlowTypes )
            {
                TextFlowTypes flowType = (TextFlowTypes)parameter;

                ISetTextLayerFlowCommand setTextFlowCmd = CreateTitleCommand<ISetTextLayerFlowCommand>();
                if ( setTextFlowCmd == null )
                    return;

                setTextFlowCmd.FlowType = flowType;
                CommandSequence.Execute(setTextFlowCmd);

                TextFlowType = flowType;
            }
        }

        #endregion

        #region Text Entry

        /// <summary>
        /// Receives selection changes from the view. It forwards one only when it differs from the
        /// last selection read from the titler, so selections the titler itself reported are not
        /// sent back. SelectionStart and SelectionCount are not updated here.
        /// </summary>
        public void TextSelectionUpdate(int selStart, int selLen)
        {
            if ( _inShutdown || Adapter == null )
                return;

            if ( _skipTextSelectionUpdate )
                return;

            if ( SelectionStart != selStart || SelectionCount != selLen )
                Adapter.Titler.TextLayer_SelectTextLayerText( selStart, selLen );
        }

        public ICommand LiveTextKeyDownCommand
        {
            get { return _liveTextKeyDownCommand; }
        }

        /// <summary>
        /// Handles editing keys directly on the titler's text layer, reading modifiers from the
        /// keyboard state rather than the event. Plain typed characters are not handled here;
        /// LiveText_TextCompositionInput inserts them. Any other Ctrl combination, or Escape,
        /// commits the pending changes.
        /// </summary>
        private void LiveTextKeyDownCommandExecute(object param)
        {
            if ( Adapter == null )
                return;

            if ( param is KeyEventArgs )
            {
                KeyEventArgs eventArgs = (KeyEventArgs)param;

                Key key = eventArgs.Key;
                ModifierKeys modifiers = System.Windows.Input.Keyboard.Modifiers;

                bool ctrlKeyPressed = false;
                if ( ( modifiers & ModifierKeys.Control ) == ModifierKeys.Control )
                    ctrlKeyPressed = true;

                // check for special cases where we need to only send keydown messages to the titler and not character pressed messages from the system.
                if ( key == Key.Back || key == Key.Delete )
                {
                    // Marks the text as changed so the next CommitTextCommand records an edit
                    // command. Delete and Backspace both remove the selection when there is one;
                    // otherwise they remove to the right or left respectively.
                    _changedLiveText = true;
                    if ( Adapter.Titler.TextLayer_GetSelectCount() > 0 )
                        Adapter.Titler.TextLayer_DeleteText( TextDeleteTypes.Selected );
                    else if ( key == Key.Back )
                        Adapter.Titler.TextLayer_DeleteText( TextDeleteTypes.Left );
                    else
                        Adapter.Titler.TextLayer_DeleteText( TextDeleteTypes.Right );
                }
                else if ( key == Key.X && ctrlKeyPressed )  // ctrl+X
                {
                    _changedLiveText = true;

                    string text         = Adapter.Titler.TextLayer_GetText();
                    int selectStart     = Adapter.Titler.TextLayer_GetSelectStart();
                    int selectCount     = Adapter.Titler.TextLayer_GetSelectCount();

                    // The selection is copied before it is deleted. With nothing selected an empty
                    // string goes to the clipboard, nothing is deleted, and the caret is collapsed
                    // at selectStart.
                    string cutText      = text.Substring( selectStart, selectCount );

                    if ( selectCount > 0 )
                        Adapter.Titler.TextLayer_DeleteText( TextDeleteTypes.Selected );

                    ClipboardWrapper.SetText(cutText);

                    Adapter.Titler.TextLayer_SetSelect( selectStart, 0 );
                }
                else if ( key == Key.V && ctrlKeyPressed )  // ctrl+V
                {
                    // The caret is placed after the pasted text; with selectStart 5 and "abc"
                    // pasted, it ends at 8.
                    _changedLiveText = true;

                    int selectStart     = Adapter.Titler.TextLayer_GetSelectStart();
                    string pasteText    = ClipboardWrapper.GetText();

                    Adapter.Titler.TextLayer_InsertText( pasteText, -1, -1, 0, false, true );
                    Adapter.Titler.TextLayer_SetSelect( selectStart + pasteText.Length, 0 );
                }
                else if ( key == Key.A && ctrlKeyPressed )  // ctrl-A
                {
                    // Select-all runs as a title command through CommandSequence, selecting from 0
                    // for the titler's letter count. It does not mark the text as changed.
                    int numLetters = Adapter.Titler.TextLayer_GetLetterCount();

                    ISelectTextLayerTextTitleCommand selTextCommand = CreateTitleCommand<ISelectTextLayerTextTitleCommand>();
                    if ( selTextCommand == null )
                        return;

                    selTextCommand.SelectStart = 0;
                    selTextCommand.SelectCount = (int)numLetters;
                    CommandSequence.Execute(selTextCommand);
                }
                // Check if we need to commit text change on any other key.
                else if ( ctrlKeyPressed || key == Key.Escape )
                    CommitTextCommand();

            } // if ( param is KeyEventArgs )
        }

        /// <summary>
        /// A null string is ignored. The last argument is true only when text is currently
        /// selected.
        /// </summary>
        public void LiveText_TextCompositionInput( string Text )
        {
            if ( Adapter == null || Text == null )
                return;

            _changedLiveText = true;
            ResDebug.wPrintf(RD.User, RD.Info, "FontAttributesModel::LiveText_TextCompositionInput: live text input = " + Text + "\n");
            Adapter.Titler.TextLayer_InsertText( Text, -1, -1, 0, false, Adapter.Titler.TextLayer_GetSelectCount() > 0 );
        }

        /// <summary>
        /// Uses the same single-text-layer test as CalculateTextField; any other selection leaves
        /// edit mode untouched.
        /// </summary>
        public void EnterTextEditMode()
        {
            if ( Adapter == null )
                return;

            // can only enter edit mode if we have 1 text layer selected
            if ( Adapter.Titler.GetSelectedObjectCount() == 1 )
            {
                int objId = Adapter.Titler.GetSelectedObject((uint)0);
                if ( Adapter.Titler.GetObjectType(objId) == TitlerObjectTypes.Text )
                    Adapter.Titler.TextLayer_EnterTextEditMode(objId);
            }
        }

        /// <summary>
        /// One edit command covers everything typed, pasted, cut or deleted since the last commit.
        /// The flag is cleared only after the command executes, and with no change nothing is
        /// created.
        /// </summary>
        public void CommitTextCommand()
        {
            if ( _changedLiveText )
            {
                var editTextCmd = CreateTitleCommand<IEditTextLayerTextTitleCommand>();
                CommandSequence.Execute(editTextCmd);
                _changedLiveText = false;
            }
        }

        #endregion

        #endregion
        #region Helper Methods
 
        /// <summary>
        /// Both bounds are inclusive and static. With limits 8 and 144, 8 and 144 pass while 7 and
        /// 145 fail; before any reset or initialize both limits are 0, so only 0 passes.
        /// </summary>
        public static bool IsFontSizeWithinValidRange(int TestFontSize)
        {
            if ( TestFontSize < _minFontSize || TestFontSize > _maxFontSize )
                return false;

            return true;
        }

        /// <summary>
        /// The check stays permissive until names are loaded: without a service or a name list, any
        /// string is accepted, including the empty one.
        /// </summary>
        private bool IsFontFamilyWithinValidRange(string Family)
        {
            if ( FindWin32FontNamesInterface == null )
                return true;

            if ( !FindWin32FontNamesInterface.HasFontNames )
                return true;

            bool isValid = FindWin32FontNamesInterface.IsValidWin32FontName(Family);
            return isValid;
        }

        /// <summary>
        /// Once names exist, HasWin32FontNames enables the UI and the current family is re-applied,
        /// so a name accepted earlier without a list is now checked and replaced by
        /// DefaultFontFamily if the service rejects it. With no family stored yet,
        /// HasWin32FontNames stays false.
        /// </summary>
        private void OnFontNamesReady(object sender, EventArgs e)
        {
            ResDebug.wPrintf(RD.User, RD.Info, "OnFontNamesReady() called");

            if ( FindWin32FontNamesInterface == null )
                return;

            if ( !FindWin32FontNamesInterface.HasFontNames )
                return;

            if ( _fontFamily != null )
            {
                HasWin32FontNames = true;
                SetFontFamily(_fontFamily);
            }
        }

        /// <summary>
        /// Runs with font commands suppressed. It requires 72 to lie within the current limits,
        /// because the FontSize assignment goes through the throwing setter; ResetModel ensures
        /// this by setting both limits to 72.
        /// </summary>
        private void SetDefaultFonts()
        {
            _allowFontCmdUpdate = false;

            SetFontFamily(DefaultFontFamily);
            FontSize = DefaultFontSize;
            IsBold = false;
            IsItalic = false;
            IsUnderline = false;
            IsStrikeThrough = false;
            TextAlignType = TextAlignTypes.Center;
            TextFlowType = TextFlowTypes.LeftToRightTopToBottom;

            _allowFontCmdUpdate = true;
            UpdateCanExecuteStatusIncDecCmds();
        }

        #endregion
        #region IFontAttributesModel Members

        /// <summary>
        /// Holds WPF's system font families, read when the model is constructed.
        /// </summary>
        public ICollection<FontFamily> FontFamilyCollection
        {
            get { return _fontFamilyCollection; }
        }

        /// <summary>
        /// EnableUI is derived from this value, so its change notification is raised here as well.
        /// </summary>
        public bool HasWin32FontNames
        {
            get { return _hasWin32FontNames; }
            private set
            {
                if(_hasWin32FontNames == value)
                    return;

                _hasWin32FontNames = value;
                OnPropertyChanged("HasWin32FontNames");
                OnPropertyChanged("EnableUI");
            }
        }

        public bool EnableUI
        {
            get { return HasWin32FontNames; }
        }

        public bool IsFontSelectionEnabled
        {
            get { return _isFontSelectionEnabled; }
            set
            {
                if ( _isFontSelectionEnabled == value )
                    return;

                _isFontSelectionEnabled = value;
                OnPropertyChanged("IsFontSelectionEnabled");
            }
        }

        public bool IsTextEditable
        {
            get { return _isTextEditable; }
            private set
            {
                if ( _isTextEditable == value )
                    return;

                _isTextEditable = value;
                OnPropertyChanged("IsTextEditable");
            }
        }

        public string Text
        {
            get { return _text; }
            set
            {
                if ( _text == value )
                    return;

                _text = value;
                OnPropertyChanged("Text");
            }
        }

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public int SelectionStart
        {
            get { return _selectionStart; }
            set
            {
                _selectionStart = value;
                OnPropertyChanged("SelectionStart");
            }
        }

        /// <summary>
        /// Raises PropertyChanged on every assignment, even when the value is unchanged.
        /// </summary>
        public int SelectionCount
        {
            get { return _selectionCount; }
            set
            {
                _selectionCount = value;
                OnPropertyChanged("SelectionCount");
            }
        }

        #endregion

        #region Members

        bool? _isBold = false;
        bool? _isItalic = false;
        bool? _isUnderline = false;
        /// <summary>
        /// Used as the reset size and as the fallback when the titler's point height is out of
        /// range.
        /// </summary>
        const int _defaultFontSize = 72;
        bool _isFontFamilyValid     = false;
        IFindWin32FontNames _findFontWin32NamesInterface = null;

        string _fontFamily = null;        
        bool _isFontSizeValid       = false;
        int _fontSize       = 0;
        bool _isStrikeThrough       = false;

        TextAlignTypes _textAlignType = TextAlignTypes.Unknown;
        TextFlowTypes _textFlowType = TextFlowTypes.Unknown;

        /// <summary>
        /// A public preset list of sizes; nothing here checks it against the titler's limits.
        /// </summary>
        public readonly List<int> CommonlyUsedFontSizes = new List<int>() { 8, 9, 10, 11, 12, 14, 16, 18, 20, 22, 24, 26, 28, 36, 48, 60, 72, 96, 120, 128, 136, 144 };

        ICollection<FontFamily> _fontFamilyCollection = Fonts.SystemFontFamilies;

        ModelCommand _fontSizeCommand;
        ModelCommand _fontFamilyCommand;

        ModelCommand _incrementRelativeFontSize;
        ModelCommand _incrementFontSizeBySinglePoint;
        ModelCommand _decrementRelativeFontSize;
        ModelCommand _decrementFontSizeBySinglePoint;

        ModelCommand _italicFontCommand;
        ModelCommand _boldFontCommand;
        ModelCommand _underlineFontCommand;
        ModelCommand _strikeThroughFontCommand;
        ModelCommand _textAlignCommand;
        ModelCommand _textFlowCommand;
        bool _skipTextSelectionUpdate = false;
        ModelCommand _liveTextKeyDownCommand;

        bool _hasWin32FontNames;
        bool _enableUI;

        /// <summary>
        /// Cleared while titler state is copied into the properties; SetCurrentFontCommand returns
        /// immediately while it is false.
        /// </summary>
        bool _allowFontCmdUpdate      = true;

        bool _isFontSelectionEnabled = false;

        bool _isTextEditable     = false;
        string _text             = string.Empty;
        int _selectionStart      = 0;
        int _selectionCount      = 0;

        /// <summary>
        /// Set by live-text edits and cleared by CommitTextCommand.
        /// </summary>
        bool _changedLiveText    = false;

        /// <summary>
        /// Static, so the limits read by any instance apply to every instance and to the static
        /// range check.
        /// </summary>
        static int _minFontSize         = 0;
        static int _maxFontSize         = 0;
        /// <summary>
        /// While set, these let the family and size setters store a mixed-selection marker that
        /// would otherwise be rejected.
        /// </summary>
        bool _isFontFamilyBlank         = false;
        bool _isFontSizeBlank           = false;

        /// <summary>
        /// Set by Shutdown; once true, TextSelectionUpdate does nothing.
        /// </summary>
        bool _inShutdown             = false;

        #endregion
    }
}
