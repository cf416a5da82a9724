/*
 * Replaces an element's tooltip with a CustomToolTip whose Caption and Content are bound one-way
 * to the element's CustomToolTipService attached properties. XAML reaches this through
 * CustomToolTipExtension, and code reaches it through AttachToolTip; both paths also set the
 * element's ToolTipService timing. Once CustomToolTipService's static constructor has run, a class
 * handler sees ToolTipOpening for every UIElement. It cancels the tooltip when tooltips are
 * switched off through IsToolTipEnabledRecursive, when the ISettings flag reads false, or when the
 * text would only repeat what a TextBlock already shows in full.
 */
namespace Braveren.AppFramework.WPF
{
    using System;
    using System.Windows;
    using System.ComponentModel;
    using System.Windows.Controls.Primitives;
    using System.Windows.Markup;
    using System.Windows.Controls;
    using System.Windows.Data;

    /// <summary>
    /// A ToolTip with a Caption slot next to the inherited Content; the constructor is internal, so
    /// only code in this assembly, such as CustomToolTipExtension, creates instances.
    /// </summary>
    public class CustomToolTip : ToolTip
    {
        /// <summary>
        /// Caption accepts any object and defaults to null; ProvideValueInternal binds it so that a
        /// null or unresolved source shows as an empty string instead.
        /// </summary>
        public static readonly DependencyProperty CaptionProperty = DependencyProperty.Register("Caption",
            typeof(object), typeof(CustomToolTip),
            new FrameworkPropertyMetadata(null));

        public static readonly DependencyProperty InitialShowDelayProperty = DependencyProperty.Register(
            "InitialShowDelay", typeof(int), typeof(CustomToolTip),
            new FrameworkPropertyMetadata(1000));

        internal CustomToolTip() : base()
        {

        }

        [Bindable(true)]
        public object Caption
        {
            get { return GetValue(CaptionProperty); }
            set { SetValue(CaptionProperty, value); }
        }

        [Bindable(true)]
        public int InitialShowDelay
        {
            get { return (int)GetValue(InitialShowDelayProperty); }
            set { SetValue(InitialShowDelayProperty, value); }
        }
    }

    [MarkupExtensionReturnType(typeof(ToolTip))]
    public class CustomToolTipExtension : MarkupExtension
    {
        /// <summary>
        /// Passed to ToolTipService.SetShowDuration, which counts milliseconds, so a tip stays open
        /// for 20 seconds.
        /// </summary>
        internal const int ToolTipDuration = 20000;
        internal const int OpenToolTipDelay = 500;

        /// <summary>
        /// Привязывает переданный элемент к CustomToolTip
        /// </summary>
        /// <param name="targetObject">Элемент к которому нужно привязаться</param>
        public static void AttachToolTip(FrameworkElement targetObject)
        {
            // Overwrites whatever ToolTip the element already had, giving code-behind the same
            // result as using the markup extension in XAML.
            targetObject.ToolTip = ProvideValueInternal(targetObject);
        }

        /// <summary>
        /// Привязывает вызывающий элемент к CustomToolTip как ToolTip
        /// </summary>
        /// <param name="serviceProvider"></param>
        /// <returns>Привязанный CustomToolTip</returns>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {            
            IProvideValueTarget provideValue = (IProvideValueTarget)serviceProvider.GetService(typeof(IProvideValueTarget));

            // Inside a template the target is a shared placeholder rather than a real element, so
            // the extension returns itself and WPF evaluates it again for each element the
            // template produces.
            if (provideValue.TargetObject.GetType().FullName == "System.Windows.SharedDp")
            {
                return this;
            }

            // Any target that is not a UIElement gets null, so no tooltip is set on it.
            UIElement targetElement = provideValue.TargetObject as UIElement;
            if (targetElement == null)
            {
                return null;
            }
            return ProvideValueInternal(targetElement);
        }

