/*
 * Watches folders for .dtl files and imports them into the asset database under a hidden, flat
 * asset type called "TDMenu". The static constructor registers that type and looks up the string
 * translator. Callers must add folders through AddTDMDirs, because IsWatchedFile accepts only
 * files whose lower-cased directory contains one of those folders. ImportFile takes the display
 * group from the folder path left after the watched folder and the display name from the
 * translated file name, then passes both to _dbImport.
 */
using System;
using System.IO;
using System.Collections.Generic;


using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

using Braveren.AppFramework;



namespace Braveren.TaltaNia.AssetWatcherService
{
    public class TitleDekoMenuWatcher : FolderWatcher
    {
        /// <summary>
        /// Stays null when no translator is available; ImportFile then keeps the raw file name as
        /// display name.
        /// </summary>
        static IStringTranslator ist = null;

        /// <summary>
        /// Stays 0 when no asset type registry is available; IsWatchedFile then rejects every file.
        /// </summary>
        static UInt32 TitleDekoMenuAssetID = 0;
        /// <summary>
        /// Shared by all instances; stored in lower case so it can be compared with the lower-cased
        /// directory.
        /// </summary>
        static List<string> TDMDirs;

        /// <summary>
        /// Registers the asset type for menu files.
        /// </summary>
        static TitleDekoMenuWatcher()
        {
            IAssetTypeRegistry ATR = Braveren.AppFramework.PublicInterface.Get<IAssetTypeRegistry>();
            if (ATR != null)
            {
                TitleDekoMenuAssetID = ATR.RegisterAssetType("TDMenu", AssetTypeOption.Hidden | AssetTypeOption.Flat );
            }

            TDMDirs = new List<string>();

            ist = Braveren.AppFramework.PublicInterface.Get<IStringTranslator>();
        }

        /// <summary>
        /// This is the only filter needed for menu files.
        /// </summary>

        private static bool IsTitleDekoMenuFile(string filename)
        {
            // looking for title deko title file extensions
            if (Path.GetExtension(filename).ToLower() != ".dtl"  )
                return false;

            // check the file path against the Allowed folders list
            string dir = Path.GetDirectoryName(filename).ToLower();
            // A substring test: "c:\menus" matches "c:\menus\xmas" and also "c:\old\c:\menus"-like
            // paths, any place the text occurs.
            foreach (string AllowedDir in TDMDirs)
            {
                if (dir.Contains(AllowedDir))
                    return true;
            }



            return false;
        }
        /// <summary>
        /// Folders add up across calls and duplicates are kept; they are lowered here so matching
        /// ignores case.
        /// </summary>
        public static void AddTDMDirs(IEnumerable<string> Folders)
        {

            foreach (string s in Folders)
            {
                TDMDirs.Add(s.ToLower());
            }
        }


        public TitleDekoMenuWatcher()
            : base("titledekomenufolders")
        {
        }



        /// <summary>
        /// Example: folder "c:\data\menus" (13 chars), file "C:\Data\Menus\Holiday\a.dtl" →
        /// directory "C:\Data\Menus\Holiday" → first 13 chars removed → "\Holiday" → leading
        /// backslash dropped → group "Holiday", original case kept.
        /// </summary>
        override protected bool ImportFile(string filename, bool _alwaysUpdate, ref DbFileRecord newDbRecord)
        {
            ImportInfo imp_info = new ImportInfo();

            imp_info.AssetTypeId = TitleDekoMenuAssetID;
            imp_info.IsFactoryAsset = true;

            // build the DisplayGroup name from the file's parent folder
            // based on the watched folder
            string displayGroup = Path.GetDirectoryName(filename);

            // Each matching folder trims the string again, so a later folder is tested against the
            // already shortened path.
            foreach (string dir in TDMDirs)
            {
                if (displayGroup.ToLower().Contains(dir))
                {
                    displayGroup = displayGroup.Remove(0, dir.Length);
                }
            }
            // A file directly in the watched folder leaves an empty string, and the length check
            // keeps the index from failing.
            if (displayGroup.Length > 0 && displayGroup[0] == '\\')
                displayGroup = displayGroup.Remove(0, 1);

            imp_info.DisplayGroupName = displayGroup;



            // DisplayName is filename without extension, with translation
            imp_info.DisplayName = Path.GetFileNameWithoutExtension(filename);
            if (ist != null)
            {
                imp_info.DisplayName = ist.Translate(imp_info.DisplayName, "__AUTO__");
            }


            // The result is whatever the database import returns for this file.
            return _dbImport.ImportFile(filename, _alwaysUpdate, imp_info, ref newDbRecord);
        }

        /// <summary>
        /// Doesn't call base.IsWatchedFile, so only the asset type id and IsTitleDekoMenuFile
        /// decide.
        /// </summary>
        protected override bool IsWatchedFile(string filename)
        {
            if (TitleDekoMenuAssetID == 0)
                return false;
            return IsTitleDekoMenuFile(filename);
        }


    }
}
