using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using Braveren.NGStudio.EditorComponents.Export.ExportControlPanel;
using Braveren.TaltaNia;
using Microsoft.Win32;

namespace Braveren.NGStudio.EditorComponents.Export.Tools
{
    /// <summary>
    /// Which of the control panel's target folders an export's file goes to.
    /// </summary>
    public enum ExportFileStream
    {
        Video,
        Audio,
    }

    public enum ExportDebugLevel
    {
        Error,
        Trace,
    }

    public enum ExportDebugUser
    {
        Export,
        ExportDeviceManagerCtrl,
    }

    /// <summary>
    /// Debug output of the export components.
    /// </summary>
    public static class ExportDebug
    {
        public static void Write(ExportDebugLevel level, string text)
        {
            Write(ExportDebugUser.Export, level, text);
        }

        public static void Write(ExportDebugLevel level, string source, string text)
        {
            Write(ExportDebugUser.Export, level, source + ": " + text);
        }

        public static void Write(ExportDebugUser user, ExportDebugLevel level, string text)
        {
            Debug.WriteLine(String.Format("{0} {1}: {2}", user, level, text));
        }
    }

    /// <summary>
    /// Helpers of the export models: export settings as interpolation actions, target folders,
    /// locked files and the stored sign-in data.
    /// </summary>
    public static class ExportUtils
    {
        private static readonly Dictionary<Type, ParameterType> ParameterTypes = new Dictionary<Type, ParameterType>
        {
            { typeof(int), ParameterType.Int32 },
            { typeof(double), ParameterType.Double },
            { typeof(bool), ParameterType.Boolean },
            { typeof(string), ParameterType.String },
        };

        /// <summary>
        /// An action that gives the parameter one value for the whole export.
        /// </summary>
        public static OperatorInterpolationAction GetInterpolationAction<T>(int parameterId, T value)
        {
            ParameterPoint point = new ParameterPoint(new TypedParameterValue<T>(ParameterTypes[typeof(T)], value), MTime.Zero);
            OperatorInterpolationAction action = new OperatorInterpolationAction();
            action.type = OperatorInterpolationActionType.SetConstantValue;
            action.ParameterID = parameterId;
            action.key = new Keyframe(point, null, InterpolationTypes.hold, TimeInterpolation.linear);
            return action;
        }

        public static string GetTargetDirectory(ExportFileStream stream, IExportControlPanelModel controlPanel)
        {
            return stream == ExportFileStream.Audio ? controlPanel.TargetAudioFolderPath : controlPanel.TargetVideoFolderPath;
        }

        public static void SetTargetDirectory(ExportFileStream stream, IExportControlPanelModel controlPanel, string directory)
        {
            if (stream == ExportFileStream.Audio)
            {
                controlPanel.TargetAudioFolderPath = directory;
            }
            else
            {
                controlPanel.TargetVideoFolderPath = directory;
            }
        }

        /// <summary>
        /// True when the file exists and another program holds it open.
        /// </summary>
        public static bool IsFileLocked(string path)
        {
            if (!File.Exists(path))
            {
                return false;
            }
            try
            {
                using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
                {
                }
                return false;
            }
            catch (IOException)
            {
                return true;
            }
            catch (UnauthorizedAccessException)
            {
                return true;
            }
        }

        /// <summary>
        /// Encrypts the text for the current user; empty stays empty.
        /// </summary>
        public static string ProtectData(string data)
        {
            if (String.IsNullOrEmpty(data))
            {
                return String.Empty;
            }
            return Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(data), null, DataProtectionScope.CurrentUser));
        }

        /// <summary>
        /// Decrypts what ProtectData made; what it cannot decrypt reads as empty.
        /// </summary>
        public static string UnprotectData(string data)
        {
            if (String.IsNullOrEmpty(data))
            {
                return String.Empty;
            }
            try
            {
                return Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(data), null, DataProtectionScope.CurrentUser));
            }
            catch (FormatException)
            {
                return String.Empty;
            }
            catch (CryptographicException)
            {
                return String.Empty;
            }
        }
    }

    /// <summary>
    /// The installed players that can open an export's file.
    /// </summary>
    public static class PlayerHelper
    {
        public const string WMPKey = "wmplayer.exe";
        public const string QuickTimeKey = "QuickTimePlayer.exe";

        private static readonly string[] WMPExtensions = { ".wmv", ".avi", ".mpg", ".mpeg", ".mp4", ".m2ts", ".mp3", ".wma", ".wav" };
        private static readonly string[] QuickTimeExtensions = { ".mov", ".mp4", ".m4v", ".3gp", ".mp3", ".m4a" };

        /// <summary>
        /// The player's path as Windows registers it under App Paths; null when it is not
        /// installed.
        /// </summary>
        public static string GetPlayerPath(string key)
        {
            using (RegistryKey appPath = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\App Paths\" + key))
            {
                string path = appPath == null ? null : appPath.GetValue(null) as string;
                return String.IsNullOrEmpty(path) ? null : path.Trim('"');
            }
        }

        public static bool CanWMPPlaying(string path)
        {
            return CanPlay(path, WMPExtensions, WMPKey);
        }

        public static bool CanQuickTimePlaying(string path)
        {
            return CanPlay(path, QuickTimeExtensions, QuickTimeKey);
        }

        private static bool CanPlay(string path, string[] extensions, string key)
        {
            return Array.IndexOf(extensions, Path.GetExtension(path).ToLowerInvariant()) >= 0 && GetPlayerPath(key) != null;
        }
    }
}
