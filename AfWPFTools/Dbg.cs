using System;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Debug traces of the framework's controls: a channel (a DebugUserLevel, or a category and a
    /// level), the writing component and the text.
    /// </summary>
    internal static class Dbg
    {
        public static class Category
        {
            public const uint Controls = 210;
        }

        public static class Level
        {
            public const uint Verbose = 3;
        }

        public static void Traceln(DebugUserLevel userLevel, string source, string text)
        {
            Traceln(userLevel.user, userLevel.level, source, text);
        }

        public static void Traceln(uint category, uint level, string source, string text)
        {
            DebugLog.Traceln(category, level, "{0}: {1}", source, text);
        }
    }
}
