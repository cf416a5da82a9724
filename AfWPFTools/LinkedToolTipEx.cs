/*
 * Shows one shared rich popup, LinkedToolTip.Instance, for any FrameworkElement that carries the
 * attached text properties. Setting one of those properties gives the element a placeholder
 * ToolTip so WPF raises ToolTipOpening. It also binds InternalToolTip to ToolTip, which puts the
 * placeholder back if ToolTip is cleared. A class handler on every UIElement catches
 * ToolTipOpening, cancels the standard tooltip for qualifying elements, snapshots their properties
 * and starts a 500 ms delay; the delay's tick opens the popup if the mouse is still over the
 * element. An open popup closes after 20 s, on a click, or when a 20 ms poll finds the mouse over
 * neither the element nor the popup.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

namespace Braveren.AppFramework.WPF {
    [Localizability(LocalizationCategory.None, Readability = Readability.Readable, Modifiability = Modifiability.Modifiable)]
    public class LinkedToolTipEx {
        /// <summary>
        /// Snapshot for the element whose tooltip is pending or shown. InitDataContext replaces it
        /// on each qualifying ToolTipOpening, and both timer ticks and OpenToolTip read it.
        /// </summary>
        private static ToolTipDataContext _toolTipDataContext = null;
        /// <summary>
        /// When false, OnToolTipOpening suppresses placeholder tooltips and never starts the linked
        /// tooltip; it changes only through SetExtendedTooltipIsEnabled.
        /// </summary>
        private static bool _extendedTooltipIsEnabled = true;

        /// <summary>
        /// BeforeOpen means the next DurationShowTimer tick should open the popup; Opened means the
        /// same tick is the display timeout and should close it.
        /// </summary>
        private enum ToolTipState {
            BeforeOpen,
            Opened
        }
        private static ToolTipState _toolTipState = ToolTipState.BeforeOpen;

        /// <summary>
        /// Serves two roles, chosen by _toolTipState: a 500 ms open delay, and after OpenToolTip a
        /// 20000 ms display limit. CloseToolTip puts the 500 ms interval back.
        /// </summary>
        private static readonly DispatcherTimer DurationShowTimer;
        /// <summary>
        /// Polls every 20 ms, only while the popup is open, to notice the mouse leaving both the
        /// element and the popup.
        /// </summary>
        private static readonly DispatcherTimer MouseOverTimer;

        /// <summary>
        /// The class handlers registered here see ToolTipOpening and ToolTipClosing for every
        /// UIElement, not only for elements with linked properties.
        /// </summary>
        static LinkedToolTipEx() {
            
            MouseOverTimer = new DispatcherTimer(){ Interval = TimeSpan.FromMilliseconds( 20)};
            MouseOverTimer.Tick += MouseOverTimerTick;
            
            DurationShowTimer = new DispatcherTimer(){ Interval = TimeSpan.FromMilliseconds( 500)};
            DurationShowTimer.Tick += DurationShowTimerTick;
            
            EventManager.RegisterClassHandler(typeof(UIElement), ToolTipService.ToolTipOpeningEvent, new RoutedEventHandler(OnToolTipOpening));
            EventManager.RegisterClassHandler(typeof(UIElement), ToolTipService.ToolTipClosingEvent, new RoutedEventHandler(OnToolTipClosing));
        }

        /// <summary>
        /// Stopping first makes each tick one-shot. Example: in BeforeOpen after 500 ms, the popup
        /// opens only if the mouse is still strictly inside the element. Otherwise nothing happens
        /// and the state stays BeforeOpen until the next ToolTipOpening.
        /// </summary>
        private static void DurationShowTimerTick(object sender, EventArgs e) {
            DurationShowTimer.Stop();
            if (_toolTipState == ToolTipState.BeforeOpen) {
                var element = _toolTipDataContext.Element as FrameworkElement;
                if (element != null && !IsInsideArea(element))
                    return;
                OpenToolTip();
            } else if (_toolTipState == ToolTipState.Opened) {
                CloseToolTip();
            }
        }

        /// <summary>
        /// Keeps the popup open while the mouse is over either the popup content or the original
        /// element. It closes the popup when the popup has no FrameworkElement child, when the
        /// stored element is not a FrameworkElement, or when the mouse is over neither.
        /// </summary>
        private static void MouseOverTimerTick(object sender, EventArgs e) {
            var initialElement = _toolTipDataContext.Element as FrameworkElement;
            var toolTipElement = LinkedToolTip.Instance.Child as FrameworkElement;

            if ((toolTipElement != null) && IsInsideArea(toolTipElement))
                return;

            if ((toolTipElement == null || initialElement == null) || (!IsInsideArea(initialElement) && !IsInsideArea(toolTipElement))) {
                CloseToolTip();
            }
        }

        /// <summary>
        /// Compares coordinates relative to the element with strict inequalities, so the border
        /// lines count as outside. Example: for a 100 x 20 element, (50, 10) is inside while (0,
        /// 10) and (100, 10) are not.
        /// </summary>
        private static bool IsInsideArea(FrameworkElement element) {
            if(element == null)
                throw new ArgumentNullException("element is NULL");

            Point pos = Mouse.GetPosition(element);
            if (pos.X > 0 && pos.Y > 0 && pos.X < element.RenderSize.Width && pos.Y < element.RenderSize.Height)
                return true;

            return false;
        }

        /// <summary>
        /// All six text properties share CommonValueChangedCallback, so giving any one of them a
        /// value hooks up the element.
        /// </summary>
        [Localizability(LocalizationCategory.Text, Readability = Readability.Readable, Modifiability = Modifiability.Modifiable)]
        public static readonly DependencyProperty CaptionProperty =
            DependencyProperty.RegisterAttached("Caption", typeof (object), typeof (LinkedToolTipEx),
                                                new PropertyMetadata(null, CommonValueChangedCallback));

        [Localizability(LocalizationCategory.Text, Readability = Readability.Readable, Modifiability = Modifiability.Modifiable)]
        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.RegisterAttached("Content", typeof (object), typeof (LinkedToolTipEx),
                                                new PropertyMetadata(null, CommonValueChangedCallback));

        [Localizability(LocalizationCategory.Text, Readability = Readability.Readable, Modifiability = Modifiability.Modifiable)]
        public static readonly DependencyProperty MediaCaptionProperty =
            DependencyProperty.RegisterAttached("MediaCaption", typeof (object), typeof (LinkedToolTipEx),
                                                new PropertyMetadata(null, CommonValueChangedCallback));

        [Localizability(LocalizationCategory.Text, Readability = Readability.Readable, Modifiability = Modifiability.Modifiable)]
        public static readonly DependencyProperty MediaLinkProperty =
        DependencyProperty.RegisterAttached("MediaLink", typeof(object), typeof(LinkedToolTipEx),
                                            new PropertyMetadata(null, CommonValueChangedCallback));

        [Localizability(LocalizationCategory.Text, Readability = Readability.Readable, Modifiability = Modifiability.Modifiable)]
        public static readonly DependencyProperty MoreInfoCaptionProperty =
            DependencyProperty.RegisterAttached("MoreInfoCaption", typeof (object), typeof (LinkedToolTipEx),
                                                new PropertyMetadata(null, CommonValueChangedCallback));

        [Localizability(LocalizationCategory.Text, Readability = Readability.Readable, Modifiability = Modifiability.Modifiable)]
        public static readonly DependencyProperty MoreInfoLinkProperty =
        DependencyProperty.RegisterAttached("MoreInfoLink", typeof(object), typeof(LinkedToolTipEx),
                                            new PropertyMetadata(null, CommonValueChangedCallback));

        /// <summary>
        /// Defaults to LinkedToolTipPlacement.Right and has no change callback, so setting only
        /// Placement never hooks up an element; the value is just copied into the data context.
        /// </summary>
        public static readonly DependencyProperty PlacementProperty =
            DependencyProperty.RegisterAttached("Placement", typeof (LinkedToolTipPlacement), typeof (LinkedToolTipEx),
                                                new PropertyMetadata(LinkedToolTipPlacement.Right));

        /// <summary>
        /// Runs on every change of any text property, including a change to null;
        /// AttachLinkedTooltipLogic returns early once the element is hooked up.
        /// </summary>
        private static void CommonValueChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            AttachLinkedTooltipLogic(d);
        }

        /// <summary>
        /// Mirrors the element's own ToolTip through the one-way binding made in
        /// AttachLinkedTooltipLogic; its callback restores the placeholder when ToolTip turns null.
        /// </summary>
        public static readonly DependencyProperty InternalToolTipProperty =
            DependencyProperty.RegisterAttached("InternalToolTip", typeof (object), typeof (LinkedToolTipEx),
                                                new PropertyMetadata(null, InternalToolTipChanged));

        private static void AttachLinkedTooltipLogic(DependencyObject dObject) {
            FrameworkElement element = dObject as FrameworkElement;
            if ( element == null) return;

            // Runs before the early return, so the type of the last element touched here is
            // recorded on LinkedToolTip on every property change.
            LinkedToolTip.ElementType = dObject.GetType();
            var binding = BindingOperations.GetBinding(dObject, InternalToolTipProperty);
            // An existing binding on InternalToolTip marks the element as already hooked up, so
            // later property changes stop here.
            if (binding != null) return;

            var bindingExpressionElement = element.GetBindingExpression(FrameworkElement.ToolTipProperty);
            // The placeholder is set only when ToolTip is neither set nor bound, so a real tooltip
            // or a ToolTip binding is left alone. WPF raises ToolTipOpening only for elements
            // whose ToolTip is non-null.
            if (element.ToolTip == null && bindingExpressionElement == null)
                element.ToolTip = DUMMY_TOOLTIP_NAME;


            // The binding path is resolved on the element itself, so InternalToolTipChanged sees
            // each later change of its ToolTip.
            binding = new Binding("ToolTip"){ Mode = BindingMode.OneWay, Source = dObject};
            BindingOperations.SetBinding(dObject, InternalToolTipProperty, binding);
        }

        /// <summary>
        /// Requires non-empty Content and both MediaCaption and MediaLink, each read as a string.
        /// The condition reduces to isMediaSpecified, so the more-info pair does not change the
        /// result. Example: Content and both more-info values set but no MediaLink gives false.
        /// </summary>
        private static bool IsAllNeededPropsIsSpecified(UIElement element) {
            bool result = false;

            if (string.IsNullOrEmpty(GetContent(element) as string)) 
                return false;

            bool isMediaSpecified = !string.IsNullOrEmpty(GetMediaCaption(element) as string) && !string.IsNullOrEmpty(GetMediaLink(element) as string);
            bool isMoreInfoSpecified = !string.IsNullOrEmpty(GetMoreInfoCaption(element) as string) && !string.IsNullOrEmpty(GetMoreInfoLink(element) as string);
            if ((isMediaSpecified && !isMoreInfoSpecified) || (isMediaSpecified && isMoreInfoSpecified)) {
                result = true;
            }

            return result;
        }


        #region process

        /// <summary>
        /// Copies the attached values once, casting each to string, so a non-string value becomes
        /// null and later property changes do not reach a popup that is already showing.
        /// </summary>
        private static void InitDataContext(UIElement element) {
            _toolTipDataContext = new ToolTipDataContext {
                                                             Element = element,
                                                             Caption = GetCaption(element) as string,
                                                             Content = GetContent(element) as string,
                                                             MediaCaption = GetMediaCaption(element) as string,
                                                             MediaLink = GetMediaLink(element) as string,
                                                             MoreInfoCaption = GetMoreInfoCaption(element) as string,
                                                             MoreInfoLink = GetMoreInfoLink(element) as string,
                                                             Placement = GetPlacement(element)
                                                         };
            // In debug mode, captions are swapped for their raw links before the popup sees them.
            DevMode(_toolTipDataContext);
        }

        private static void OpenToolTip() {
            // The data context is assigned before PlacementTarget and IsOpen so the popup opens
            // already bound to the new content.
            LinkedToolTip.Instance.DataContext = _toolTipDataContext;
            LinkedToolTip.Instance.PlacementTarget = _toolTipDataContext.Element;
            LinkedToolTip.Instance.IsOpen = true;

            // A true argument comes from the popup's close command and calls DontAskAgainHandler
            // before closing; false comes from following a link and only closes the popup.
            _toolTipDataContext.CloseToolTipHandler = (userInvokedClose) => {
                if (userInvokedClose) DontAskAgainHandler.Invoke();
                CloseToolTip();
            };

            _toolTipState = ToolTipState.Opened;

            // From here the next DurationShowTimer tick, 20 s later, falls into the Opened branch
            // and closes the popup.
            DurationShowTimer.Interval = TimeSpan.FromMilliseconds(20000);
            DurationShowTimer.Start();
            MouseOverTimer.Start();
        }

        /// <summary>
        /// Runs whether or not the popup is open. It ends in BeforeOpen with the 500 ms delay
        /// restored and both timers stopped, which also cancels an open that is still pending.
        /// </summary>
        private static void CloseToolTip() {
            LinkedToolTip.Instance.PlacementTarget = null;
            LinkedToolTip.Instance.IsOpen = false;
            LinkedToolTip.Instance.DataContext = null;
            // Clearing the handler on the old context leaves only the context shown next able to
            // close the popup.
            if (_toolTipDataContext != null) _toolTipDataContext.CloseToolTipHandler = null;

            DurationShowTimer.Stop();
            _toolTipState = ToolTipState.BeforeOpen;
            DurationShowTimer.Interval = TimeSpan.FromMilliseconds(500);

            MouseOverTimer.Stop();
        }

        /// <summary>
        /// Invoked only when the user closes the popup through its close command.
        /// </summary>
        public static Action DontAskAgainHandler { get; set; }

        #endregion process


        private static void OnToolTipOpening(object sender, RoutedEventArgs e) {
            
            FrameworkElement element = sender as FrameworkElement;
            // If ToolTipOpening fires while the mouse is not inside the element, any linked
            // tooltip is closed and the standard tooltip is cancelled.
            if ( !IsInsideArea( element )) {
                CloseToolTip();
                e.Handled = true;
                return;
            }

            // When CustomToolTipService reports tooltips disabled for the element, the method
            // returns without setting Handled, so WPF goes on with its own tooltip.
            bool isToolTipEnabled = CustomToolTipService.IsToolTipEnabled(element);
            if (!isToolTipEnabled)
                return;

            // Removing before adding keeps exactly one subscription however often this runs. It
            // also runs for elements that never use the linked tooltip, so a click on any of them
            // closes an open linked tooltip.
            element.PreviewMouseLeftButtonUp -= ElementPreviewMouseLeftButtonUp;
            element.PreviewMouseLeftButtonUp += ElementPreviewMouseLeftButtonUp;            

            // With the extended tooltip off, only the placeholder is suppressed; an element's real
            // ToolTip still shows normally.
            if (!_extendedTooltipIsEnabled) {
                if (element != null && element.ToolTip != null && element.ToolTip.Equals(DUMMY_TOOLTIP_NAME))
                    e.Handled = true;
                return;
            }

            // Setting Handled cancels the standard tooltip, so a qualifying element shows only the
            // linked popup after the delay. An element that has linked properties but fails
            // IsAllNeededPropsIsSpecified falls through unhandled, and WPF shows whatever ToolTip
            // it has, placeholder included.
            if (element != null && HasLinkedToolTip(element)) {
                if (IsAllNeededPropsIsSpecified(element)) {
                    // Moving to another element closes the open popup first, so the new context is
                    // not shown against the old target.
                    if (_toolTipDataContext != null && !element.Equals(_toolTipDataContext.Element) && LinkedToolTip.Instance.IsOpen) {
                        CloseToolTip();
                    }
                    InitDataContext(element);
                    DurationShowTimer.Start();
                    e.Handled = true; 
                }
                return;
            }

        }

        /// <summary>
        /// One-shot: the handler unsubscribes itself, then closes any pending or shown linked
        /// tooltip.
        /// </summary>
        private static void ElementPreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e) {
            (sender as FrameworkElement).PreviewMouseLeftButtonUp -= ElementPreviewMouseLeftButtonUp;
            CloseToolTip();
        }

        /// <summary>
        /// Removes the click handler when the standard tooltip closes; OnToolTipOpening adds it
        /// again next time.
        /// </summary>
        private static void OnToolTipClosing(object sender, RoutedEventArgs e) {
            (sender as FrameworkElement).PreviewMouseLeftButtonUp -= ElementPreviewMouseLeftButtonUp;
        }

        /// <summary>
        /// The non-short-circuit | evaluates all six getters; the result also counts the Placement
        /// check.
        /// </summary>
        private static bool HasLinkedToolTip(DependencyObject dObject) {
            bool valuableProp = (GetCaption(dObject) != null |
                          GetContent(dObject) != null |
                          GetMediaCaption(dObject) != null |
                          GetMediaLink(dObject) != null |
                          GetMoreInfoCaption(dObject) != null | GetMoreInfoLink(dObject) != null);

            LinkedToolTipPlacement placementProp = GetPlacement(dObject);

            return (valuableProp || placementProp != null);
        }

        /// <summary>
        /// Turning the feature off closes any pending or open linked tooltip at once; turning it on
        /// takes effect at the next ToolTipOpening.
        /// </summary>
        public static void SetExtendedTooltipIsEnabled(bool isEnabled) {
            _extendedTooltipIsEnabled = isEnabled;
            if (!isEnabled) CloseToolTip();
        }

        private static bool _isDebug;
        /// <summary>
        /// Turning debug on lifts the popup's width limit. DevMode also reads this flag for each
        /// new data context.
        /// </summary>
        public static bool IsDebug {
            get { return _isDebug; }
            set {
                if (_isDebug == value) return;
                _isDebug = value;
                if (_isDebug) LinkedToolTip.Instance.MaxWidth = double.PositiveInfinity;
            }
        }

        /// <summary>
        /// OnToolTipOpening compares an element's ToolTip against this value to tell a placeholder
        /// from a real tooltip.
        /// </summary>
        private const string DUMMY_TOOLTIP_NAME = "DummyToolTip";

        /// <summary>
        /// MediaCaption always takes MediaLink, even when that link is null, while MoreInfoCaption
        /// is replaced only by a non-empty MoreInfoLink.
        /// </summary>
        private static void DevMode(ToolTipDataContext toolTipDataContext) {
            if (!IsDebug) return;

            toolTipDataContext.MediaCaption = toolTipDataContext.MediaLink;
            if (!string.IsNullOrEmpty(toolTipDataContext.MoreInfoLink))
                toolTipDataContext.MoreInfoCaption = toolTipDataContext.MoreInfoLink;
        }

        /// <summary>
        /// Replaces each lesson link resource found in the dictionary with its own key. Example:
        /// with 2 chapters and 3 lessons per chapter it tries six keys, with chapters padded to 01
        /// and 02 by D2 and lessons 1 to 3. Missing keys are skipped, not added.
        /// </summary>
        private static void DebugReplacedResources(ResourceDictionary resDict, int chapters, int lessonsInChapter) {
            const string resourceKeyPattern = "HelpTool.LinkedInfotips.Lesson_{0:D2}_{1}.Link";
            for (int i = 1; i <= chapters; i++) {
                for (int j = 1; j <= lessonsInChapter; j++) {
                    string resourceKey = string.Format(resourceKeyPattern, i, j);
                    if (resDict.Contains(resourceKey))
                        resDict[resourceKey] = resourceKey;
                }
            }
        }

        /// <summary>
        /// These accessors follow the attached-property naming pattern that XAML uses. Each setter
        /// goes through SetValue, so a changed value triggers the property's callback.
        /// </summary>
        public static void SetCaption(DependencyObject element, object value) {
            element.SetValue(CaptionProperty, value);
        }

        public static object GetCaption(DependencyObject element) {
            return element.GetValue(CaptionProperty);
        }

        public static void SetContent(DependencyObject element, object value) {
            element.SetValue(ContentProperty, value);
        }

        public static object GetContent(DependencyObject element) {
            return  element.GetValue(ContentProperty);
        }

        public static void SetMediaCaption(DependencyObject element, object value) {
            element.SetValue(MediaCaptionProperty, value);
        }

        public static object GetMediaCaption(DependencyObject element) {
            return element.GetValue(MediaCaptionProperty);
        }

        public static void SetMediaLink(DependencyObject element, object value)
        {
            element.SetValue(MediaLinkProperty, value);
        }

        public static object GetMediaLink(DependencyObject element)
        {
            return element.GetValue(MediaLinkProperty);
        }

        public static void SetMoreInfoCaption(DependencyObject element, object value) {
            element.SetValue(MoreInfoCaptionProperty, value);
        }

        public static object GetMoreInfoCaption(DependencyObject element) {
            return element.GetValue(MoreInfoCaptionProperty);
        }

        public static void SetMoreInfoLink(DependencyObject element, object value)
        {
            element.SetValue(MoreInfoLinkProperty, value);
        }

        public static object GetMoreInfoLink(DependencyObject element)
        {
            return element.GetValue(MoreInfoLinkProperty);
        }

        public static void SetPlacement(DependencyObject element, LinkedToolTipPlacement value) {
            element.SetValue(PlacementProperty, value);
        }

        /// <summary>
        /// Unboxes the stored value, which is LinkedToolTipPlacement.Right unless it has been set.
        /// </summary>
        public static LinkedToolTipPlacement GetPlacement(DependencyObject element) {
            return (LinkedToolTipPlacement) element.GetValue(PlacementProperty);
        }



        /// <summary>
        /// Restores the placeholder when ToolTip becomes null, as long as the element still has
        /// linked properties and ToolTip is not bound, so ToolTipOpening keeps firing for it.
        /// </summary>
        private static void InternalToolTipChanged(DependencyObject d, DependencyPropertyChangedEventArgs e) {
            FrameworkElement element = d as FrameworkElement;
            if (element == null)
                return;

            var bindingExpressionElement = element.GetBindingExpression(FrameworkElement.ToolTipProperty);

            if (e.NewValue == null && HasLinkedToolTip(d) && bindingExpressionElement == null)
                element.ToolTip = DUMMY_TOOLTIP_NAME;
        }

        /// <summary>
        /// Normally filled by the binding. Setting a local value replaces that one-way binding, and
        /// the next text property change binds it again.
        /// </summary>
        public static void SetInternalToolTip(DependencyObject element, object toolTip) {
            element.SetValue(InternalToolTipProperty, toolTip);
        }

        public static object GetInternalToolTip(DependencyObject element) {
            return element.GetValue(InternalToolTipProperty);
        }
    }
}
