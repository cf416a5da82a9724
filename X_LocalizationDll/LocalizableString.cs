/*
 * Holds one piece of localizable text as XAML content; dictionary lookups count only entries of
 * this type.
 */
using System.Windows;
using System.Windows.Markup;

namespace Braveren.LocalizationTools
{
	[ContentProperty("Content")]
	public class LocalizableString
	{
		[Localizability(LocalizationCategory.Text, Modifiability = Modifiability.Modifiable, Readability = Readability.Readable)]
		public string Content { get; set; }

		public override string ToString()
		{
			return Content;
		}
	}
}
