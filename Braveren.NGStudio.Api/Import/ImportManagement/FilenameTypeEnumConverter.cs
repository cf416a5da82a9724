/*
 * A localization converter tied to the FilenameType enum by passing that type to the
 * EnumLocalizationConverter base.
 */
using Braveren.LocalizationTools;

namespace Braveren.NGStudio.Api.Import.ImportManagement
{
    public class FilenameTypeEnumConverter : EnumLocalizationConverter
    {
        public FilenameTypeEnumConverter() : base(typeof(FilenameType)) { }
    }
}
