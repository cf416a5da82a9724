/*
 * Names the localization dictionary for an assembly, class, struct or enum, and LocalizationHelper
 * reads it. One constructor takes a relative or absolute URI and uses it unchanged. The other
 * takes an assembly name and a path. Either may be null, and is then replaced by the target's
 * assembly name or by LocalizationDictionary.xaml.
 */
using System;
using System.Reflection;

namespace Braveren.LocalizationTools
{
	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Struct | AttributeTargets.Enum, AllowMultiple = false, Inherited = false)]
	public class SetLocalizationDictionaryAttribute : Attribute
	{
		private readonly Uri _uri;
		private readonly string _assemblyName;
		private readonly string _localizationDictionaryPath;

		public SetLocalizationDictionaryAttribute(string relativeUriString)
		{
			_uri = new Uri(relativeUriString, UriKind.RelativeOrAbsolute);
		}

		public SetLocalizationDictionaryAttribute(string assemblyName, string localizationDictionaryPath)
		{
			_assemblyName = assemblyName;
			_localizationDictionaryPath = localizationDictionaryPath;
		}

		public Uri GetUri(Assembly assembly)
		{
			if (Uri!=null)
				return Uri;
			// For example, (null, "Dicts/Ui.xaml") on assembly App gives
			// "App;component/Dicts/Ui.xaml".
			return LocalizationHelper.GenerateUri(AssemblyName ?? assembly.GetName().Name, LocalizationDictionaryPath ?? LocalizationHelper.DefaultLocalizationDictionaryName);
		}

		public Uri Uri
		{
			get { return _uri; }
		}

		public string AssemblyName
		{
			get { return _assemblyName; }
		}

		public string LocalizationDictionaryPath
		{
			get { return _localizationDictionaryPath; }
		}
	}
}
