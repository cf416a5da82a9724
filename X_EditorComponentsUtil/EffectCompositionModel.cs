/*
 * Builds an editable checklist of effects from an effect collection, saves the checked ones as a
 * new composition document, and imports that file into the asset database. BagFromEffects groups
 * effects into video and audio bags keyed by a running index. OnBagChanged keeps AnyEffectSelected
 * current as boxes are toggled. Save walks the collection in the same order to map the checked
 * keys back to effects. File names go through PrepareFileName, which places them in a default
 * folder and adds the composition suffix, and a static helper reads the effect names stored in a
 * database item.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.TaltaNia.AssetWatcherService;

namespace Braveren.NGStudio.EditorComponents.Util
{
    public class EffectCompositionModel : Model
    {
        /// <summary>
        /// This full suffix is added to saved file names and removed again when the import display
        /// name is built.
        /// </summary>
        public static readonly string EffectCompositionFileType = ".EffectComposition.AXP";
        public static readonly string AssetTypeString = "EffectComposition";

        private bool _AnyEffectSelected;
        private ValuePropertyBag _editBag;
        private string _name;
        private IEffectCollection _iEC;
        private string _defaultPath;
        private string _defaultName;

        public EffectCompositionModel(string name, IEffectCollection iEC)
        {
            _name = name;
            _iEC = iEC;
            // The default folder is a translated subfolder under the user's Personal folder, and
            // the default file name is also translated.
            string braverenFolder = StringTranslator.GetString("Desktop.EffectCompositionsBraverenPath");
            _defaultPath = Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), braverenFolder);
            _defaultName = StringTranslator.GetString("Desktop.NewEffectCompositionName");
        }

        /// <summary>
        /// Name property.
        /// </summary>
        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }


        /// <summary>
        /// The bag is built on first read with SourceCategories.AV as the checked set. When there
        /// is no collection or no video or audio effect, it stays null and every read tries to
        /// build it again.
        /// </summary>
        public ValuePropertyBag EditBag
        {
            get
            {
                if (_editBag == null)
                {
                    BagFromEffects(SourceCategories.AV);
                }

                return _editBag;
            }
        }

        /// <summary>
        /// checkedCats sets only the initial check state: a video effect starts checked when
        /// checkedCats contains Video, and an audio effect when it contains Audio. Each call
        /// replaces _editBag with a new bag.
        /// </summary>
        public void BagFromEffects(SourceCategories checkedCats)
        {
            if (_iEC == null)
            {
                _editBag = null;
                return;
            }

            ValuePropertyBag audEffs = new ValuePropertyBag();
            audEffs.Name = "Audio Effects";
            // The localized group name from the application resources replaces the English
            // fallback only when that key exists.
            if (System.Windows.Application.Current.Resources.Contains("Braveren.NGStudio.EditorComponents.Util.EffectCompostion.AudioEffects"))
                audEffs.Name = Application.Current.Resources["Braveren.NGStudio.EditorComponents.Util.EffectCompostion.AudioEffects"] as string;
            audEffs.IsExpanded = true;

            ValuePropertyBag vidEffs = new ValuePropertyBag();
            vidEffs.Name = "Video Effects";
            if (System.Windows.Application.Current.Resources.Contains("Braveren.NGStudio.EditorComponents.Util.EffectCompostion.VideoEffects"))
                vidEffs.Name = Application.Current.Resources["Braveren.NGStudio.EditorComponents.Util.EffectCompostion.VideoEffects"] as string;
            vidEffs.IsExpanded = true;

            bool addVid = false;
            bool addAud = false;

            // i numbers every non-null effect that has ICategories, including effects that are
            // neither video nor audio, so keys can skip numbers. Video, uncategorized, audio gives
            // keys 0 and 2, and Save counts the same way.
            int i = 0;
            foreach (IEffect ief in _iEC)
            {
                if (ief != null)
                {
                    ICategories cat = ief.As<ICategories>();
                    if (cat != null)
                    {
                        SourceCategories sc = cat.Categories;
                        // An effect flagged as both video and audio goes only into the video
                        // group.
                        if ((sc & SourceCategories.Video) == SourceCategories.Video)
                        {
                            ValuePropertyBool vpb = new ValuePropertyBool(i.ToString(), ief.Name, "",
                                (checkedCats & SourceCategories.Video) ==
                                SourceCategories.Video, true, true, false);
                            vidEffs.Add(vpb);
                            addVid = true;
                        }
                        else if ((sc & SourceCategories.Audio) == SourceCategories.Audio)
                        {
                            ValuePropertyBool vpb = new ValuePropertyBool(i.ToString(), ief.Name, "",
                                (checkedCats & SourceCategories.Audio) ==
                                SourceCategories.Audio, true, true, false);
                            audEffs.Add(vpb);
                            addAud = true;
                        }

                        i++;
                    }
                }
            }

            // With no video or audio effect there is no bag, and nothing counts as selected.
            if (addVid | addAud)
            {
                _editBag = new ValuePropertyBag();
                if (addVid)
                    _editBag.Add(vidEffs);
                if (addAud)
                    _editBag.Add(audEffs);

                _editBag.ChangeEvent += OnBagChanged;
                // This sets the starting selection state, because OnBagChanged reacts only to
                // changes made later.
                AnyEffectSelected = CheckForTrueBoolParam(_editBag);
            }
            else
            {
                _editBag = null;
                AnyEffectSelected = false;
            }
        }

        private void OnBagChanged(ValuePropertyBase sender, string propertyName)
        {
            AnyEffectSelected = CheckForTrueBoolParam(_editBag);
        }

        /// <summary>
        /// Searches nested bags depth-first and returns true at the first checked boolean. It
        /// returns false for an empty bag or any other property type.
        /// </summary>
        private bool CheckForTrueBoolParam(ValuePropertyBase param)
        {
            if (param is ValuePropertyBag)
            {
                foreach (ValuePropertyBase b in (param as ValuePropertyBag).ValuePropertyList)
                {
                    if (CheckForTrueBoolParam(b))
                        return true;
                }
            }
            if (param is ValuePropertyBool)
            {
                return (param as ValuePropertyBool).Value;
            }

            return false;
        }

        public bool AnyEffectSelected
        {
            get { return _AnyEffectSelected; }
            set
            {
                // PropertyChanged is raised only on a real change, so rebuilding the bag with the
                // same result sends no notification.
                if (_AnyEffectSelected != value)
                {
                    _AnyEffectSelected = value;
                    OnPropertyChanged("AnyEffectSelected");
                }
            }
        }

        /// <summary>
        /// Always returns a name ending in the suffix and combined with the default folder. For
        /// example, Warm becomes Warm.EffectComposition.AXP there, and Path.Combine leaves an
        /// already rooted name unchanged.
        /// </summary>
        public string PrepareFileName(string FileName, bool rememberPathAsUsed)
        {
            if (string.IsNullOrWhiteSpace(FileName))
            {
                FileName = _defaultName + EffectCompositionFileType;
                FileName = Path.Combine(_defaultPath, FileName);
                // A blank name is passed to FileUtil.AutonameFile, and only the file part of its
                // result is kept and put back in the default folder.
                FileName = Path.Combine(_defaultPath, Path.GetFileName(FileUtil.AutonameFile(FileName, rememberPathAsUsed)));
            }
            else
            {
                // The check is case-sensitive, so a name ending in lowercase .axp still gets the
                // suffix appended.
                if (!FileName.EndsWith(EffectCompositionFileType))
                {
                    FileName += EffectCompositionFileType;
                }
                FileName = Path.Combine(_defaultPath, FileName);
            }
            return FileName;
        }

        /// <summary>
        /// Returns false without saving when there is no collection, no bag, no document manager or
        /// no checked effect. The result is true only if both the save and the import succeed.
        /// </summary>
        public bool Save(string FileName)
        {
            if (_iEC == null || _editBag == null)
                return false;
            FileName = PrepareFileName(FileName, true);

            IDocumentManager docManager = PublicInterface.Get<IDocumentManager>();
            if (docManager == null)
                return false;

            List<IEffect> effects = new List<IEffect>();
            int i = 0;
            // This follows the same counting rule as BagFromEffects, so index i finds the checkbox
            // that was built for this effect.
            foreach (IEffect ief in _iEC)
            {
                if (ief != null && ief.As<ICategories>() != null)
                {
                    ValuePropertyBool vpb = _editBag.GetProperty(i.ToString()) as ValuePropertyBool;
                    if (vpb != null && vpb.Value)
                    {
                        effects.Add(ief);
                    }

                    i++;
                }
            }

            if (effects.Count == 0)
                return false;

            uint docId = docManager.NewFXCollectionDocument(effects);

            bool bSaved = docManager.SaveDocument(docId, FileName, false, true, false);

            // The temporary document is closed whether or not the save worked.
            docManager.CloseDocument(docId);

            if (bSaved)
            {
                // oh joy, let's import what we just created
                IAssetDbImport importer = PublicInterface.Get<IAssetDbImport>();
                if (importer != null)
                {
                    DbFileRecord rec = null;
                    ImportInfo info = new ImportInfo();
                    info.DisplayName = Path.GetFileName(FileName);
                    // Removes the suffix from its first occurrence, so Warm.EffectComposition.AXP
                    // becomes the display name Warm.
                    info.DisplayName = info.DisplayName.Remove(info.DisplayName.IndexOf(EffectCompositionFileType));

                    string temp = "Effects : ";
                    foreach (var ief in _iEC)
                    {
                        if (ief != null)
                            temp = temp + ief.Name + ", ";
                    }

                    // The import result replaces the save result as the value Save returns.
                    bSaved = importer.ImportFile(FileName, true, info, ref rec);
                }
                else
                {
                    bSaved = false;
                }
            }

            return bSaved;
        }

        /// <summary>
        /// Tests the prepared path with autonaming not asked to remember the path, and a blank name
        /// returns false without touching the disk.
        /// </summary>
        public bool NameExists(string FileName)
        {
            if (string.IsNullOrWhiteSpace(FileName))
                return false;

            FileName = PrepareFileName(FileName, false);

            return File.Exists(FileName);
        }

        /// <summary>
        /// Opens the database item read-only and collects names only when its root object is an
        /// effect collection, then closes the item. A missing manager, document or collection gives
        /// an empty list.
        /// </summary>
        public static List<string> EffectNamesFromDBItem(Guid dbGuid)
        {
            List<string> ret = new List<string>();
            IDocumentManager docMan = PublicInterface.Get<IDocumentManager>();
            if (docMan == null)
            {
                return ret;
            }

            IDocument doc = docMan.OpenReadOnlyDocument(dbGuid);
            if (doc == null)
            {
                return ret;
            }

            IObjectSnapshot snap = doc.GetObject(doc.RootObjectId);
            if (snap != null)
            {
                IEffectCollection ec = snap.As<IEffectCollection>();
                if (ec != null)
                {
                    for (int i = 0; i < ec.Count; i++)
                    {
                        ret.Add(ec[i].Name);
                    }
                }
            }
            docMan.CloseDocument(doc.DocumentId);
            return ret;
        }
    }
}
