using System.IO;
using Braveren.AppFramework;
using Braveren.TaltaNia.AssetDb;
using System;
using Braveren.Pixie;
using System.Threading;
using System.Collections.Generic;

namespace Braveren.TaltaNia.AssetWatcherService
{
    /// <summary>
    /// Watches the sound effect folders for .wav and .mp3 files, limited to the allowed set in OEM
    /// mode, and imports them as Audio assets.
    /// </summary>
    public class SoundEffectWatcher : FolderWatcher
    {
        static IStringTranslator ist = null;

        /// <summary>
        /// This looks up the existing "Audio" type rather than registering a new one. It stays 0
        /// when the type or the registry is missing, and then no file is watched.
        /// </summary>
        static UInt32 SoundEffectAssetID = 0;

        /// <summary>
        /// Each watcher owns one Pixie instance, which the finalizer frees.
        /// </summary>
        private CPixie _myPixie ;
        static private List<string> SEDirs = null;

        /// <summary>
        /// Need to find the asset ID for sound effect files.
        /// </summary>
        static SoundEffectWatcher()
        {


            IAssetTypeRegistry ATR = Braveren.AppFramework.PublicInterface.Get<IAssetTypeRegistry>();
            if (ATR != null)
            {
                // sound effect sound 
                SoundEffectAssetID = ATR.GetTypeIdByName("Audio");

            }
            SEDirs = new List<string>();

            ist = Braveren.AppFramework.PublicInterface.Get<IStringTranslator>();
        }

        /// <summary>
        /// This is the only filter needed for sound effects.
        /// </summary>

        private static bool IsSoundEffectFile(string filename)
        {
            // in OEM mode only the allowed sound effects are watched
            if (AssetOEMRestrictions.SoundEffectIsOEMRestricted(filename) )
            {
                // The OEM check runs first, so restricted files are rejected whatever their type
                // or folder.
                return false;
            }

            // filter out any filetype that isnt wav or mp3
            if (Path.GetExtension(filename).ToLower() == ".wav" || Path.GetExtension(filename).ToLower() == ".mp3")
            {
                // and check the file path against the Audio folders list
                string dir = Path.GetDirectoryName(filename).ToLower();
                foreach (string AudioDir in SEDirs)
                {
                    if (dir.Contains(AudioDir))
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Folders are lower-cased to match the filter; duplicates are kept, and null input throws.
        /// </summary>
        public static void AddSEDirs(IEnumerable<string> Folders)
        {

            foreach (string s in Folders)
            {
                SEDirs.Add(s.ToLower());
            }
        }

        /// <summary>
        /// The Pixie instance is initialised here and used by CheckWav during import.
        /// </summary>
        public SoundEffectWatcher()
            : base("soundeffectfolders")
        {
            _myPixie = new CPixie();
            _myPixie.PixieInit();
        }

        ~SoundEffectWatcher()
        {
            _myPixie.PixieFree();
        }
        override protected bool ImportFile(string filename, bool alwaysUpdate, ref DbFileRecord newDbRecord)
        {
            // If the mouse was used within the last 5000 units, the import is held back by
            // USERACTIVITY_IMPORT_DELAY_MS to avoid competing with the user.
            if (Statistics.GetLastActivity(ActivityType.UserActivity) < 5000)
            {
                Thread.Sleep(USERACTIVITY_IMPORT_DELAY_MS);
            }

            // The file is ignored while CheckWav runs, so that changes it makes do not trigger
            // another import. The file leaves the ignore list even if CheckWav throws.
            if (Path.GetExtension(filename).ToLower() == ".wav")
            {
                AddToIgnoredFiles(filename);
                try
                {
                    _myPixie.CheckWav(filename);
                }
                finally
                {
                    RemoveFromIgnoredFiles(filename);
                }
            }


            ImportInfo imp_info = new ImportInfo();
            imp_info.AssetTypeId = SoundEffectAssetID; 
            imp_info.IsFactoryAsset = true;
            // build the DisplayGroup name from the file's parent folder
            // based on the SoundEffect folder
            string displayGroup = Path.GetDirectoryName(filename);
                
            // As in TitleDekoWatcher, each matching folder strips its length from the front, and
            // "\" is removed afterwards.
            foreach (string dir in SEDirs)
            {
                if (displayGroup.ToLower().Contains(dir))
                {
                    displayGroup = displayGroup.Remove(0, dir.Length);
                }
            }

            if (displayGroup.Length > 0 && displayGroup[0] == '\\')
                displayGroup = displayGroup.Remove(0, 1);

            imp_info.DisplayGroupName = displayGroup;



            // DisplayName is filename without extension, with translation
            imp_info.DisplayName = Path.GetFileNameWithoutExtension(filename);
            if (ist != null)
            {
                imp_info.DisplayName = ist.Translate(imp_info.DisplayName, "__AUTO__");
            }


            return _dbImport.ImportFile(filename,alwaysUpdate, imp_info, ref newDbRecord);
        }

        protected override bool IsWatchedFile(string filename)
        {
            // The base filter runs first, then the type ID check, then the OEM, type and folder
            // checks.
            if (!base.IsWatchedFile(filename))
                return false;

            if (SoundEffectAssetID == 0)
                return false;
            return IsSoundEffectFile(filename);
        }
    }
}
