/*
 * Describes one entry of a PopupToolBar: what it shows on the toolbar and in the popup, and flags
 * that decide whether it takes part in the select-all logic. It is a DependencyObject so templates
 * can bind to its dependency properties, and it also raises INotifyPropertyChanged. Among the
 * dependency properties, only ShowOnToolBar raises that event; the four plain properties at the
 * end raise it as well. PopupToolBar listens to the event for the IsHighlighted and ShowOnToolBar
 * names.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Braveren.AppFramework.WPF
{
    public class PopupToolBarItem : DependencyObject, INotifyPropertyChanged
    {
        #region Visible properties

        /// <summary>
        /// Content for the toolbar. It is filled from ToolBarControl when that template is set
        /// while this property is still null.
        /// </summary>
        public static readonly DependencyProperty ToolBarContentProperty = DependencyProperty.Register("ToolBarContent", typeof(DependencyObject), typeof(PopupToolBarItem), new UIPropertyMetadata(null));
        public DependencyObject ToolBarContent
        {
            get
            {
                return (DependencyObject)GetValue(ToolBarContentProperty);
            }
            set
            {
                SetValue(ToolBarContentProperty, value);
            }
        }

        public static readonly DependencyProperty ToolBarControlProperty = DependencyProperty.Register("ToolBarControl", typeof(ControlTemplate), typeof(PopupToolBarItem), new UIPropertyMetadata(null, OnToolBarControlChanged));
        public ControlTemplate ToolBarControl
        {
            get
            {
                return (ControlTemplate)GetValue(ToolBarControlProperty);
            }
            set
            {
                SetValue(ToolBarControlProperty, value);
            }
        }
        /// <summary>
        /// Instantiates the template only the first time. Once ToolBarContent holds something, a
        /// later template or a null template leaves it unchanged. For example, setting
        /// ToolBarControl to T1 loads T1's content, and switching to T2 keeps T1's content.
        /// </summary>
        private static void OnToolBarControlChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            PopupToolBarItem item = d as PopupToolBarItem;
            if (item == null)
                return;
            ControlTemplate ct = e.NewValue as ControlTemplate;
            if (ct == null)
                return;
            if (item.ToolBarContent == null)
                item.ToolBarContent = ct.LoadContent();
        }

        public static readonly DependencyProperty PopupIconDataProperty = DependencyProperty.Register("PopupIconData", typeof(Geometry), typeof(PopupToolBarItem), new UIPropertyMetadata(null));
        public Geometry PopupIconData
        {
            get
            {
                return (Geometry)GetValue(PopupIconDataProperty);
            }
            set
            {
                SetValue(PopupIconDataProperty, value);
            }
        }

        public static readonly DependencyProperty PopupControlProperty = DependencyProperty.Register("PopupControl", typeof(ControlTemplate), typeof(PopupToolBarItem), new UIPropertyMetadata(null));
        public ControlTemplate PopupControl
        {
            get
            {
                return (ControlTemplate)GetValue(PopupControlProperty);
            }
            set
            {
                SetValue(PopupControlProperty, value);
            }
        }

        /// <summary>
        /// Defaults to true. Items set to false are left out of PopupToolBar's select-all count and
        /// its bulk changes.
        /// </summary>
        public static readonly DependencyProperty IsItemVisibleProperty = DependencyProperty.Register("IsItemVisible", typeof(bool), typeof(PopupToolBarItem), new UIPropertyMetadata(true));
        public bool IsItemVisible
        {
            get
            {
                return (bool)GetValue(IsItemVisibleProperty);
            }
            set
            {
                SetValue(IsItemVisibleProperty, value);
            }
        }

        /// <summary>
        /// Defaults to true. The change callback turns this dependency property's change into a
        /// PropertyChanged event, which is how PopupToolBar learns of it.
        /// </summary>
        public static readonly DependencyProperty ShowOnToolBarProperty = DependencyProperty.Register("ShowOnToolBar", typeof(bool), typeof(PopupToolBarItem), new UIPropertyMetadata(true, OnShowOnToolBarChanged));
        public bool ShowOnToolBar
        {
            get
            {
                return (bool)GetValue(ShowOnToolBarProperty);
            }
            set
            {
                SetValue(ShowOnToolBarProperty, value);
            }
        }
        private static void OnShowOnToolBarChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as PopupToolBarItem).OnPropertyChanged("ShowOnToolBar");
        }

        public static readonly DependencyProperty PopupTextProperty = DependencyProperty.Register("PopupText", typeof(string), typeof(PopupToolBarItem), new UIPropertyMetadata(null));
        [Localizability(LocalizationCategory.Text, Modifiability = Modifiability.Modifiable, Readability = Readability.Readable)]
        public string PopupText
        {
            get
            {
                return (string)GetValue(PopupTextProperty);
            }
            set
            {
                SetValue(PopupTextProperty, value);
            }
        }

        public static readonly DependencyProperty PopupDescriptionProperty = DependencyProperty.Register("PopupDescription", typeof(string), typeof(PopupToolBarItem), new UIPropertyMetadata(null));
        [Localizability(LocalizationCategory.Text, Modifiability = Modifiability.Modifiable, Readability = Readability.Readable)]
        public string PopupDescription
        {
            get
            {
                return (string)GetValue(PopupDescriptionProperty);
            }
            set
            {
                SetValue(PopupDescriptionProperty, value);
            }
        }

        /// <summary>
        /// Defaults to false and has no change callback, so setting it raises no PropertyChanged.
        /// </summary>
        public static readonly DependencyProperty IsActiveProperty = DependencyProperty.Register("IsActive", typeof(bool), typeof(PopupToolBarItem), new UIPropertyMetadata(false));
        public bool IsActive
        {
            get
            {
                return (bool)GetValue(IsActiveProperty);
            }
            set
            {
                SetValue(IsActiveProperty, value);
            }
        }

        #endregion

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Raised for DataContext, IsLockedItem, IsHighlighted and PanelName only when the stored
        /// value actually changes, and for ShowOnToolBar from its callback.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A plain field, not WPF's inherited DataContext, so it never flows down from a parent.
        /// PopupToolBar fills it only while it is null, and the != test compares references.
        /// </summary>
        private object _dataContext = null;
        public object DataContext
        {
            get
            {
                return _dataContext;
            }
            set
            {
                if (_dataContext != value)
                {
                    _dataContext = value;
                    OnPropertyChanged("DataContext");
                }
            }
        }

        /// <summary>
        /// Locked items are left out of the select-all count and are never switched by the
        /// select-all check box.
        /// </summary>
        private bool _isLockedItem = false;
        public bool IsLockedItem
        {
            get
            {
                return _isLockedItem;
            }
            set
            {
                if (_isLockedItem != value)
                {
                    _isLockedItem = value;
                    OnPropertyChanged("IsLockedItem");
                }
            }
        }

        /// <summary>
        /// Set from the IsHighlighted attached property of the element that shows this item. The
        /// PropertyChanged it raises lets PopupToolBar update HighlightedItem.
        /// </summary>
        private bool _isHighlighted = false;
        public bool IsHighlighted
        {
            get
            {
                return _isHighlighted;
            }
            set
            {
                if (_isHighlighted != value)
                {
                    _isHighlighted = value;
                    OnPropertyChanged("IsHighlighted");
                }
            }
        }

        private string _panelName = null;
        public string PanelName
        {
            get
            {
                return _panelName;
            }
            set
            {
                if (_panelName != value)
                {
                    _panelName = value;
                    OnPropertyChanged("PanelName");
                }
            }
        }
        #endregion
    }
}
