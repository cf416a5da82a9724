using System;

namespace Braveren.NGStudio.HelpTools
{
    /// <summary>
    /// The folder of this machine's crash dumps, which StartupApp uploads; the MTBF log goes there
    /// too.
    /// </summary>
    public static class MiniDump
    {
        public static string DumpPath
        {
            get { return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData); }
        }
    }
}
