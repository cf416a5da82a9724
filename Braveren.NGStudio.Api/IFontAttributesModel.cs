/*
 * Declares read-only font state for a title editor. Family and size each pair a value with a
 * validity flag and a default. Bold, italic and underline are nullable, so each can report null as
 * well as true or false. Strike-through, alignment and text flow complete the set.
 */
using System.ComponentModel;
using Braveren.AppFramework;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.Api
{
	public interface IFontAttributesModel : Braveren.AppFramework.WPF.IModel, INotifyPropertyChanged, IBaseTitleEditorModel
	{
		string DefaultFontFamily { get; }
		bool IsFontFamilyValid { get; }
		string FontFamily { get; }

		int DefaultFontSize { get; }
		bool IsFontSizeValid{ get; }
		int FontSize{ get; }

		bool? IsBold { get; }
		bool? IsItalic { get; }
		bool? IsUnderline { get; }

		bool IsStrikeThrough { get; }

		TextAlignTypes TextAlignType { get; }
		TextFlowTypes TextFlowType { get; }
	}
}
