/*
 * Defines the bubbling QueryParentControl routed event together with Add/Remove handler methods in
 * the naming pattern XAML uses for attached events, so handlers on ancestors receive it when it is
 * raised below them.
 */
namespace Braveren.AppFramework.WPF
{
    #region Using Directives
    using System.Windows;
    using System.Windows.Controls;
	#endregion

public static class ParentControlQuery
{
    public static readonly RoutedEvent QueryParentControlEvent = EventManager.RegisterRoutedEvent("QueryParentControl",
        RoutingStrategy.Bubble, typeof(ParentControlQueryHandler), typeof(UIElement));

    /// <summary>
    /// Elements that are not UIElement are skipped without error, here and in the remove method.
    /// </summary>
    public static void AddQueryParentControlHandler(DependencyObject element, ParentControlQueryHandler handler)
    {
        UIElement el = element as UIElement;
        if (el != null)
        {
            el.AddHandler(ParentControlQuery.QueryParentControlEvent, handler);
        }
    }

    public static void RemoveQueryParentControlHandler(DependencyObject element, ParentControlQueryHandler handler)
    {
        UIElement el = element as UIElement;
        if (el != null)
        {
            el.RemoveHandler(ParentControlQuery.QueryParentControlEvent, handler);
        }
    }
}
}
