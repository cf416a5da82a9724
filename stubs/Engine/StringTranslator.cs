// Stand-in for the native media engine, which is outside this code: its translation of the names
// it supplies. The engine's translation tables are not in this code, so every text is its own
// translation.
using Braveren.TaltaNia;

namespace EngineStandIn
{
    public class StringTranslator : IStringTranslator
    {
        public string Description
        {
            get { return "StringTranslator"; }
        }

        public string Translate(string text, string context)
        {
            return text;
        }
    }
}
