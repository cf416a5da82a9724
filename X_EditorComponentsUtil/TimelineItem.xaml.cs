/*
 * A content control for a timeline item whose template supplies a left and a right thumb around
 * the content. Three boolean dependency properties route their change callbacks through virtual
 * instance methods, and two of them show or collapse the thumbs. Property changes may arrive
 * before the template exists, so the thumb references are filled in OnApplyTemplate, which then
 * reapplies both visibilities. The tooltip and AllowMove properties have no change callbacks and
 * are not read by this class's code.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace Braveren.NGStudio.EditorComponents.Util
{
	/// <summary>
	/// Interaction logic for TimelineItem.xaml
	/// </summary>
	[TemplatePart(Name = "PART_RightThumb", Type = typeof(Thumb))]
	[TemplatePart(Name = "PART_ContentPresenter", Type = typeof(ContentPresenter))]
	[TemplatePart(Name = "PART_LeftThumb", Type = typeof(Thumb))]
	public partial class TimelineItem : ContentControl
	{
        /// <summary>
        /// Thumbs found in the applied template. They are null until OnApplyTemplate runs, or when
        /// the template lacks that part, and every visibility update checks for this.
        /// </summary>
        private Thumb _left;
        private Thumb _right;
        private const string PART_LeftThumb = "PART_LeftThumb";
        private const string PART_RightThumb = "PART_RightThumb";

        #region IsLeftThumbVisible Property
        
        /// <summary>
        /// Defaults to true, so the thumb is visible unless it is turned off; each change calls
        /// OnIsLeftThumbVisibleChanged.
        /// </summary>
        public static readonly DependencyProperty IsLeftThumbVisibleProperty =
            DependencyProperty.Register("IsLeftThumbVisible", 
                                        typeof(Boolean),
                                        typeof(TimelineItem),
                                        new FrameworkPropertyMetadata(true, OnIsLeftThumbVisibleChanged));

        public bool IsLeftThumbVisible
        {
            get { return (bool)GetValue(IsLeftThumbVisibleProperty); }
            set { SetValue(IsLeftThumbVisibleProperty, value); }
        }

        /// <summary>
        /// Forwards the static callback to the instance so that derived classes can override the
        /// virtual handler; d is the TimelineItem whose value changed.
        /// </summary>
        private static void OnIsLeftThumbVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TimelineItem).OnIsLeftThumbVisibleChanged(e);
        }

        /// <summary>
        /// An override that skips this base call stops the left thumb from following the property.
        /// </summary>
        protected virtual void OnIsLeftThumbVisibleChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateLeftThumbVisibility();
        }

        #endregion

        #region IsRightThumbVisible Property

        public static readonly DependencyProperty IsRightThumbVisibleProperty =
            DependencyProperty.Register("IsRightThumbVisible",
                                        typeof(Boolean),
                                        typeof(TimelineItem),
                                        new FrameworkPropertyMetadata(true, OnIsRightThumbVisibleChanged));
        public bool IsRightThumbVisible
        {
            get { return (bool)GetValue(IsRightThumbVisibleProperty); }
            set { SetValue(IsRightThumbVisibleProperty, value); }
        }

        private static void OnIsRightThumbVisibleChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TimelineItem).OnIsRightThumbVisibleChanged(e);
        }
        protected virtual void OnIsRightThumbVisibleChanged(DependencyPropertyChangedEventArgs e)
        {
            UpdateRightThumbVisibility();
        }

        #endregion

        #region IsHighlighted Property

        public static readonly DependencyProperty IsHighlightedProperty =
            DependencyProperty.Register("IsHighlighted",
                                        typeof(Boolean),
                                        typeof(TimelineItem),
                                        new FrameworkPropertyMetadata(false, OnIsHighlightedChanged));
        public bool IsHighlighted
        {
            get { return (bool)GetValue(IsHighlightedProperty); }
            set { SetValue(IsHighlightedProperty, value); }
        }

        private static void OnIsHighlightedChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            (d as TimelineItem).OnIsHighlightedChanged(e);
        }
        /// <summary>
        /// The base handler does nothing, so a change to IsHighlighted has no effect in this class
        /// unless a derived class overrides it.
        /// </summary>
        protected virtual void OnIsHighlightedChanged(DependencyPropertyChangedEventArgs e)
        {
        }
        #endregion
        /// <summary>
        /// Defaults to an empty string, and no change callback is registered, so the value is
        /// simply stored.
        /// </summary>
        public static readonly DependencyProperty RightHandleToolTipProperty =
            DependencyProperty.Register("RightHandleToolTip",
                                        typeof(string),
                                        typeof(TimelineItem),
                                        new FrameworkPropertyMetadata(string.Empty));
        public string RightHandleToolTip
        {
            get { return (string)GetValue(RightHandleToolTipProperty); }
            set { SetValue(RightHandleToolTipProperty, value); }
        }
        public static readonly DependencyProperty LeftHandleToolTipProperty =
            DependencyProperty.Register("LeftHandleToolTip",
                                        typeof(string),
                                        typeof(TimelineItem),
                                        new FrameworkPropertyMetadata(string.Empty));
        public string LeftHandleToolTip
        {
            get { return (string)GetValue(LeftHandleToolTipProperty); }
            set { SetValue(LeftHandleToolTipProperty, value); }
        }
        /// <summary>
        /// Defaults to true and, like the tooltip properties, has no change callback.
        /// </summary>
        public static readonly DependencyProperty AllowMoveProperty =
            DependencyProperty.Register("AllowMove",
                        typeof(bool),
                        typeof(TimelineItem),
                        new FrameworkPropertyMetadata(true));
        public bool AllowMove
        {
            get { return (bool)GetValue(AllowMoveProperty); }
            set { SetValue(AllowMoveProperty, value); }
        }

        /// <summary>
        /// Collapsed is used rather than Hidden, so a hidden thumb takes no layout space. Nothing
        /// happens while _left is null, and OnApplyTemplate applies the current value later.
        /// </summary>
        private void UpdateLeftThumbVisibility()
        {
            if (_left != null)
            {
                if (IsLeftThumbVisible) 
                    _left.Visibility = Visibility.Visible; 
                else 
                    _left.Visibility = Visibility.Collapsed;
            }
        }
        private void UpdateRightThumbVisibility()
        {
            if (_right != null)
            {
                if (IsRightThumbVisible) 
                    _right.Visibility = Visibility.Visible;
                else 
                    _right.Visibility = Visibility.Collapsed;
            }
        }
        /// <summary>
        /// InitializeComponent loads this control's markup.
        /// </summary>
        public TimelineItem():base()
		{
            this.InitializeComponent();
		}
        #region implementation
        public override void OnApplyTemplate()
        {

            base.OnApplyTemplate();

            // Save links to thumbs
            _left = Template.FindName(PART_LeftThumb, this) as Thumb;
            // As with the left thumb, the as cast leaves the field null instead of throwing when
            // the named part is missing or is not a Thumb.
            _right = Template.FindName(PART_RightThumb, this) as Thumb;

            // Update they visibility
            UpdateLeftThumbVisibility();
            // Applies any values set before the template existed, since the change callbacks had
            // no thumbs to update then.
            UpdateRightThumbVisibility();
        }
        /// <summary>
        /// Matches on the thumb's Name only, so any thumb named PART_LeftThumb counts and every
        /// other thumb returns false; a null argument throws NullReferenceException.
        /// </summary>
        public bool IsLeftThumb(Thumb MyThumb)
        {
            if (MyThumb.Name == PART_LeftThumb)
            {
                return true;
            }
            return false;
        }
        #endregion
	}
}
