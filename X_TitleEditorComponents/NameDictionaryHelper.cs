using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Markup;
using System.Globalization;

namespace Braveren.NGStudio.EditorComponents.TitleEditorComponents
{
	internal static class NameDictionaryHelper
	{
		/// <summary>
		/// An exact language match wins. Otherwise the entry with the highest relatedness is used,
		/// and the earliest entry wins a tie. If nothing is related, the first entry is still used
		/// because 0 beats the starting -1. An empty dictionary yields an empty string. Example for
		/// user "de-AT": key "de" scores 2, key "de-DE" scores 1.
		/// </summary>
		public static string GetDisplayName(LanguageSpecificStringDictionary nameDictionary)
		{
			// Get the language for the user interface
			XmlLanguage userLang = XmlLanguage.GetLanguage(CultureInfo.CurrentUICulture.IetfLanguageTag);

			// Try to get the language specific string for the particular language 
			string localizedString;
			if (nameDictionary.TryGetValue(userLang, out localizedString))
			{
				return localizedString;
			}

			int bestScore = -1;
			string bestString = string.Empty;
			foreach (KeyValuePair<XmlLanguage, string> entry in nameDictionary)
			{
				int score = GetRelatedness(entry.Key, userLang);
				if (score <= bestScore)
					continue;

				bestScore = score;
				bestString = entry.Value;
			}
			return bestString;
		}

		/// <summary>
		/// Same selection as above, but keyed by CultureInfo. An exact match is first tried on
		/// CurrentUICulture itself.
		/// </summary>
		public static string GetDisplayName(IDictionary<CultureInfo, string> nameDictionary)
		{
			string bestString;
			// Try to get the language specific string for the particular language 
			if (nameDictionary.TryGetValue(CultureInfo.CurrentUICulture, out bestString))
			{
				return bestString;
			}

			int bestScore = -1;
			bestString = string.Empty;

			XmlLanguage userLang = XmlLanguage.GetLanguage(CultureInfo.CurrentUICulture.IetfLanguageTag);
			foreach (KeyValuePair<CultureInfo, string> entry in nameDictionary)
			{
				XmlLanguage keyLang = XmlLanguage.GetLanguage(entry.Key.IetfLanguageTag);
				int score = GetRelatedness(keyLang, userLang);
				if (score <= bestScore)
					continue;

				bestScore = score;
				bestString = entry.Value;
			}
			return bestString;
		}

		/// <summary>
		/// Gets a score indicating how closely two languages match.
		/// </summary>
		private static int GetRelatedness(XmlLanguage keyLang, XmlLanguage userLang)
		{
			try
			{
				// Tags that .NET cannot resolve throw ArgumentException and score 0.
				CultureInfo keyCulture = CultureInfo.GetCultureInfoByIetfLanguageTag(keyLang.IetfLanguageTag);
				CultureInfo userCulture = CultureInfo.GetCultureInfoByIetfLanguageTag(userLang.IetfLanguageTag);

				// A specific user culture is compared through its neutral parent, so "fr-CA"
				// matches a "fr" key.
				if (userCulture.IsNeutralCulture == false)
				{
					userCulture = userCulture.Parent;
				}

				//
				// How closely related are the languages?
				// Get the highest possible score. 
				//
				if (IsPrefixOf(keyLang.IetfLanguageTag, userLang.IetfLanguageTag) ||
					userCulture.Equals(keyCulture))
				{
					return 2; // highest score
				}

				if (IsPrefixOf(TrimSuffix(userLang.IetfLanguageTag), keyLang.IetfLanguageTag) ||
					userCulture.Equals(keyCulture.Parent))
				{
					return 1; // score for same language but different country
				}
			}
			catch (ArgumentException)
			{
				// Not a valid language identifier; treat the languages as unrelated.
			}
			return 0;
		}

		/// <summary>
		/// Drops the last subtag: "zh-Hant-TW" becomes "zh-Hant". A tag with no hyphen, or with one
		/// only at position 0, is returned unchanged.
		/// </summary>
		private static string TrimSuffix(string tag)
		{
			int index = tag.LastIndexOf('-');
			if (index > 0)
			{
				return tag.Substring(0, index);
			}
			return tag;
		}

		/// <summary>
		/// Return true if prefix is a proper prefix of tag.  Two Language strings
		/// are part of the same language if one is a proper prefix of the other. 
		/// We have to be careful to  make sure the prefix ends on a sublanguage boundary.
		/// </summary>
		private static bool IsPrefixOf(string prefix, string tag)
		{
			// Return true if prefix is a proper prefix of tag
			return (prefix.Length < tag.Length) &&
					(tag[prefix.Length] == '-') &&
					(String.CompareOrdinal(prefix, 0, tag, 0, prefix.Length) == 0);
		}
	}
}
