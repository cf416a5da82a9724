using System.Linq;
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
            value = key != null && IsPresentationFrameworkLoaded ? FindString(key) : null;
            return value != null;
        }

        /// <summary>
        /// Without WPF's own assemblies loaded there is no application to hold resources; the
        /// check keeps WPF's types out of the lookup then (a runtime without WPF can't load them).
        /// </summary>
        private static readonly bool IsPresentationFrameworkLoaded =
            System.AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == "PresentationFramework");

        /// <summary>
        /// The dictionaries hold plain strings or LocalizableString entries.
        /// </summary>
        private static string FindString(string key)
        {
            object resource = Application.Current == null ? null : Application.Current.TryFindResource(key);
            Braveren.LocalizationTools.LocalizableString localizable = resource as Braveren.LocalizationTools.LocalizableString;
            return localizable != null ? localizable.Content : resource as string;
        }
    }
}
