using System.ComponentModel;
using Braveren.LocalizationTools;

namespace Braveren.NGStudio.Api.Import.DeviceManagement
{
    /// <summary>
    /// Definies the possible device types
    /// </summary>
    public enum DeviceType
    {
        /// <summary>
        /// Values are explicit so stored numbers keep their meaning if members move.
        /// </summary>
        NotExistent = 0,    // A device which is not initially or final present, will be handled as if it does not exist
        Controllable = 1,
        Pinnacle = 2,
        Webcam = 3,
        HDD = 4,
        Volume = 5,
        Wia = 6,
        DVDBD = 7,
        FileSystem = 8,
        Cloud = 9,
        ScanForMedia = 10,
        StopMotion = 11,
        GrabFrame = 12
    }

    /// <summary>
    /// Definies the possible import action for source items
    /// </summary>
    [TypeConverter(typeof(EnumLocalizationConverter))]
    [SetLocalizationDictionaryAttribute(null, "Import/LocalizableStrings.xaml")]
    public enum ItemActions
    {
        None = 0,
        /// <summary>
        /// COPY and LINK start at 1, so a default zero value matches no action.
        /// </summary>
        COPY = 1,
        LINK = 2
    }
}
