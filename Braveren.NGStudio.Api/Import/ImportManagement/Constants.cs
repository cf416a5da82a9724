using System;
using System.ComponentModel;
using Braveren.LocalizationTools;


namespace Braveren.NGStudio.Api.Import.ImportManagement
{
    /// <summary>
    /// Definies the possible 'Delete Original' settings.
    /// </summary>
    [TypeConverter(typeof(EnumLocalizationConverter))]
    [SetLocalizationDictionaryAttribute(null, "Import/LocalizableStrings.xaml")]
    public enum DeleteOriginalType
    {
        /// <summary>
        /// YES is 0, so a default value means yes.
        /// </summary>
        YES,
        NO,
        None
    }

    /// <summary>
    /// Definies the possible 'Prefix' types.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(EnumLocalizationConverter))]
    [SetLocalizationDictionaryAttribute(null, "Import/LocalizableStrings.xaml")]
    public enum FilePrefixType
    {
        /// <summary>
        /// Serializable; renaming or reordering members changes stored values.
        /// </summary>
        ContinuousNumber,
        Shotdate,
        TimeOfDay,
        DefaultNames,
    }

    /// <summary>
    /// Definies the possible filename types.
    /// </summary>
    [Serializable]
    [TypeConverter(typeof(EnumLocalizationConverter))]
    [SetLocalizationDictionaryAttribute(null, "Import/LocalizableStrings.xaml")]
    public enum FilenameType
    {
        /// <summary>
        /// Custom uses the user's name instead of the source file name.
        /// </summary>
        Original,
        Custom,
        DateTime
    }

    /// <summary>
    /// Definies the possible write modes.
    /// </summary>
	[SetLocalizationDictionaryAttribute(null, "Import/LocalizableStrings.xaml")]
	[TypeConverter(typeof(EnumLocalizationConverter))]
    public enum IgnoreDuplicationMode
    {
        /// <summary>
        /// YES is 0, so a default value means yes.
        /// </summary>
        YES,
        NO,
        None
    }

    /// <summary>
    /// Definies the possible 'Prefix' types.
    /// </summary>
    [Serializable]
    [SetLocalizationDictionaryAttribute(null, "Import/LocalizableStrings.xaml")]
    [TypeConverter(typeof(EnumLocalizationConverter))]
    public enum ImportAsAnimationMode
    {
        /// <summary>
        /// Serializable like the other import settings; YES is 0.
        /// </summary>
        YES,
        NO
    }
}
