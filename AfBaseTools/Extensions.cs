using System;

namespace Braveren.AppFramework
{
    /// <summary>
    /// Small conditional helpers: run an action on a value that is not null, or when a condition
    /// holds.
    /// </summary>
    public static class ConditionalExtensions
    {
        public static void IfNotNull<T>(this T value, Action<T> action) where T : class
        {
            if (value != null)
            {
                action(value);
            }
        }

        public static void IfTrue(this bool condition, Action action)
        {
            if (condition)
            {
                action();
            }
        }
    }
}