        /// <summary>
        /// Создаёт CustomToolTip, привязанный к свойствам CustomToolTipService элемента
        /// </summary>
        /// <param name="targetObject">Биндится (Binding Source) к этому элементу</param>
        /// <returns>Привязанный CustomToolTip</returns>
        private static object ProvideValueInternal(UIElement targetObject)
        {
            // Заменяем штатный ToolTip на кастомный
            CustomToolTip newToolTip = new CustomToolTip();

            // Привязываем свойство Caption нового CT к свойству Caption целевого объекта 
            newToolTip.SetBinding(CustomToolTip.CaptionProperty,
                new Binding()
                {
                    Path = new PropertyPath(CustomToolTipService.CaptionProperty),
                    Source = targetObject,
                    Mode = BindingMode.OneWay,
                    FallbackValue = string.Empty,
                    TargetNullValue = string.Empty
                });
            // Привязываем свойство Content нового CT к свойству CustomToolTipService.Content целевого объекта 
            newToolTip.SetBinding(CustomToolTip.ContentProperty,
                new Binding()
                {
                    Path = new PropertyPath(CustomToolTipService.ContentProperty),
                    Source = targetObject,
                    Mode = BindingMode.OneWay,
                    FallbackValue = string.Empty,
                    TargetNullValue = string.Empty
                });

            // The delays are attached to the owning element, which is where ToolTipService reads
            // them; a zero initial delay and a zero between-show delay open the tip immediately,
            // including when moving from one tipped element to the next.
            ToolTipService.SetInitialShowDelay(targetObject, 0);
            ToolTipService.SetShowDuration(targetObject, ToolTipDuration);
            ToolTipService.SetBetweenShowDelay(targetObject, 0);

