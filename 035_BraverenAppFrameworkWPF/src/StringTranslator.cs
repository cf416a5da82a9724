using System.Windows;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// The localized strings of the application: string resources found by key in the
    /// application's resources (the skins and localization dictionaries merged there).
    /// </summary>
    public static class StringTranslator
    {
        /// <summary>
        /// The string for the key, or the key itself when there is none.
        /// </summary>
        public static string GetString(string key)
        {
            string value;
            return TryGetString(key, out value) ? value : key;
        }

        public static bool TryGetString(string key, out string value)
        {
            value = null;
            if (key != null && Application.Current != null)
            {
                value = Application.Current.TryFindResource(key) as string;
            }
            return value != null;
        }
    }
}
