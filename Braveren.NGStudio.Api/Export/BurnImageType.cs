using System.ComponentModel;
using System.Windows.Controls;
using Braveren.LocalizationTools;

namespace Braveren.NGStudio.Api.Export
{
    /// <summary>
    /// This enumeration contains types of burn images.
    /// </summary>
    [SetLocalizationDictionaryAttribute("Braveren.NGStudio.Api", "Export/LocalizableStrings.xaml")]
    [TypeConverter(typeof(EnumLocalizationConverter))]
    public enum BurnImageType : int
    {
        /// <summary>
        /// Burn image is a data disk.
        /// </summary>
        DataDisk = 1,
        /// <summary>
        /// Burn image is a VIDEO_TS directory.
        /// </summary>
        VideoTs = 2,
        /// <summary>
        /// Burn image is an ISO file.
        /// </summary>
        Iso = 3
    }
}
