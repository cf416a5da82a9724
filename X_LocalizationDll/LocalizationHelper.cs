/*
 * Resolves localized strings for callers. It maps an assembly or a type to a dictionary URI and
 * keeps one cached LocalizationDictionary per URI. If the key has no entry, it returns the key
 * itself. The URI comes from a SetLocalizationDictionaryAttribute on the type, then on its
 * assembly; otherwise it is "<AssemblyName>;component/LocalizationDictionary.xaml". The static
 * cache lasts until ClearCache is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace Braveren.LocalizationTools
{
	public static class LocalizationHelper
	{
		public const string DefaultLocalizationDictionaryName = "LocalizationDictionary.xaml";

		private static readonly Dictionary<Uri, LocalizationDictionary> _dictionaries = new Dictionary<Uri, LocalizationDictionary>();

		public static bool ContainsString(string key)
		{
			// The dictionary is chosen from the assembly that calls this overload, so a wrapper in
			// another assembly would pick that assembly's dictionary.
			return ContainsString(key, Assembly.GetCallingAssembly());
		}

		public static bool ContainsString(string key, Assembly assembly)
		{
			return ContainsString(key, GetLocalizationDictionaryUri(assembly));
		}

		public static bool ContainsString(string key, Uri localizationDictionaryUri)
		{
			LocalizationDictionary dictionary = GetDictionary(localizationDictionaryUri);
			return dictionary != null && dictionary.ContainsString(key);
		}

		public static string GetString(string key)
		{
			return GetString(key, Assembly.GetCallingAssembly());
		}

		public static string GetString(string key, Assembly assembly)
		{
			return GetString(key, GetLocalizationDictionaryUri(assembly));
		}

		public static string GetString(string key, Uri localizationDictionaryUri)
		{
			LocalizationDictionary dictionary = GetDictionary(localizationDictionaryUri);
			if (dictionary != null && dictionary.ContainsString(key))
				return dictionary.GetString(key);
			// Text with no translation shows its key, so a gap is visible in the interface instead
			// of causing an exception.
			return key;
		}

		public static string GetStringForValue(object value)
		{
			if (value == null)
				throw new ArgumentNullException("value");
			// The result depends on the TypeConverter registered for the value's type;
			// EnumLocalizationConverter gives localized text only if the type is marked to use it.
			TypeConverter converter = TypeDescriptor.GetConverter(value.GetType());
			return converter.ConvertToString(value);
		}

		public static Uri GenerateUri(string assemblyName, string dictionaryName)
		{
			// For example, ("App", "LocalizationDictionary.xaml") gives the relative URI
			// "App;component/LocalizationDictionary.xaml".
			return new Uri(assemblyName + ";component/" + dictionaryName, UriKind.RelativeOrAbsolute);
		}

		private static LocalizationDictionary GetDictionary(Uri uri)
		{
			if (_dictionaries.ContainsKey(uri))
				return _dictionaries[uri];
			// If loading throws, nothing is added to the cache, so the next call tries to load
			// again.
			LocalizationDictionary dictionary = new LocalizationDictionary(uri);
			_dictionaries.Add(uri, dictionary);
			return dictionary;
		}

		public static void ClearCache()
		{
			_dictionaries.Clear();
		}

		public static Uri GetLocalizationDictionaryUri(Assembly assembly)
		{
			var attribute = assembly.GetCustomAttributes(typeof (SetLocalizationDictionaryAttribute), false).FirstOrDefault() as SetLocalizationDictionaryAttribute;
			if (attribute != null)
				return attribute.GetUri(assembly);
			return GenerateUri(assembly.GetName().Name, DefaultLocalizationDictionaryName);
		}

		public static Uri GetLocalizationDictionaryUri(Type type)
		{
			var attribute = type.GetCustomAttributes(typeof (SetLocalizationDictionaryAttribute), false).FirstOrDefault() as SetLocalizationDictionaryAttribute;
			if (attribute != null)
				return attribute.GetUri(type.Assembly);
			// A type without its own attribute uses its assembly's attribute, or the default
			// dictionary if there is none.
			return GetLocalizationDictionaryUri(type.Assembly);
		}
	}
}