            return newToolTip;
        }
    }

    [Localizability(LocalizationCategory.ToolTip, Readability = Readability.Readable, Modifiability = Modifiability.Modifiable)]
    public class CustomToolTipService
    {
        /// <summary>
        /// Заголовок подсказки, привязываемый к свойству Caption CustomToolTip
        /// </summary>
        [Localizability(LocalizationCategory.ToolTip, Readability = Readability.Readable, Modifiability = Modifiability.Modifiable)]
        public static readonly DependencyProperty CaptionProperty;

        /// <summary>
        /// Содержимое подсказки, привязываемое к свойству Content CustomToolTip
        /// </summary>
        [Localizability(LocalizationCategory.ToolTip, Readability = Readability.Readable, Modifiability = Modifiability.Modifiable)]
        public static readonly DependencyProperty ContentProperty;

        /// <summary>
        /// The static constructor runs once, before the type's first use (for example when
        /// ProvideValueInternal reads CaptionProperty), so the global opening handler exists only
        /// from then on. IsToolTipEnabledRecursive defaults to true, which means tooltips stay on
        /// unless some element sets it to false.
        /// </summary>
        static CustomToolTipService()
        {
            CaptionProperty = DependencyProperty.RegisterAttached("Caption", typeof(object), typeof(CustomToolTipService));
            ContentProperty = DependencyProperty.RegisterAttached("Content", typeof(object), typeof(CustomToolTipService));

            IsToolTipEnabledRecursiveProperty = DependencyProperty.RegisterAttached("IsToolTipEnabledRecursive", typeof(bool), typeof(CustomToolTipService),
                    new PropertyMetadata(true));

            // A class handler on UIElement fires for every instance's ToolTipOpening, including
            // plain string tooltips that never went through CustomToolTipExtension.
            EventManager.RegisterClassHandler(typeof(UIElement), ToolTipService.ToolTipOpeningEvent, new ToolTipEventHandler(OnGlobalToolTipOpening));
        }

        /// <summary>
        /// These static Get/Set pairs follow the attached-property naming pattern, so XAML can set
        /// CustomToolTipService.Caption and CustomToolTipService.Content on any UIElement.
        /// </summary>
        public static void SetCaption(UIElement element, object value)
        {
            element.SetValue(CaptionProperty, value);
        }

        public static object GetCaption(UIElement element)
        {
            return element.GetValue(CaptionProperty);
        }

        public static void SetContent(UIElement element, object value)
        {
            element.SetValue(ContentProperty, value);
        }

        public static object GetContent(UIElement element)
        {
            return element.GetValue(ContentProperty);
        }

        #region IsToolTipEnabledRecursive

        public static readonly DependencyProperty IsToolTipEnabledRecursiveProperty;

        public static bool GetIsToolTipEnabledRecursive(DependencyObject d)
        {
            return (bool)d.GetValue(IsToolTipEnabledRecursiveProperty);
        }

        public static void SetIsToolTipEnabledRecursive(DependencyObject d, bool value)
        {
            d.SetValue(IsToolTipEnabledRecursiveProperty, value);
        }
        #endregion

        //Returns false if the tooltip text is empty or a TextBlock with the same text already shows it in full
        private static bool IsNeedToolTip(DependencyObject d)
        {
            // The candidate TextBlocks come from the element's subtree; the element itself is
            // added when it is a TextBlock, so its own text is compared with its own tip.
            var childList = VisualTree.FindAllChild<TextBlock>(d);

            if (d != null && d is TextBlock)
                childList.Add(d);

            FrameworkElement frame = d as FrameworkElement;

            string sourceText;

            // Only string tips and ContentControl tips are compared; ToolTip, and therefore
            // CustomToolTip, derives from ContentControl. Any other tooltip object returns true
            // and is shown.
            if(frame.ToolTip is string)
            {
                sourceText = frame.ToolTip.ToString();
            }
            else if (frame.ToolTip is ContentControl)
            {
                // A null Content yields an empty string.
                sourceText = Convert.ToString((frame.ToolTip as ContentControl).Content);
            }
            else
            {
                return true;
            }

            // Empty or whitespace text suppresses the tip; this covers a CustomToolTip whose
            // Content binding fell back to string.Empty.
            if (string.IsNullOrWhiteSpace(sourceText))
                return false;

            foreach (TextBlock dp in childList)
            {
                string childText = dp.Text.ToString();
                if (sourceText.Equals(childText))
                {
                    // Measuring with infinite space gives the width needed for the whole text on
                    // one line.
                    dp.Measure(new Size(Double.PositiveInfinity, Double.PositiveInfinity));
                    // If ActualWidth is at least that width (the 0.00001 tolerance absorbs
                    // rounding), the text is fully visible and the tip would only repeat it; a
                    // matching but clipped TextBlock lets the search continue.
                    if (dp.ActualWidth - dp.DesiredSize.Width > -0.00001)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        private static void OnGlobalToolTipOpening(object sender, ToolTipEventArgs e)
        {
            DependencyObject dp = sender as DependencyObject;
            // When no ISettings instance is available, the handler returns early and leaves every
            // tooltip alone.
            ISettings service = PublicInterface.Get<ISettings>();

            if (dp == null || service == null)
                return;

            bool isSettingEnable = service.ReadSettingBool("IsToolTipsEnableCategory", "IsToolTipsEnableTag", true);

            // The || short-circuits, so the TextBlock measuring in IsNeedToolTip runs only after
            // the tree check and the setting have both allowed the tip.
            if (!IsToolTipEnabled(dp) || !isSettingEnable || !IsNeedToolTip(dp))
            {
                // Marking ToolTipOpening as handled stops WPF from opening the tooltip.
                e.Handled = true;
            }
        }

        public static bool IsToolTipEnabled(DependencyObject d)
        {
            // The tip is disabled as soon as VisualTree reports an element for which
            // IsToolTipEnabledRecursive is false; since the default is true, that value has to be
            // set explicitly somewhere.
            DependencyObject parent = VisualTree.FindParentElementByCriteria(d,
                    (DependencyObject obj) => { return !GetIsToolTipEnabledRecursive(obj); });

            if (parent != null)
            {
                return false;
            }

            return true;
        }
    }
}
