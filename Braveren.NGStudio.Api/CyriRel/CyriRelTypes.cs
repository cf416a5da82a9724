/*
 * Enumerations for capture and scene detection options, shown through localized text.
 */
using System.ComponentModel;
using Braveren.LocalizationTools;

namespace Braveren.NGStudio.Api.CyriRel
{
	public enum CaptureMode
	{
		VideoOnly,
		AudioOnly,
		VideoAudio
	}

	[TypeConverter(typeof(EnumLocalizationConverter))]
	[SetLocalizationDictionary(null, "Import/LocalizableStrings.xaml")]
	public enum SceneDetectMethod
	{
		/// <summary>
		/// Pinned to zero, so an unset value means no scene detection.
		/// </summary>
		None = 0,
		Timestamp,
		Video,
		Interval,
		Manual
	}
}
