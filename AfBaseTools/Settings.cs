/*
 * Declares the settings store's contract only; no behavior is shown with it. Each value kind
 * (string, double, bool, int, uint, byte array and serialized object) has three write overloads:
 * the shortest one, then one adding bAllUsers, then one adding moduleName as well. Each kind also
 * has four read overloads: the shortest one, one adding uVer, one adding moduleName, and one
 * adding both. Reads take no bAllUsers, and writes take no version. Backup and restore each come
 * with and without a tagName.
 */
using System;

namespace Braveren.AppFramework
{
    /// <summary>
    /// The settings store that BraverenApplication publishes (Braveren.AppFramework.WPF.Settings):
    /// values under a tag path and tag name, per user or for all users, with a default when a value
    /// is missing or older than the given version.
    /// </summary>
    public interface ISettings
    {
        /// <summary>
        /// Callers pass a symbolic path and get a string back; how the symbols are expanded is left
        /// to the implementation.
        /// </summary>
        string ExpandSymbolicPath(string symbolicPath);

        /// <summary>
        /// The two backup overloads differ only in whether a tagName narrows the tag path, and both
        /// return a bool.
        /// </summary>
        bool BackupSetting(string tagPath, string backupPath, string moduleName);
        bool BackupSetting(string tagPath, string tagName, string backupPath, string moduleName);
        bool RestoreSetting(string tagPath, string restoreFilePath, string moduleName);
        bool RestoreSetting(string tagPath, string tagName, string restoreFilePath, string moduleName);
        /// <summary>
        /// Each write returns a bool to its caller. The shortest overloads leave bAllUsers and
        /// moduleName for the implementation to choose.
        /// </summary>
        bool WriteSettingString(string tagPath, string tagName, string value);
        bool WriteSettingString(string tagPath, string tagName, string value, bool bAllUsers);
        bool WriteSettingString(string tagPath, string tagName, string value, bool bAllUsers, string moduleName);
        bool WriteSettingDouble(string tagPath, string tagName, double value);
        bool WriteSettingDouble(string tagPath, string tagName, double value, bool bAllUsers);
        bool WriteSettingDouble(string tagPath, string tagName, double value, bool bAllUsers, string moduleName);
        bool WriteSettingBool(string tagPath, string tagName, bool value);
        bool WriteSettingBool(string tagPath, string tagName, bool value, bool bAllUsers);
        bool WriteSettingBool(string tagPath, string tagName, bool value, bool bAllUsers, string moduleName);
        bool WriteSettingInt(string tagPath, string tagName, int value);
        bool WriteSettingInt(string tagPath, string tagName, int value, bool bAllUsers);
        bool WriteSettingInt(string tagPath, string tagName, int value, bool bAllUsers, string moduleName);
        bool WriteSettingUInt(string tagPath, string tagName, uint value);
        bool WriteSettingUInt(string tagPath, string tagName, uint value, bool bAllUsers);
        bool WriteSettingUInt(string tagPath, string tagName, uint value, bool bAllUsers, string moduleName);
        /// <summary>
        /// Byte arrays have their own overloads, so a caller need not encode binary data as text.
        /// </summary>
        bool WriteSettingBin(string tagPath, string tagName, byte[] data);
        bool WriteSettingBin(string tagPath, string tagName, byte[] data, bool bAllUsers);
        bool WriteSettingBin(string tagPath, string tagName, byte[] data, bool bAllUsers, string moduleName);
        /// <summary>
        /// obj is typed as Object, so the compiler checks nothing about what is passed;
        /// ReadObjectBin later reads it back as a type the caller names.
        /// </summary>
        bool WriteObjectBin(string tagPath, string tagName, Object obj);
        bool WriteObjectBin(string tagPath, string tagName, Object obj, bool bAllUsers);
        bool WriteObjectBin(string tagPath, string tagName, Object obj, bool bAllUsers, string moduleName);
        /// <summary>
        /// Every read overload takes the default as its third argument, so a caller always names
        /// the fallback value.
        /// </summary>
        string ReadSettingString(string tagPath, string tagName, string defaultValue);
        /// <summary>
        /// The uVer and moduleName overloads differ by the type of the fourth argument (uint or
        /// string), so a literal such as 3 selects the version overload.
        /// </summary>
        string ReadSettingString(string tagPath, string tagName, string defaultValue, uint uVer);
        string ReadSettingString(string tagPath, string tagName, string defaultValue, string moduleName);
        string ReadSettingString(string tagPath, string tagName, string defaultValue, string moduleName, uint uVer);
        double ReadSettingDouble(string tagPath, string tagName, double defaultValue);
        double ReadSettingDouble(string tagPath, string tagName, double defaultValue, uint uVer);
        double ReadSettingDouble(string tagPath, string tagName, double defaultValue, string moduleName);
        double ReadSettingDouble(string tagPath, string tagName, double defaultValue, string moduleName, uint uVer);
        bool ReadSettingBool(string tagPath, string tagName, bool defaultValue);
        bool ReadSettingBool(string tagPath, string tagName, bool defaultValue, uint uVer);
        bool ReadSettingBool(string tagPath, string tagName, bool defaultValue, string moduleName);
        bool ReadSettingBool(string tagPath, string tagName, bool defaultValue, string moduleName, uint uVer);
        int ReadSettingInt(string tagPath, string tagName, int defaultValue);
        int ReadSettingInt(string tagPath, string tagName, int defaultValue, uint uVer);
        int ReadSettingInt(string tagPath, string tagName, int defaultValue, string moduleName);
        int ReadSettingInt(string tagPath, string tagName, int defaultValue, string moduleName, uint uVer);
        uint ReadSettingUInt(string tagPath, string tagName, uint defaultValue);
        uint ReadSettingUInt(string tagPath, string tagName, uint defaultValue, uint uVer);
        uint ReadSettingUInt(string tagPath, string tagName, uint defaultValue, string moduleName);
        uint ReadSettingUInt(string tagPath, string tagName, uint defaultValue, string moduleName, uint uVer);
        /// <summary>
        /// No overload constrains defaultData, so any byte array, null included, can serve as the
        /// default.
        /// </summary>
        byte[] ReadSettingBin(string tagPath, string tagName, byte[] defaultData);
        byte[] ReadSettingBin(string tagPath, string tagName, byte[] defaultData, uint uVer);
        byte[] ReadSettingBin(string tagPath, string tagName, byte[] defaultData, string moduleName);
        byte[] ReadSettingBin(string tagPath, string tagName, byte[] defaultData, string moduleName, uint uVer);
        /// <summary>
        /// The class constraint lets null serve as defaultObj, and the type argument decides what
        /// type the stored object is read back as.
        /// </summary>
        TSerializedObject ReadObjectBin<TSerializedObject>(string tagPath, string tagName, TSerializedObject defaultObj) where TSerializedObject : class;
        TSerializedObject ReadObjectBin<TSerializedObject>(string tagPath, string tagName, TSerializedObject defaultObj, uint uVer) where TSerializedObject : class;
        TSerializedObject ReadObjectBin<TSerializedObject>(string tagPath, string tagName, TSerializedObject defaultObj, string moduleName) where TSerializedObject : class;
        TSerializedObject ReadObjectBin<TSerializedObject>(string tagPath, string tagName, TSerializedObject defaultObj, string moduleName, uint uVer) where TSerializedObject : class;
    }
}
