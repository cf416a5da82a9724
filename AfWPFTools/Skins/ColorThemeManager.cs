/*
 * Holds the application's theme colors and font sizes as change-notifying properties for data
 * binding. Each writable property keeps a backing field and raises PropertyChanged with its own
 * name only when the new value differs. Read-only alias properties return the same fields as some
 * writable colors, so those setters also raise a notification for every alias that reads their
 * field. A binding to an alias refreshes only because of those extra calls. The class keeps no
 * other state and checks no values.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF.Skins
{
    /// <summary>
    /// Inferface IColorThemeManager:  Provide controls for coloring.
    /// a. establish a design color scheme  
    /// </summary>
    public class ColorThemeManager : IColorThemeManager
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate into a local means a handler removed on another thread between
            // the null check and the call cannot leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        #region IPublicInterface Members

        /// <summary>
        /// Fixed text that does not change with the colors or sizes.
        /// </summary>
        public string Description
        {
            get { return "ColorThemeManager";}
        }

        #endregion

        #region IColorThemeManager Members

        /// <summary>
        /// Base1 to Base5 start as RGB triples with rising channel values, from 29,36,46 up to
        /// 70,79,98; FromRgb sets alpha to 255, so each starts fully opaque.
        /// </summary>
        private Color _skin_BackgroundColor_Base1 = Color.FromRgb(29, 36, 46);
		public Color Skin_BackgroundColor_Base1
		{
			get { return _skin_BackgroundColor_Base1; }
			set
			{
				// Setting a color equal to the current one raises nothing, so a two-way binding
				// writing back the same value causes no further notifications.
				if (_skin_BackgroundColor_Base1 != value)
				{
					_skin_BackgroundColor_Base1 = value;
					OnPropertyChanged("Skin_BackgroundColor_Base1");
				}
			}
		}
		
        private Color _skin_BackgroundColor_Base2 = Color.FromRgb(37, 45, 56);
        public Color Skin_BackgroundColor_Base2
		{
			get { return _skin_BackgroundColor_Base2; }
			set
			{
				if (_skin_BackgroundColor_Base2 != value)
				{
					_skin_BackgroundColor_Base2 = value;
					OnPropertyChanged("Skin_BackgroundColor_Base2");
				}
			}
		}
		
        private Color _skin_BackgroundColor_Base3 = Color.FromRgb(47, 54, 70);
		public Color Skin_BackgroundColor_Base3
		{
			get { return _skin_BackgroundColor_Base3; }
			set
			{
				if (_skin_BackgroundColor_Base3 != value)
				{
					_skin_BackgroundColor_Base3 = value;
					OnPropertyChanged("Skin_BackgroundColor_Base3");
				}
			}
		}
		
        private Color _skin_BackgroundColor_Base4 = Color.FromRgb(55, 65, 81);
		public Color Skin_BackgroundColor_Base4
		{
			get { return _skin_BackgroundColor_Base4; }
			set
			{
				if (_skin_BackgroundColor_Base4 != value)
				{
					_skin_BackgroundColor_Base4 = value;
					OnPropertyChanged("Skin_BackgroundColor_Base4");
				}
			}
		}
		
        private Color _skin_BackgroundColor_Base5 = Color.FromRgb(70, 79, 98);
        public Color Skin_BackgroundColor_Base5
		{
			get { return _skin_BackgroundColor_Base5; }
			set
			{
				if (_skin_BackgroundColor_Base5 != value)
				{
					_skin_BackgroundColor_Base5 = value;
					// Base5 backs InternalSetColor3 and every Skin02 checkbox, checkmark and
					// scroll bar alias below, so each is named here to refresh its bindings. A new
					// alias of this field needs its name added to this list.
					OnPropertyChanged("Skin_BackgroundColor_Base5");
                    OnPropertyChanged("InternalSetColor3");
                    OnPropertyChanged("Skin02_CheckboxRadiobuttonBG_Color");
                    OnPropertyChanged("Skin02_CheckmarkBorder_Brush");
                    OnPropertyChanged("Skin02_LightScollBarStyle_Color");
                    OnPropertyChanged("Skin02_LightScollBarStyleMouseOver_Color");
                    OnPropertyChanged("Skin02_LightScollBarStyleDrag_Color");
                    OnPropertyChanged("Skin02_DarkScollBarStyle_Color");
                    OnPropertyChanged("Skin02_DarkScollBarStyleMouseOver_Color");
                    OnPropertyChanged("Skin02_DarkScollBarStyleDrag_Color");
				}
			}
		}

        private Color _skin_TextColor_Hover = Color.FromRgb(255, 255, 255);
		public Color Skin_TextColor_Hover
		{
			get { return _skin_TextColor_Hover; }
			set
			{
				if (_skin_TextColor_Hover != value)
				{
					_skin_TextColor_Hover = value;
					// Hover backs InternalHighlightTextColor and Skin02_LabelText_Color, hence the
					// two extra notifications.
					OnPropertyChanged("Skin_TextColor_Hover");
                    OnPropertyChanged("InternalHighlightTextColor");
                    OnPropertyChanged("Skin02_LabelText_Color");
				}
			}
		}
		
        private Color _skin_TextColor_Normal = Color.FromRgb(210, 217, 227);
		public Color Skin_TextColor_Normal
		{
			get { return _skin_TextColor_Normal; }
			set
			{
				if (_skin_TextColor_Normal != value)
				{
					_skin_TextColor_Normal = value;
					// Normal feeds four aliases: InternalTextColor, the two Skin02 normal-color
					// properties and InternalSetColor8.
					OnPropertyChanged("Skin_TextColor_Normal");
                    OnPropertyChanged("InternalTextColor");
                    OnPropertyChanged("Skin02_GeneralIconNormal_Color");
                    OnPropertyChanged("Skin02_ImportGeneralTextNormal_Color");
                    OnPropertyChanged("InternalSetColor8");
				}
			}
		}
		
        private Color _skin_TextColor_Information = Color.FromRgb(173, 186, 207);
        public Color Skin_TextColor_Information
		{
			get { return _skin_TextColor_Information; }
			set
			{
				if (_skin_TextColor_Information != value)
				{
					_skin_TextColor_Information = value;
					// Information has no alias, so only its own name is raised.
					OnPropertyChanged("Skin_TextColor_Information");
				}
			}
		}
		
        private Color _skin_TextColor_Disable = Color.FromRgb(103, 112, 144);
		public Color Skin_TextColor_Disable
		{
			get { return _skin_TextColor_Disable; }
			set
			{
				if (_skin_TextColor_Disable != value)
				{
					_skin_TextColor_Disable = value;
					OnPropertyChanged("Skin_TextColor_Disable");
                    // InternalSetColor5 reads the disable color, so it is raised along with it.
                    OnPropertyChanged("InternalSetColor5");
				}
			}
		}
		
        private Color _skin_TextColor_Active = Color.FromRgb(251, 131, 0); 
		public Color Skin_TextColor_Active
		{
			get { return _skin_TextColor_Active; }
			set
			{
				if (_skin_TextColor_Active != value)
				{
					_skin_TextColor_Active = value;
					// Like Information, Active has no alias and raises only its own name.
					OnPropertyChanged("Skin_TextColor_Active");
				}
			}
		}

        /// <summary>
        /// From here down to the font sizes, each property is a read-only alias that returns a
        /// writable color's field; it has no setter and relies on that color's setter to announce
        /// changes.
        /// </summary>
        public Color Skin02_LabelText_Color
        {
            get { return _skin_TextColor_Hover; }
        }

        /// <summary>
        /// Same value as Skin_BackgroundColor_Base5, refreshed by that setter.
        /// </summary>
        public Color InternalSetColor3
        {
            get { return _skin_BackgroundColor_Base5; }
        }


        public Color InternalHighlightTextColor
        {
          get { return _skin_TextColor_Hover; }
        }

        public Color InternalTextColor
        {
          get { return _skin_TextColor_Normal; }
        }

        public Color InternalSetColor5
        {
          get { return _skin_TextColor_Disable; }
        }

        public Color Skin02_GeneralIconNormal_Color
        {
          get { return _skin_TextColor_Normal; }
        }

        public Color Skin02_ImportGeneralTextNormal_Color
        {
          get { return _skin_TextColor_Normal; }
        }

        public Color Skin02_CheckboxRadiobuttonBG_Color
        {
          get { return _skin_BackgroundColor_Base5; }
        }

        /// <summary>
        /// Despite its name this returns a Color, the Base5 value, not a brush.
        /// </summary>
        public Color Skin02_CheckmarkBorder_Brush
        {
          get { return _skin_BackgroundColor_Base5; }
        }

        public Color InternalSetColor8
        {
          get { return _skin_TextColor_Normal; }
        }

        /// <summary>
        /// All six scroll bar colors, light and dark in normal, mouse-over and drag states, return
        /// the same Base5 value, so they cannot be set apart here.
        /// </summary>
        public Color Skin02_LightScollBarStyle_Color
        {
          get { return _skin_BackgroundColor_Base5; }
        }

        public Color Skin02_LightScollBarStyleMouseOver_Color
        {
          get { return _skin_BackgroundColor_Base5; }
        }

        public Color Skin02_LightScollBarStyleDrag_Color
        {
          get { return _skin_BackgroundColor_Base5; }
        }

        public Color Skin02_DarkScollBarStyle_Color
        {
          get { return _skin_BackgroundColor_Base5; }
        }

        public Color Skin02_DarkScollBarStyleMouseOver_Color
        {
          get { return _skin_BackgroundColor_Base5; }
        }

        public Color Skin02_DarkScollBarStyleDrag_Color
        {
          get { return _skin_BackgroundColor_Base5; }
        }


        /// <summary>
        /// Font sizes default to 10, 12, 14, 16 and 18, stepping by 2 from Smaller to Bigger;
        /// nothing checks range or order, so a caller may make Small larger than Big.
        /// </summary>
        private double _skin_Smaller_FontSize = 10;
        public double Skin_Smaller_FontSize
        {
            get { return _skin_Smaller_FontSize; }
            set
            {
                // Plain != on doubles: setting NaN always counts as a change because NaN never
                // equals itself, while 14 and 14.0 count as the same value.
                if(_skin_Smaller_FontSize != value)
                {
                    _skin_Smaller_FontSize = value;
                    OnPropertyChanged("Skin_Smaller_FontSize");
                }
            }
        }

        private double _skin_Small_FontSize = 12;
        public double Skin_Small_FontSize
        {
            get { return _skin_Small_FontSize; }
            set
            {
                if(_skin_Small_FontSize != value)
                {
                    _skin_Small_FontSize = value;
                    OnPropertyChanged("Skin_Small_FontSize");
                }
            }
        }

        private double _skin_Default_FontSize = 14;
        public double Skin_Default_FontSize
        {
            get { return _skin_Default_FontSize; }
            set
            {
                if(_skin_Default_FontSize != value)
                {
                    _skin_Default_FontSize = value;
                    OnPropertyChanged("Skin_Default_FontSize");
                }
            }
        }

        private double _skin_Big_FontSize = 16;
        public double Skin_Big_FontSize
        {
            get { return _skin_Big_FontSize; }
            set
            {
                if(_skin_Big_FontSize != value)
                {
                    _skin_Big_FontSize = value;
                    OnPropertyChanged("Skin_Big_FontSize");
                }
            }
        }

        private double _skin_Bigger_FontSize = 18;
        public double Skin_Bigger_FontSize
        {
            get { return _skin_Bigger_FontSize; }
            set
            {
                if(_skin_Bigger_FontSize != value)
                {
                    _skin_Bigger_FontSize = value;
                    OnPropertyChanged("Skin_Bigger_FontSize");
                }
            }
        }
        #endregion
    }
}
