using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
	/// <summary>
	/// The engine's translation of the names it supplies (effects, factory content, drivers):
	/// a text in the given context, or the text itself when it has no translation.
	/// </summary>
	public interface IStringTranslator : IPublicInterface
	{
		string Translate(string text, string context);
	}
}
