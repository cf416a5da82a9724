using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Smart
{
    public enum DbgLevel
    {
        General,
        Warning,
        Error,
    }

    /// <summary>
    /// Debug traces of the smart components: the level, the writing component and the text.
    /// </summary>
    internal static class Dbg
    {
        public static void Write(DbgLevel level, string source, string text = "")
        {
            uint debugLevel = level == DbgLevel.Error ? DebugLevel.Levels.Critical
                : level == DbgLevel.Warning ? DebugLevel.Levels.Warning : DebugLevel.Levels.Verbose;
            DebugLog.Traceln(DebugUser.Users.General, debugLevel, "{0}: {1}", source, text);
        }
    }
}
