using System.Collections.Generic;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.Editors.SoundstageEditor
{
    /// <summary>
    /// Editor factory for the songs of the soundstage's own providers: a song of the library, or a
    /// variation in a document whose provider has no external UI (those are the external editor's).
    /// </summary>
    public class SoundstageEditorModelFactory : IEditorModelFactory
    {
        public string EditorName
        {
            get { return StringTranslator.GetString("SoundStage.Editor"); }
        }

        public string DataName
        {
            get { return StringTranslator.GetString("SoundStage.Music"); }
        }

        public IEditorModel Create(object objData, string Hint, ICommandSequence ParentCommandSequence)
        {
            SoundstageEditorModel model = new SoundstageEditorModel();
            model.CreateCommandSequence("Soundstage editor command sequence", ParentCommandSequence);
            model.objData = objData;
            return model;
        }

        /// <summary>
        /// A variation with effects, or a hint asking for effects, drops to GoodMatch so an effects
        /// editor can outrank it.
        /// </summary>
        public EditorModelRanking GetRanking(object objData, string Hint)
        {
            IList<IDbObject> items = objData as IList<IDbObject>;
            if (items != null && items.Count > 0 && items[0] != null && items[0].Record.AssetType == AssetDbHelper.GetTypeId("SoundStage"))
            {
                return EditorModelRanking.PerfectMatch;
            }

            IObjectsInDocument inDocument = objData as IObjectsInDocument;
            if (inDocument != null)
            {
                ISoundstageVariation variation = inDocument.Document.GetObject(inDocument.ObjectID).As<ISoundstageVariation>();
                if (variation != null && !PublicInterface.Get<ISoundstageService>().IsExternalUiProvider(variation.ProviderID))
                {
                    return inDocument.ContainsEffect || (Hint != null && Hint.Contains("Effects")) ? EditorModelRanking.GoodMatch : EditorModelRanking.PerfectMatch;
                }
            }
            return EditorModelRanking.MisMatch;
        }

        public bool CanOpenWhenAdded(object objData, string Hint)
        {
            return false;
        }

        /// <summary>
        /// A clip of a song (the timeline's menu asks with the clip), or what the editor ranks.
        /// </summary>
        public bool CanOpenFromContextMenu(object objData, string Hint)
        {
            IQueryInterface clip = objData as IQueryInterface;
            ISoundstageVariation variation = clip == null ? null : clip.As<ISoundstageVariation>();
            return variation != null ? !PublicInterface.Get<ISoundstageService>().IsExternalUiProvider(variation.ProviderID)
                : GetRanking(objData, Hint) != EditorModelRanking.MisMatch;
        }
    }
}
