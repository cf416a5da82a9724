/*
 * Tells the editor host how well the media editor fits a given object and builds its model.
 * GetRanking accepts timeline clips backed by external media, document objects that are such clips
 * or that carry effects, and asset database lists whose first record is a picture, video or audio
 * file. Hint text raises or lowers the ranking given to those matches. Create makes a
 * MediaEditorModel with its own command sequence under the parent one and chooses correction mode
 * when the hint mentions "Corrections". Asset type ids are looked up once, at construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Braveren.NGStudio.Api;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.NGStudio.ElromexTools;


namespace MediaEditor
{
    public class MediaEditorModelFactory : IEditorModelFactory
    {
        /// <summary>
        /// Ids resolved by type name and compared with file records' AssetType in GetRanking.
        /// </summary>
        private uint _pictureAssetType;
        private uint _videoAssetType;
        private uint _audioAssetType;

        public MediaEditorModelFactory()
        {
            _pictureAssetType = AssetDbHelper.GetTypeId("Picture");
            _videoAssetType = AssetDbHelper.GetTypeId("Video");
            _audioAssetType = AssetDbHelper.GetTypeId("Audio");
        }

        public string EditorName
        {
            get { return StringTranslator.GetString("MediaEditor.MediaEditorName"); }
        }

        public IEditorModel Create(object objData, string Hint, ICommandSequence ParentCommandSequence)
        {
            MediaEditorModel model = new MediaEditorModel();           
            model.CreateCommandSequence("MediaEditor Sequence", ParentCommandSequence);

            // Null is passed unless the hint contains "Corrections", matched case-sensitively.
            MediaEditorModel.EditMode? editMode = null;
            if (Hint != null)
            {
                if (Hint.Contains("Corrections"))
                {
                    editMode = MediaEditorModel.EditMode.Correction;
                }
            }
            model.SetObjData(objData, editMode);
            return model;
        }

        public EditorModelRanking GetRanking(object objData, string Hint)
        {
            // With no hint, matches rank GoodMatch. A hint with "Effects" or "Corrections" returns
            // GoodMatch at once, whatever the object is. A hint with "Media" keeps GoodMatch, and
            // any other non-empty hint lowers matches to PartialMatch, e.g. hint "Title" on an
            // external clip gives PartialMatch.
            EditorModelRanking defaultRanking = EditorModelRanking.GoodMatch;

            if (!string.IsNullOrEmpty(Hint))
            {
                if (Hint.Contains("Effects") || Hint.Contains("Corrections"))
                {
                    return EditorModelRanking.GoodMatch;
                }

                if (Hint.Contains("Media") || Hint.Contains("Effects"))
                    defaultRanking = EditorModelRanking.GoodMatch;
                else
                    defaultRanking = EditorModelRanking.PartialMatch;
            }

            if (objData is IBaseClip)
            {
                // Check if imported image/video clip
                if ((objData as IBaseClip).As<IMediaExtern>() is IMediaExtern)
                    return defaultRanking;
            }
            else if (objData is IObjectsInDocument)
            {
                // A missing document or object gives MisMatch. A clip with external media or
                // effects gives the hint-based ranking, and a sequence clip gives PartialMatch.
                IObjectsInDocument objsInDocument = objData as IObjectsInDocument;
                if (null == objsInDocument.Document)
                    return EditorModelRanking.MisMatch;

                IObjectSnapshot obj = objsInDocument.Document.GetObject(objsInDocument.ObjectID);
                if (null == obj)
                    return EditorModelRanking.MisMatch;
                
                if (obj.Is<IBaseClip>())
                {
                    if (obj.As<IBaseClip>().As<IMediaExtern>() is IMediaExtern)
                        return defaultRanking;

                    if (objsInDocument.ContainsEffect)
                        return defaultRanking;

                    if (obj.As<IBaseClip>().As<ISequence>() is ISequence)
                        return EditorModelRanking.PartialMatch;
                }
            }
            else if ((objData is IList<IDbObject> && (objData as IList<IDbObject>).Count > 0) ||
                (objData is IList<object> && (objData as IList<object>).Count > 1 && (objData as IList<object>)[0] is IList<IDbObject> && ((objData as IList<object>)[0] as IList<IDbObject>).Count > 0 && (objData as IList<object>)[1] is MTime))
            {
                // check if Picture or Video or Audio
                IList<IDbObject> dbObjs = null;
                if (objData is IList<IDbObject>)
                    dbObjs = objData as IList<IDbObject>;
                else
                    dbObjs = (objData as IList<object>)[0] as IList<IDbObject>;

                // Only the first object decides; a sub record is judged by the file record of its
                // super record.
                IDbObject dbobj = dbObjs[0];
                DbSubRecord subrecord = dbobj.Record as DbSubRecord;
                DbFileRecord rec = dbobj.Record as DbFileRecord;
                if ( rec == null && subrecord != null )
                  rec = subrecord.SuperRecord as DbFileRecord;
                if (rec != null)
                {
                    if (rec.AssetType == _pictureAssetType || rec.AssetType == _videoAssetType || rec.AssetType == _audioAssetType)
                        return defaultRanking;

                    // Asset type 0 gives PartialMatch; any other asset type falls through to
                    // MisMatch.
                    if (rec.AssetType == 0)
                        return EditorModelRanking.PartialMatch;
                }
            }

            return EditorModelRanking.MisMatch;
        }

        public bool CanOpenWhenAdded(object objData, string Hint)
        {
            // The editor never opens on its own when an object is added; opening from the context
            // menu is always offered.
            return false;
        }

        public bool CanOpenFromContextMenu(object objData, string Hint)
        {

            return true;
        }

        public string DataName
        {
            get { string str = StringTranslator.GetString("MediaEditor.Media"); return str; }
        }
    }
}
