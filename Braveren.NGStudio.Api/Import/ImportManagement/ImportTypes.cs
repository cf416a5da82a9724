/*
 * Enumerations for import settings; each one is displayed through the localization converter, with
 * text taken from the Import string dictionary.
 */
using System;
using System.ComponentModel;
using Braveren.LocalizationTools;

namespace Braveren.NGStudio.Api.Import.ImportManagement
{
	[TypeConverter(typeof(EnumLocalizationConverter))]
	[SetLocalizationDictionary(null, "Import/LocalizableStrings.xaml")]
	public enum ImportItemAssetType
	{
		/// <summary>
		/// Zero value, so an uninitialized asset type reads as Unknown.
		/// </summary>
		Unknown = 0,

		Picture = 1,

		Audio = 2,

		Video = 3,

		Project = 4,
	}

	[TypeConverter(typeof(EnumLocalizationConverter))]
	[SetLocalizationDictionary(null, "Import/LocalizableStrings.xaml")]
	public enum StopMotionImportMode
	{
		VIDEO = 0,

		PHOTO = 1,

		BOTH = 2,
	}

	/// <summary>
	/// Only enum here marked Serializable, so it can take part in runtime serialization.
	/// </summary>
	[Serializable]
	[SetLocalizationDictionary(null, "Import/LocalizableStrings.xaml")]
	[TypeConverter(typeof(EnumLocalizationConverter))]
	public enum SubfolderType
	{
		/// <summary>
		/// Zero default: an unset value creates no subfolder.
		/// </summary>
		NoSubfolder = 0,

		Custom,

		Today,

		Shotdate,

		ThisMonth,
	}
}
