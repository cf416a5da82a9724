/*
 * Wraps one XAML resource dictionary loaded from a URI and reads LocalizableString entries from
 * it. Setting Source in the constructor loads the file at once, so a bad URI fails during
 * construction.
 */
using System;
using System.Collections.Generic;
using System.Windows;

namespace Braveren.LocalizationTools
{
	class LocalizationDictionary
	{
		private readonly ResourceDictionary _resourceDictionary;
		private readonly Uri _dictionaryUri;

		public LocalizationDictionary(Uri dictionaryUri)
		{
			_dictionaryUri = dictionaryUri;
			_resourceDictionary = new ResourceDictionary
									  {
										  Source = _dictionaryUri
									  };
		}
		/// <summary>
		/// A key that maps to an object other than a LocalizableString is reported as absent.
		/// </summary>
		public bool ContainsString(string key)
		{
			if (!_resourceDictionary.Contains(key))
				return false;
			LocalizableString localizableString = _resourceDictionary[key] as LocalizableString;
			if (localizableString == null)
				return false;
			return true;
		}
		public string GetString(string key)
		{
			// A missing key or a key that holds another type throws here instead of returning
			// null.
			if (!ContainsString(key)) 
				throw new KeyNotFoundException(String.Format("No such string in localization dictionary ({0}) with key '{1}'",_dictionaryUri,key));
			return ((LocalizableString)_resourceDictionary[key]).Content;
		}
	}
}
