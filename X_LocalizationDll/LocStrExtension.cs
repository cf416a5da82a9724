/*
 * A XAML markup extension that turns a localization key into a string when the markup loads. If no
 * dictionary URI is given, it reads the base URI of the XAML file and takes the assembly name from
 * the first segment of that path. It then finds that loaded assembly and asks LocalizationHelper
 * for the string from the assembly's dictionary. If a URI is given, it looks the key up in that
 * dictionary instead. When either lookup step fails, it writes a trace message and returns null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Markup;
using Braveren.AppFramework;

namespace Braveren.LocalizationTools
{
	[MarkupExtensionReturnType(typeof(String))]
	public class LocStrExtension : MarkupExtension
	{
		private Uri _locDicUri;
		/// <summary>
		/// Assembly names are cached by the XAML file's local path; the cache is static, so all
		/// instances share it.
		/// </summary>
		private static Dictionary<string, string> _uri2assemblyNameCache = new Dictionary<string, string>();

		public LocStrExtension(string locDicKey)
		{
			LocDicKey = locDicKey;
		}

		public string LocDicKey { get; set; }

		public string LocDicUri
		{
			get { return _locDicUri == null ? null : _locDicUri.OriginalString; }
			// The string is parsed as a relative URI, so an absolute string makes the Uri
			// constructor throw.
			set { _locDicUri = value == null ? null : new Uri(value, UriKind.Relative); }
		}

		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			// Получаем ссылку на Assembly, где находится XAML-файл
			if (string.IsNullOrEmpty(LocDicUri))
			{
				// Обращаемся к serviceProvider для того, чтобы узнать в каком файле используется расширение разметки
				var uriContext = (IUriContext)serviceProvider.GetService(typeof(IUriContext));
				string fileName = uriContext.BaseUri.LocalPath;
				string assemblyName = GetAssemblyNameByUri(fileName);
				if (assemblyName == null)
				{
					string message = "Localization: Cannot extract assembly name from uri: " + fileName;
					DebugLog.Trace(912u, 0u, message);
					return null;
				}

				// Ищем Assembly по имени
				var assemblies = AppDomain.CurrentDomain.GetAssemblies();
				var assembly = assemblies.FirstOrDefault(a => a.GetName().Name == assemblyName);
				if (assembly == null)
				{
					string message = "Localization: Cannot get assembly object by assembly's name: " + assemblyName;
					DebugLog.Trace(912u, 0u, message);
					return null;
				}

				return LocalizationHelper.GetString(LocDicKey, LocalizationHelper.GetLocalizationDictionaryUri(assembly));
			}
			else
			{
				return LocalizationHelper.GetString(LocDicKey, _locDicUri);
			}
		}

		/// <summary>
		/// For a path such as "/Name;component/View.xaml", ';' is at index 5, so Substring(1, 4)
		/// gives "Name". If the path does not start with '/', has no ';', or has ';' at index 1,
		/// the method returns null and caches nothing.
		/// </summary>
		private static string GetAssemblyNameByUri(string uri)
		{
			string assemblyName;
			if (!_uri2assemblyNameCache.TryGetValue(uri, out assemblyName))
			{
				if (string.IsNullOrEmpty(uri) || uri[0] != '/')
					return null;

				int assemblyNameEndIndex = uri.IndexOf(";");
				if (assemblyNameEndIndex <= 1)
					return null;

				assemblyName = uri.Substring(1, assemblyNameEndIndex - 1);
				_uri2assemblyNameCache.Add(uri, assemblyName);
			}
			return assemblyName;
		}
	}
}
