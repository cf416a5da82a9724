using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Expands the symbolic folder names in stored paths, such as "?{UserVideo}\Clips", to the
    /// folders of this machine and user.
    /// </summary>
    public static class SymbolicPath
    {
        private static readonly Regex Symbol = new Regex(@"\?\{([A-Za-z]+)\}");

        private static readonly Dictionary<string, Environment.SpecialFolder> Folders = new Dictionary<string, Environment.SpecialFolder>
        {
            { "UserVideo", Environment.SpecialFolder.MyVideos },
            { "UserMusic", Environment.SpecialFolder.MyMusic },
            { "UserPictures", Environment.SpecialFolder.MyPictures },
            { "UserDocuments", Environment.SpecialFolder.MyDocuments },
            { "AllVideo", Environment.SpecialFolder.CommonVideos },
            { "AllMusic", Environment.SpecialFolder.CommonMusic },
            { "AllPictures", Environment.SpecialFolder.CommonPictures },
            { "AllDocuments", Environment.SpecialFolder.CommonDocuments }
        };

        /// <summary>
        /// The path with every symbol replaced by its folder; null when a symbol is unknown or has
        /// no folder here. A path without symbols comes back unchanged.
        /// </summary>
        public static string ExpandSymbolicPath(string symbolicPath)
        {
            if (symbolicPath == null)
            {
                return null;
            }

            bool failed = false;
            string expanded = Symbol.Replace(symbolicPath, match =>
            {
                Environment.SpecialFolder folder;
                string path = Folders.TryGetValue(match.Groups[1].Value, out folder) ? Environment.GetFolderPath(folder) : null;
                if (string.IsNullOrEmpty(path))
                {
                    failed = true;
                    return match.Value;
                }
                return path;
            });
            return failed ? null : expanded;
        }
    }
}
