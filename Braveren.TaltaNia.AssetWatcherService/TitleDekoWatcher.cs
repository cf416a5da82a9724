/*
 * Imports .dtl title files from watched folders into the asset database under a hidden, flat asset
 * type called "TDTitle". The static constructor registers the type once and looks up a string
 * translator. Folders come from AddTDDirs, and a file is watched only when its lower-cased
 * directory contains one of them. ImportFile derives a display group and a translated display
 * name, then passes them to _dbImport.
 */
using System;
using System.IO;
using System.Collections.Generic;


using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

using Braveren.AppFramework;



namespace Braveren.TaltaNia.AssetWatcherService
{
    public class TitleDekoWatcher : FolderWatcher
    {
        /// <summary>
        /// Null when no translator is available, in which case display names remain untranslated
        /// file names.
        /// </summary>
        static IStringTranslator ist = null;

        /// <summary>
        /// Zero when no registry was found at class load; IsWatchedFile then turns every file away.
        /// </summary>
        static UInt32 TitleDekoAssetID = 0;
        /// <summary>
        /// Shared by all instances; entries are lower-cased so the case-insensitive substring test
        /// works.
        /// </summary>
        static List<string> TDDirs;

        /// <summary>
        /// Registers the asset type for title files.
        /// </summary>
        static TitleDekoWatcher()
        {
            IAssetTypeRegistry ATR = Braveren.AppFramework.PublicInterface.Get<IAssetTypeRegistry>();
            if (ATR != null)
            {
                TitleDekoAssetID = ATR.RegisterAssetType("TDTitle", AssetTypeOption.Hidden | AssetTypeOption.Flat);
            }

            TDDirs = new List<string>();

            ist = Braveren.AppFramework.PublicInterface.Get<IStringTranslator>();
        }

        /// <summary>
        /// This is the only filter needed for title files.
        /// </summary>

        private static bool IsTitleDekoFile(string filename)
        {
            // looking for title deko file extensions 
            if (Path.GetExtension(filename).ToLower() != ".dtl")
                return false;

            // check the file path against the Allowed folders list
            string dir = Path.GetDirectoryName(filename).ToLower();
            // The .dtl extension is also the one the menu watcher accepts, so only this folder
            // list decides which watcher takes a file.
            foreach (string AllowedDir in TDDirs)
            {
                if (dir.Contains(AllowedDir))
                    return true;
            }


            return false;
        }
        /// <summary>
        /// Appends to the shared list, keeping duplicates; folders added after files were checked
        /// only affect later checks.
        /// </summary>
        public static void AddTDDirs(IEnumerable<string> Folders)
        {

            foreach (string s in Folders)
            {
                TDDirs.Add(s.ToLower());
            }
        }


        public TitleDekoWatcher()
            : base("titledekotitlefolders")
        {
        }



        /// <summary>
        /// Example: folder "c:\titles" (9 chars), file "C:\Titles\Sport\b.dtl" → "C:\Titles\Sport"
        /// → "\Sport" → "Sport"; the prefix is cut from the original string, so its case is kept.
        /// </summary>
        override protected bool ImportFile(string filename, bool _alwaysUpdate, ref DbFileRecord newDbRecord)
        {
            ImportInfo imp_info = new ImportInfo();

            imp_info.AssetTypeId = TitleDekoAssetID; 
            imp_info.IsFactoryAsset = true;

            // build the DisplayGroup name from the file's parent folder
            // based on the watched folder
            string displayGroup = Path.GetDirectoryName(filename);

            // The string is trimmed again for each folder it still contains, in list order.
            foreach (string dir in TDDirs)
            {
                if (displayGroup.ToLower().Contains(dir))
                {
                    displayGroup = displayGroup.Remove(0, dir.Length);
                }
            }

            // An empty group, from a file directly in the watched folder, skips the index check.
            if (displayGroup.Length > 0 && displayGroup[0] == '\\')
                displayGroup = displayGroup.Remove(0, 1);

            imp_info.DisplayGroupName = displayGroup;



            // DisplayName is filename without extension, with translation
            imp_info.DisplayName = Path.GetFileNameWithoutExtension(filename);
            if (ist != null)
            {
                imp_info.DisplayName = ist.Translate(imp_info.DisplayName, "__AUTO__");
            }


            // Returns the database import's own result for this file.
            return _dbImport.ImportFile(filename, _alwaysUpdate, imp_info, ref newDbRecord);
        }

        /// <summary>
        /// The base filter isn't consulted here; only the type id and IsTitleDekoFile decide.
        /// </summary>
        protected override bool IsWatchedFile(string filename)
        {
            if (TitleDekoAssetID == 0)
                return false;
            return IsTitleDekoFile(filename);
        }


    }
}
