/*
 * Keeps application settings in two string-keyed stores, one per user and one for all users, each
 * loaded from a XAML file when the object is built and written back by Save. Typed Write methods
 * build a dotted key and pass the value to SetObjectCore, which puts it in the store chosen by
 * bAllUsers. Typed Read methods look the key up through GetObjectCore, user store first, and fall
 * back to the caller's default when the key is missing or holds another type. Each store's change
 * handler sets that store's modified flag, saves at once when IsAutoSave is on, and raises
 * SettingsChanged.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Windows.Markup;
using System.Xml;

namespace Braveren.AppFramework.WPF
{
    public class Settings : ISettings, IPublicInterface
    {
        /// <summary>
        /// Target files of the two stores; an empty or null path means that store is never created.
        /// </summary>
        private string  m_UserSettingsPath;
        private string  m_AllUserSettingsPath;
        /// <summary>
        /// Set by the change handlers and cleared by Save just before writing; WriteSettings sets
        /// them again when a write fails.
        /// </summary>
        private bool    m_UserSettingsModified;
        private bool    m_AllUserSettingsModified;
        /// <summary>
        /// Null when the matching path was empty; GetObjectCore skips a null store and
        /// SetObjectCore drops values aimed at one.
        /// </summary>
        private SettingsDictionary m_UserDictionary;
        private SettingsDictionary m_AllUserDictionary;

        private event SettingsChangedEventHandler SettingsChanged;

        #region Construction
        public Settings(string userSettingsPath, string allUserSettingsPath)
        {
            this.m_UserSettingsPath = userSettingsPath;
            this.m_AllUserSettingsPath = allUserSettingsPath;

            // A missing or unreadable file gives an empty store rather than an error, so a first
            // run starts from the callers' defaults.
            if (!string.IsNullOrEmpty(this.m_UserSettingsPath))
            {
                this.m_UserDictionary = this.ReadSettings(this.m_UserSettingsPath);
                if (this.m_UserDictionary == null)
                {
                    // start with empty settings if the file does not exist or if it is corrupted
                    this.m_UserDictionary = new SettingsDictionary();
                }
                // The handler is attached only after loading, so filling the store from the file
                // neither marks it modified nor triggers an auto-save.
                this.m_UserDictionary.DictionaryChanged += this.OnUserDictionaryChanged;

            }

            if (!string.IsNullOrEmpty(this.m_AllUserSettingsPath))
            {
                this.m_AllUserDictionary = this.ReadSettings(this.m_AllUserSettingsPath);
                if (this.m_AllUserDictionary == null)
                {
                    // start with empty settings if the file does not exist or if it is corrupted
                    this.m_AllUserDictionary = new SettingsDictionary();
                }
                this.m_AllUserDictionary.DictionaryChanged += this.OnAllUserDictionaryChanged;
            }
        }
        #endregion

        #region Public methods and properties
        /// <summary>
        /// Returns true if settings have been modified.
        /// </summary>
        public bool IsModified
        {
            // True while either store has a change that has not yet been written successfully.
            get { return this.m_UserSettingsModified || this.m_AllUserSettingsModified; }
        }

        /// <summary>
        /// Gets or sets a value indicating whether the settings file will be saved after each setting change.
        /// </summary>
        /// <remarks>If set to true the Settings.Save() method does not have to be called explicitly on system shutdown.
        /// The automatic saving might lead to removal of the settings file if the Settings.Save() method has not been called correctly,
        /// leading to a string setting being null when it will read next time.
        /// </remarks>
        public bool IsAutoSave { get; set; }

        /// <summary>
        /// Save all settings.
        /// Settings are written if changed to file.
        /// </summary>
        public void Save()
        {
            // Each flag is cleared before its write so that a failing WriteSettings can set it
            // again; clearing it afterwards would hide the failure and the next Save would skip
            // the store. Only stores with changes are written, so repeated calls do nothing once
            // everything is on disk.
            if (this.m_UserSettingsModified)
            {
                this.m_UserSettingsModified = false;
                this.WriteSettings(this.m_UserSettingsPath, this.m_UserDictionary);
            }

            if (this.m_AllUserSettingsModified)
            {
                this.m_AllUserSettingsModified = false;
                this.WriteSettings(this.m_AllUserSettingsPath, this.m_AllUserDictionary);
            }
        }

        /// <summary>
        /// Returns a path with a symbolic name expanded eg >AppData$\Braveren\MC2 will be expanded to \Users\username\AppData\Braveren\MC2
        /// See GlobalSettings.cs:ExpandSymbolicPath
        /// </summary>
        /// <param name="symbolicPath"></param>
        public string ExpandSymbolicPath(string symbolicPath)
        {
            return SymbolicPath.ExpandSymbolicPath(symbolicPath);
        }
        #endregion

        #region ISettings interface methods
        /// <summary>
        /// The backup and restore overloads report success without reading or writing anything.
        /// </summary>
        public bool BackupSetting(string tagPath, string backupPath, string moduleName)
        {
            return true;
        }

        public bool BackupSetting(string tagPath, string tagName, string backupPath, string moduleName)
        {
            return true;
        }

        public bool RestoreSetting(string tagPath, string restoreFilePath, string moduleName)
        {
            return true;
        }

        public bool RestoreSetting(string tagPath, string tagName, string restoreFilePath, string moduleName)
        {
            return true;
        }

        #region Write methods
        /// <summary>
        /// Empty text is refused here and null is refused by SetObjectCore, so a stored string
        /// setting is never empty or null. Without bAllUsers the value goes to the per-user store.
        /// </summary>
        public bool WriteSettingString(string tagPath, string tagName, string value)
        {
            if (value == string.Empty)
                throw new ArgumentException("value cannot be string.Empty");
            else
                return this.SetObjectCore(this.GetKey(tagPath, tagName), value, false);
        }

        public bool WriteSettingString(string tagPath, string tagName, string value, bool bAllUsers)
        {
            if (value == string.Empty)
                throw new ArgumentException("value cannot be string.Empty");
            else
                return this.SetObjectCore(this.GetKey(tagPath, tagName), value, bAllUsers);
        }

        /// <summary>
        /// The module name becomes the first key segment, so module "Viewer", path "Display" and
        /// name "Zoom" are kept under "Viewer.Display.Zoom", apart from the same tag written
        /// without a module.
        /// </summary>
        public bool WriteSettingString(string tagPath, string tagName, string value, bool bAllUsers, string moduleName)
        {
            if (value == string.Empty)
                throw new ArgumentException("value cannot be string.Empty");
            else
                return this.SetObjectCore(this.GetKey(moduleName, tagPath, tagName), value, bAllUsers);
        }

        /// <summary>
        /// Each numeric and bool overload boxes the value; a read finds it only through the
        /// matching Read method, because the typed readers test the exact boxed type.
        /// </summary>
        public bool WriteSettingDouble(string tagPath, string tagName, double value)
        {
            return this.SetObjectCore(this.GetKey(tagPath, tagName), value, false);
        }

        public bool WriteSettingDouble(string tagPath, string tagName, double value, bool bAllUsers)
        {
            return this.SetObjectCore(this.GetKey(tagPath, tagName), value, bAllUsers);
        }

        public bool WriteSettingDouble(string tagPath, string tagName, double value, bool bAllUsers, string moduleName)
        {
            return this.SetObjectCore(this.GetKey(moduleName, tagPath, tagName), value, bAllUsers);
        }

        public bool WriteSettingBool(string tagPath, string tagName, bool value)
        {
            return this.SetObjectCore(this.GetKey(tagPath, tagName), value, false);
        }

        public bool WriteSettingBool(string tagPath, string tagName, bool value, bool bAllUsers)
        {
            return this.SetObjectCore(this.GetKey(tagPath, tagName), value, bAllUsers);
        }

        public bool WriteSettingBool(string tagPath, string tagName, bool value, bool bAllUsers, string moduleName)
        {
            return this.SetObjectCore(this.GetKey(moduleName, tagPath, tagName), value, bAllUsers);
        }

        public bool WriteSettingInt(string tagPath, string tagName, int value)
        {
            return this.SetObjectCore(this.GetKey(tagPath, tagName), value, false);
        }

        public bool WriteSettingInt(string tagPath, string tagName, int value, bool bAllUsers)
        {
            return this.SetObjectCore(this.GetKey(tagPath, tagName), value, bAllUsers);
        }

        public bool WriteSettingInt(string tagPath, string tagName, int value, bool bAllUsers, string moduleName)
        {
            return this.SetObjectCore(this.GetKey(moduleName, tagPath, tagName), value, bAllUsers);
        }

        public bool WriteSettingUInt(string tagPath, string tagName, uint value)
        {
            return this.SetObjectCore(this.GetKey(tagPath, tagName), value, false);
        }

        public bool WriteSettingUInt(string tagPath, string tagName, uint value, bool bAllUsers)
        {
            return this.SetObjectCore(this.GetKey(tagPath, tagName), value, bAllUsers);
        }

        public bool WriteSettingUInt(string tagPath, string tagName, uint value, bool bAllUsers, string moduleName)
        {
            return this.SetObjectCore(this.GetKey(moduleName, tagPath, tagName), value, bAllUsers);
        }

        /// <summary>
        /// The array is stored as given, not copied, and goes into the XAML file on the next save.
        /// </summary>
        public bool WriteSettingBin(string tagPath, string tagName, byte[] data)
        {
            return this.SetObjectCore(this.GetKey(tagPath, tagName), data, false);
        }

        public bool WriteSettingBin(string tagPath, string tagName, byte[] data, bool bAllUsers)
        {
            return this.SetObjectCore(this.GetKey(tagPath, tagName), data, bAllUsers);
        }

        public bool WriteSettingBin(string tagPath, string tagName, byte[] data, bool bAllUsers, string moduleName)
        {
            return this.SetObjectCore(this.GetKey(moduleName, tagPath, tagName), data, bAllUsers);
        }

        /// <summary>
        /// The object is first turned into Base64 text by ToBin; a null object becomes null and
        /// SetObjectCore then throws an ArgumentException.
        /// </summary>
        public bool WriteObjectBin(string tagPath, string tagName, Object obj)
        {
            return this.SetObjectCore(this.GetKey(tagPath, tagName), ToBin(obj), false);
        }

        public bool WriteObjectBin(string tagPath, string tagName, Object obj, bool bAllUsers)
        {
            return this.SetObjectCore(this.GetKey(tagPath, tagName), ToBin(obj), bAllUsers);
        }

        public bool WriteObjectBin(string tagPath, string tagName, Object obj, bool bAllUsers, string moduleName)
        {
            return this.SetObjectCore(this.GetKey(moduleName, tagPath, tagName), ToBin(obj), bAllUsers);
        }
        #endregion

        #region Read methods
        /// <summary>
        /// Reads take no bAllUsers choice: GetObjectCore returns the per-user value when one exists
        /// and only then the all-user value. A stored value of another type yields defaultValue, so
        /// an int 3 written with WriteSettingInt reads back through ReadSettingDouble as the
        /// default, not as 3.0.
        /// </summary>
        public string ReadSettingString(string tagPath, string tagName, string defaultValue)
        {
            object value;
            if (this.GetObjectCore(this.GetKey(tagPath, tagName), out value))
            {
                if (value is string)
                    return (string)value;
            }
            return defaultValue;
        }

        /// <summary>
        /// The overloads taking uVer return the default without any lookup.
        /// </summary>
        public string ReadSettingString(string tagPath, string tagName, string defaultValue, uint uVer)
        {
            return defaultValue;
        }

        public string ReadSettingString(string tagPath, string tagName, string defaultValue, string moduleName)
        {
            object value;
            if (this.GetObjectCore(this.GetKey(moduleName, tagPath, tagName), out value))
            {
                if (value is string)
                    return (string)value;
            }
            return defaultValue;
        }

        public string ReadSettingString(string tagPath, string tagName, string defaultValue, string moduleName, uint uVer)
        {
            return defaultValue;
        }

        public double ReadSettingDouble(string tagPath, string tagName, double defaultValue)
        {
            object value;
            if (this.GetObjectCore(this.GetKey(tagPath, tagName), out value))
            {
                if (value is double)
                    return (double)value;
            }
            return defaultValue;
        }

        public double ReadSettingDouble(string tagPath, string tagName, double defaultValue, uint uVer)
        {
            return defaultValue;
        }

        public double ReadSettingDouble(string tagPath, string tagName, double defaultValue, string moduleName)
        {
            object value;
            if (this.GetObjectCore(this.GetKey(moduleName, tagPath, tagName), out value))
            {
                if (value is double)
                    return (double)value;
            }
            return defaultValue;
        }

        public double ReadSettingDouble(string tagPath, string tagName, double defaultValue, string moduleName, uint uVer)
        {
            return defaultValue;
        }

        public bool ReadSettingBool(string tagPath, string tagName, bool defaultValue)
        {
            object value;
            if (this.GetObjectCore(this.GetKey(tagPath, tagName), out value))
            {
                if (value is bool)
                    return (bool)value;
            }
            return defaultValue;
        }

        public bool ReadSettingBool(string tagPath, string tagName, bool defaultValue, uint uVer)
        {
            return defaultValue;
        }

        public bool ReadSettingBool(string tagPath, string tagName, bool defaultValue, string moduleName)
        {
            object value;
            if (this.GetObjectCore(this.GetKey(moduleName, tagPath, tagName), out value))
            {
                if (value is bool)
                    return (bool)value;
            }
            return defaultValue;
        }

        public bool ReadSettingBool(string tagPath, string tagName, bool defaultValue, string moduleName, uint uVer)
        {
            return defaultValue;
        }

        /// <summary>
        /// Boxed types must match exactly: a uint written with WriteSettingUInt is not an int here
        /// and gives defaultValue.
        /// </summary>
        public int ReadSettingInt(string tagPath, string tagName, int defaultValue)
        {
            object value;
            if (this.GetObjectCore(this.GetKey(tagPath, tagName), out value))
            {
                if (value is int)
                    return (int)value;
            }
            return defaultValue;
        }

        public int ReadSettingInt(string tagPath, string tagName, int defaultValue, uint uVer)
        {
            return defaultValue;
        }

        public int ReadSettingInt(string tagPath, string tagName, int defaultValue, string moduleName)
        {
            object value;
            if (this.GetObjectCore(this.GetKey(moduleName, tagPath, tagName), out value))
            {
                if (value is int)
                    return (int)value;
            }
            return defaultValue;
        }

        public int ReadSettingInt(string tagPath, string tagName, int defaultValue, string moduleName, uint uVer)
        {
            return defaultValue;
        }

        public uint ReadSettingUInt(string tagPath, string tagName, uint defaultValue)
        {
            object value;
            if (this.GetObjectCore(this.GetKey(tagPath, tagName), out value))
            {
                if (value is uint)
                    return (uint)value;
            }
            return defaultValue;
        }

        public uint ReadSettingUInt(string tagPath, string tagName, uint defaultValue, uint uVer)
        {
            return defaultValue;
        }

        public uint ReadSettingUInt(string tagPath, string tagName, uint defaultValue, string moduleName)
        {
            object value;
            if (this.GetObjectCore(this.GetKey(moduleName, tagPath, tagName), out value))
            {
                if (value is uint)
                    return (uint)value;
            }
            return defaultValue;
        }

        public uint ReadSettingUInt(string tagPath, string tagName, uint defaultValue, string moduleName, uint uVer)
        {
            return defaultValue;
        }

        /// <summary>
        /// The stored array itself is returned, so changes the caller makes to its elements alter
        /// the store's content without going through SetObjectCore.
        /// </summary>
        public byte[] ReadSettingBin(string tagPath, string tagName, byte[] defaultData)
        {
            object value;
            if (this.GetObjectCore(this.GetKey(tagPath, tagName), out value))
            {
                if (value is byte[])
                    return (byte[])value;
            }
            return defaultData;
        }

        public byte[] ReadSettingBin(string tagPath, string tagName, byte[] defaultData, uint uVer)
        {
            return defaultData;
        }

        public byte[] ReadSettingBin(string tagPath, string tagName, byte[] defaultData, string moduleName)
        {
            object value;
            if (this.GetObjectCore(this.GetKey(moduleName, tagPath, tagName), out value))
            {
                if (value is byte[])
                    return (byte[])value;
            }
            return defaultData;
        }

        public byte[] ReadSettingBin(string tagPath, string tagName, byte[] defaultData, string moduleName, uint uVer)
        {
            return defaultData;
        }

        /// <summary>
        /// The stored text is decoded and deserialized by FromBin; text that fails either step, or
        /// an object of another type, makes the method return defaultObj. A per-user entry under
        /// the key hides an all-user one even when it cannot be read back.
        /// </summary>
        public TSerializedObject ReadObjectBin<TSerializedObject>(string tagPath, string tagName, TSerializedObject defaultObj)
            where TSerializedObject : class
        {
            object value;
            if (this.GetObjectCore(this.GetKey(tagPath, tagName), out value))
            {
                value = FromBin(value);
                if (value is TSerializedObject)
                    return (TSerializedObject)value;
            }
            return defaultObj;
        }

        public TSerializedObject ReadObjectBin<TSerializedObject>(string tagPath, string tagName, TSerializedObject defaultObj, uint uVer)
            where TSerializedObject : class
        {
            return defaultObj;
        }

        public TSerializedObject ReadObjectBin<TSerializedObject>(string tagPath, string tagName, TSerializedObject defaultObj, string moduleName)
            where TSerializedObject : class
        {
            object value;
            if (this.GetObjectCore(this.GetKey(moduleName, tagPath, tagName), out value))
            {
                value = FromBin(value);
                if (value is TSerializedObject)
                    return (TSerializedObject)value;
            }
            return defaultObj;
        }

        public TSerializedObject ReadObjectBin<TSerializedObject>(string tagPath, string tagName, TSerializedObject defaultObj, string moduleName, uint uVer)
            where TSerializedObject : class
        {
            return defaultObj;
        }
        #endregion

        #region Properties

        public string Description
        {
            get { return "WPF based Settings"; }
        }
        #endregion

        #endregion

        #region Private methods
        /// <summary>
        /// Called from Save. The target folder is created first, then the file is emptied and
        /// rewritten with the store's XAML indented by four spaces. Any exception is traced and the
        /// store is flagged as modified again, so the next Save tries it again.
        /// </summary>
        private void WriteSettings(string filePath, SettingsDictionary dictionary)
        {
            // serialize settings to file
            try
            {
				// check the existence of the folder
				string folder = Path.GetDirectoryName(filePath);
                if (!Directory.Exists(folder))
                {
                    Directory.CreateDirectory(folder);
                }
				// write the settings to file
				using (FileStream file = new FileStream(filePath, FileMode.OpenOrCreate))
                {
                    // OpenOrCreate keeps existing bytes, so the length is reset; otherwise text
                    // from a longer earlier file would trail the new XML.
                    file.SetLength( 0);   // remove old content first
					XmlWriterSettings settings = new XmlWriterSettings();
					settings.Indent = true;
					settings.IndentChars = new string( ' ', 4);
					XmlWriter writer = XmlWriter.Create( file, settings);
                    System.Windows.Markup.XamlWriter.Save(dictionary, writer);		// Save the Dictionary to XML file.
					// The XmlWriter buffers its output; flushing it before the FileStream is
					// disposed puts all of the XML into the file.
					writer.Flush();
				}
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString());
                // keep the settings marked as modified so that a later save writes them
                if (object.ReferenceEquals(dictionary, this.m_UserDictionary))
                    this.m_UserSettingsModified = true;
                else
                    this.m_AllUserSettingsModified = true;
            }
        }

        /// <summary>
        /// Returns null when the file does not exist, cannot be opened or parsed, or its root is
        /// not a SettingsDictionary; the cast sits inside the try, so a wrong root type is traced
        /// like any other failure. The constructor turns null into an empty store.
        /// </summary>
        private SettingsDictionary ReadSettings( string filePath)
        {
            // deserialize settings from file
            SettingsDictionary dictionary = null;
            if (File.Exists(filePath))
            {
                try
                {
                    // read the settings from file
                    using (FileStream file = new FileStream(filePath, FileMode.Open))
                    {
                        dictionary = (SettingsDictionary)XamlReader.Load(file);
                    }
                }
                catch (Exception ex)
                {
                    System.Diagnostics.Trace.WriteLine(ex.ToString());
                }
            }
            return dictionary;
        }

        /// <summary>
        /// An object of WriteObjectBin is kept as the text (Base64) of its runtime serialization:
        /// the XAML of the settings file holds no generic type, array or object without a default
        /// constructor. Null stays null, which SetObjectCore refuses.
        /// </summary>
        private static string ToBin(object obj)
        {
            if (obj == null)
                return null;
            using (MemoryStream stream = new MemoryStream())
            {
                new BinaryFormatter().Serialize(stream, obj);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        /// <summary>
        /// The object of a text of ToBin; null for a value that is none (not Base64 text, or of a
        /// class that changed since), which ReadObjectBin answers with the default.
        /// </summary>
        private static object FromBin(object value)
        {
            try
            {
                // A value that is not a string becomes null, which FromBase64String rejects; that
                // exception is caught here like any decoding or deserialization failure.
                using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(value as string)))
                {
                    return new BinaryFormatter().Deserialize(stream);
                }
            }
            catch (Exception ex)
            {
                System.Diagnostics.Trace.WriteLine(ex.ToString());
                return null;
            }
        }

        /// <summary>
        /// Segments are joined with a dot that is not escaped, so path "A.B" with name "C" and
        /// module "A" with path "B" and name "C" both give "A.B.C" and share one entry.
        /// </summary>
        private string GetKey(string path, string name)
        {
            return string.Format("{0}.{1}", path, name);
        }

        private string GetKey(string moduleName, string path, string name)
        {
            return string.Format("{0}.{1}.{2}", moduleName, path, name);
        }

        /// <summary>
        /// Per-user entries take precedence: with "Display.Zoom" in both stores the user value is
        /// returned and the all-user store is not consulted. When neither store holds the key,
        /// value is set to null and false is returned.
        /// </summary>
        private bool GetObjectCore(string key, out object value)
        {
            if ((this.m_UserDictionary != null) && ((Dictionary<string, object>)this.m_UserDictionary).TryGetValue(key, out value))
            {
                return true;
            }
            else if ((this.m_AllUserDictionary != null) && ((Dictionary<string, object>)this.m_AllUserDictionary).TryGetValue(key, out value))
            {
                return true;
            }
            else
            {
                value = null;
                return false;
            }
        }

        /// <summary>
        /// Null is refused before a store is chosen. Assigning through the indexer adds or replaces
        /// the entry, and the store's DictionaryChanged handler is what marks it modified. When the
        /// chosen store does not exist because its path was empty, the value is dropped and true is
        /// still returned.
        /// </summary>
        public bool SetObjectCore(string key, object value, bool bAllUsers)
        {
            if (value == null)
                throw new ArgumentException("value cannot be null");

            ObservableDictionary<string, object> dictionary = null;
            if (bAllUsers)
            {
                dictionary = this.m_AllUserDictionary;
            }
            else
            {
                dictionary = this.m_UserDictionary;
            }

            if (dictionary != null)
            {
                dictionary[key] = value;
            }
            return true;
        }
        #endregion

        #region Event handlers
        /// <summary>
        /// The flag is set before the auto-save so that Save finds it and writes the file; Save
        /// also writes the all-user store if that store has pending changes. Listeners are told
        /// only after the save attempt.
        /// </summary>
        private void OnUserDictionaryChanged(object sender, NotifyDictionaryChangedEventArgs<string, object> e)
        {
            // update the settings changed state
            this.m_UserSettingsModified = true;

            if (this.IsAutoSave)
                this.Save();    // serialize the settings to file if auto saving is enabled

            // trigger the settings changed event
            this.OnSettingsChanged(this, new SettingsChangedEventArgs(e.Action, e.Key, e.OldValue, e.NewValue));
        }

        /// <summary>
        /// Mirrors the per-user handler and raises the same SettingsChanged event; the arguments
        /// carry no indication of which store changed.
        /// </summary>
        private void OnAllUserDictionaryChanged(object sender, NotifyDictionaryChangedEventArgs<string,object> e)
        {
            this.m_AllUserSettingsModified = true;

            if (this.IsAutoSave)
                this.Save();    // serialize the settings to file if auto saving is enabled

            // trigger the settings changed event
            this.OnSettingsChanged(this, new SettingsChangedEventArgs(e.Action, e.Key, e.OldValue, e.NewValue));
        }

        /// <summary>
        /// Subscribers run synchronously on the thread that changed the store, after any auto-save.
        /// </summary>
        private void OnSettingsChanged(object sender, SettingsChangedEventArgs e)
        {
            // !!!  No locks here  !!!
            if (this.SettingsChanged != null)
                this.SettingsChanged(sender, e);
        }
        #endregion
    }

    /// <summary>
    /// Carries the action, key, old value and new value of the store change as received.
    /// </summary>
    public class SettingsChangedEventArgs : NotifyDictionaryChangedEventArgs<string, object>
    {
        public SettingsChangedEventArgs(NotifyDictionaryChangedAction action, string key, object oldValue, object newValue)
            : base(action, key, oldValue, newValue)
        {
        }
    }

    /// <summary>
    /// A non-generic type with a public parameterless constructor, so XamlWriter can write the
    /// store as the root element and XamlReader can recreate it from the file.
    /// </summary>
    public class SettingsDictionary : ObservableDictionary<string, object>
    {
        public SettingsDictionary()
        {
        }
    }
}
