using Braveren.AppFramework.WPF;

namespace Braveren.NGStudio.Core
{
	/// <summary>
	/// The ids of the studio's texts that are read through NGTextTable.
	/// </summary>
	public enum LocIds
	{
		SourcePlayer,
		TimelinePlayer,
		PresenterPlayer,
		SourcePlayerTooltip,
		TimelinePlayerTooltip,
		Presenter
	}

	/// <summary>
	/// The kind of a text: a caption or a tooltip.
	/// </summary>
	public enum LocType
	{
		Generic,
		Tooltip
	}

	/// <summary>
	/// The studio's text table: the localized text of an id and kind, kept in the application's
	/// string resources under "NGTextTable.{type}.{id}" (the movie editor's Resources.xaml holds
	/// the English ones).
	/// </summary>
	public class NGTextTable
	{
		private static readonly NGTextTable _instance = new NGTextTable();

		public static NGTextTable Instance()
		{
			return _instance;
		}

		public string GetText(LocIds id, LocType type)
		{
			return StringTranslator.GetString("NGTextTable." + type + "." + id);
		}
	}
}
