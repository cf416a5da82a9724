/*
 * Looks up localized text by Uid in a satellite resources assembly chosen by LCID. The constructor
 * fixes the satellite path once. GetResourceByUid clears the shared _bamlStreamList and has
 * ReadBamlNames load that assembly, open each embedded resource set and pass it to
 * EnumerateBamlInResources, which adds every BAML stream entry to the list. It then takes the
 * entry keyed "resources.baml", extracts its localizable resources with BamlLocalizer, builds a
 * Uid-to-content map and looks up the requested Uid.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Markup.Localizer;

namespace Braveren.AppFramework.WPF {
    /// <summary>
    /// Looks up localized text by Uid in the satellite resources assembly that matches an LCID.
    /// </summary>
    public class ResourceHelper {
        private CultureInfo _culture;
        private string _newAssemblyPath;
        /// <summary>
        /// Filled by EnumerateBamlInResources and read by GetResourceByUid; a direct call to
        /// ReadBamlNames appends to it without clearing.
        /// </summary>
        private List<BamlStream> _bamlStreamList = new List<BamlStream>();

        public ResourceHelper(Assembly assembly, int cultureLcid) {
            // FirstOrDefault gives null for an unknown LCID, so the next line then throws.
            _culture = CultureInfo.GetCultures(CultureTypes.AllCultures).FirstOrDefault(p => p.LCID == cultureLcid);
            // The path is <assembly dir>\<culture name lowercased>\<assembly name>.resources.dll.
            _newAssemblyPath = Path.Combine(Path.GetDirectoryName(assembly.Location), _culture.Name.ToLower());
            string libraryDll = Path.GetFileNameWithoutExtension(assembly.Location) + ".resources.dll";
            // For example, assembly C:\App\Lib.dll and culture de-DE give
            // C:\App\de-de\Lib.resources.dll.
            _newAssemblyPath = Path.Combine(_newAssemblyPath, libraryDll);
        }
        public bool GetResourceByUid(string uid, out string result) {
            result = string.Empty;
            // When no satellite file exists for the culture, nothing is loaded and the method
            // returns false with an empty result.
            if (File.Exists(_newAssemblyPath)) {
                Dictionary<string, string> dicResources = new Dictionary<string, string>();
                // Each call refills _bamlStreamList with fresh streams; the lookup below uses the
                // first match.
                _bamlStreamList.Clear();
                ReadBamlNames(_newAssemblyPath);
                // This compares against the resource entry key, which EnumerateBamlInResources
                // stores in ResourceName. If there is no such entry, the method falls through and
                // returns false.
                var bamlstream = _bamlStreamList.FirstOrDefault(p => p.ResourceName == "resources.baml");
                if (bamlstream != null) {
                    BamlLocalizer localizer = new BamlLocalizer(bamlstream.Stream);
                    BamlLocalizationDictionaryEnumerator enumerator = localizer.ExtractResources().GetEnumerator();
                    while (enumerator.MoveNext()) {
                        DictionaryEntry entry = enumerator.Current;
                        // A later entry with the same Uid replaces the earlier one.
                        dicResources[((BamlLocalizableResourceKey)entry.Key).Uid] = ((BamlLocalizableResource)entry.Value).Content;
                    }
                    // Returns false with an empty result when the uid is missing.
                    if (!dicResources.TryGetValue(uid, out result)) {
                        result = string.Empty;
                        return false;
                    }
                    return true;
                }
            }
            // Reached when the file is missing or when no "resources.baml" entry was found.
            return false;
        }
        public void ReadBamlNames(string assemblyPath) {
            try {
                if (File.Exists(assemblyPath)) {
                    // Any exception from loading or reading is caught below and traced, so the
                    // list keeps only the entries added before the failure.
                    Assembly assembly = Assembly.LoadFrom(assemblyPath);
                    foreach (string resourceName in assembly.GetManifestResourceNames()) {
                        // Resources linked from other assemblies have no stream here, so they are
                        // skipped.
                        if ((assembly.GetManifestResourceInfo(resourceName).ResourceLocation & ResourceLocation.ContainedInAnotherAssembly) == 0) {
                            using (ResourceReader resourceReader = new ResourceReader(assembly.GetManifestResourceStream(resourceName))) {
                                EnumerateBamlInResources(resourceReader, resourceName);
                            }
                        }
                    }
                }
            } catch (Exception ex) {
                DebugLog.Trace(555u, 1u, "ResourceHelper [ReadBamlNames]: Exception: " + ex.Message);
            }
        }

        private void EnumerateBamlInResources(System.Resources.ResourceReader reader, string resourceName) {
            foreach (DictionaryEntry dictionaryEntry in reader) {
                string key = dictionaryEntry.Key as string;
                if (BamlStream.IsResourceEntryBamlStream(key, dictionaryEntry.Value)) {
                    // The manifest resource name is passed as the first argument and the entry key
                    // as the second, so BamlName holds the manifest name and ResourceName holds
                    // the entry key.
                    _bamlStreamList.Add(new BamlStream(resourceName, key, (Stream)dictionaryEntry.Value));
                }
            }
        }
    }

    internal class BamlStream {
        private string _bamlname;
        private string _resourceName;
        private Stream _stream;

        internal BamlStream(string bamlname, string resourceName, Stream stream) {
            _bamlname = bamlname;
            _stream = stream;
            _resourceName = resourceName;
        }

        internal string Name {
            get {
                // Joins the file-name parts of both stored names with a colon.
                string resourceName = Path.GetFileName(_resourceName);
                return Path.GetFileName(_bamlname) + ":" + resourceName;
            }
        }

        internal string ResourceName {
            get {
                return _resourceName;
            }
        }

        internal string BamlName {
            get {
                return _bamlname;
            }
        }

        internal Stream Stream {
            get {
                return _stream;
            }
        }

        /// <summary>
        /// Does nothing when the stream is null.
        /// </summary>
        internal void Close() {
            if( _stream != null) {
                _stream.Close();
            }
        }
        internal static bool IsResourceEntryBamlStream(string name, object value) {
            // The extension check ignores case, so "Page.BAML" also qualifies; the value must be a
            // Stream or a type derived from it.
            if  (string.Compare(Path.GetExtension(name), ".baml", true, CultureInfo.InvariantCulture) == 0) {
                Type objType = value.GetType();
                if (typeof(Stream).IsAssignableFrom(objType)) {
                    return true;
                }
            }
            return false;
        }
        internal static string GetUriString(string streamName, string resourceName) {
            // For example stream "Lib.g.resources" and resource "win.baml" give
            // "/Lib;component/win.xaml".
            int lastDot = resourceName.LastIndexOf(".");
            // When either name has no dot, the index is -1, so the matching Substring call throws.
            int firstDot = streamName.IndexOf(".");
            var xamlResourceName = resourceName.Substring(0, lastDot) + ".xaml";
            var assemblyName = streamName.Substring(0, firstDot);
            return "/" + assemblyName + ";component/" + xamlResourceName;
        }
    }
}
