/*
 * Lets the editor framework decide whether the title editor suits a piece of data, then builds the
 * editor model for it. GetRanking scores the data first by the hint text and then by object type.
 * GetObjectType resolves that type from a document object, following a DVD menu to its page
 * renderer; for a list of database objects, the asset type of the first one is used instead.
 * Create uses the same type lookup to build a TitleEditorModel in Menu mode for DVD objects and in
 * Title mode for everything else. The constructor also fills a static command that finds the
 * default title asset and hands it to a nested editor host for insertion.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using Braveren.NGStudio.Api;
using Braveren.TaltaNia.AssetDb;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.NGStudio.ElromexTools;
using Braveren.TaltaNia;
using System.Collections;

namespace TitleEditorNS
{
    public class TitleEditorModelFactory : IEditorModelFactory
    {

        /// <summary>
        /// Shared by all instances: each constructor call replaces it, so NewTitleCommand returns
        /// the one built by the latest factory and is null before any factory exists.
        /// </summary>
        static StateModelCommand _NewTitleCommand;

        #region IEditorModelFactory Members

        public IEditorModel Create(object objData, string Hint, ICommandSequence ParentCommandSequence)
        {
            // Fetched before the try block because the catch path reports through it; without one,
            // Create throws instead of building a model.
            IErrorHandler errorHandler = PublicInterface.Get<IErrorHandler>();
            if (errorHandler == null)
            {
                throw new InvalidOperationException("IErrorHandler implementation is not found");
            }
            try
            {
                ObjectType? objType = GetObjectType(objData);
                TitleEditorModel teModel;
                // Only a resolved type of DVD selects Menu mode; a null type (no document object,
                // an invalid id, or a menu with no page renderer) falls back to Title mode.
                if (objType == null || objType != ObjectType.DVD)
                {
                   teModel = new TitleEditorModel(TitleEditorModes.Title);
                }
                else
                    teModel =new TitleEditorModel(TitleEditorModes.Menu);


                teModel.CreateCommandSequence("TitleEditor Sequence", ParentCommandSequence);
                teModel.objData = objData;

                
                
                return teModel;

            }
            catch (IMGPlayerInstanceException e)
            {
                
                // Only IMGPlayerInstanceException is caught here; it is shown as a modal error and
                // null is returned, so callers must cope with a null model, while other exceptions
                // propagate.
                errorHandler.ReportModalError(
                    null,
                    "TitleEditor",
                    "Alpha Limitation: can not open titler, only single instance of Title or DVD Editor allowed.",
                    "Title Editor");
                return null;
            }
        }


        public string EditorName
        {

            get { return StringTranslator.GetString("Titler.TitleEditor"); }
        }

        /// <summary>
        /// Hint checks come first and are case-sensitive: a hint containing "Title" or "title"
        /// returns PerfectMatch whatever the data, while one containing "Effects" caps the later
        /// matches at GoodMatch. For example, hint "Effects" with a Title object gives GoodMatch;
        /// hint "TITLE" matches neither text and leaves the cap at PerfectMatch.
        /// </summary>
        public EditorModelRanking GetRanking(object objData, string Hint)
        {

            EditorModelRanking highRanking = EditorModelRanking.PerfectMatch;

            if (Hint != null)
            {
                if (Hint.Contains("Title") || Hint.Contains("title"))
                    return EditorModelRanking.PerfectMatch;
                else if (Hint.Contains("Effects"))
                {
                    highRanking = EditorModelRanking.GoodMatch;
                }

            }
                
            if (objData is IObjectsInDocument)
            {

                ObjectType? objType = GetObjectType(objData);

                if (objType == null)
                    return EditorModelRanking.MisMatch;

                if (objType == ObjectType.Title)
                {
                    return highRanking;
                }
                else if (objType == ObjectType.DVD)
                {
                    // A DVD object ranks at the current cap only when it contains no effect; with
                    // an effect it gets GoodMatch even without an Effects hint.
                    if (!(objData as IObjectsInDocument).ContainsEffect)
                        return highRanking;
                    return EditorModelRanking.GoodMatch;
                }

                return EditorModelRanking.MisMatch;
            }
            else 
            {
                // Only the first list item is examined; an empty list is a mismatch, and a first
                // item whose asset type is neither Title nor TitleProject falls through to
                // MisMatch.
                if (objData is IList<IDbObject>)
                {
                    IList<IDbObject> list = objData as IList<IDbObject>;
                    if (list.Count == 0)
                    {
                        return EditorModelRanking.MisMatch;
                    }
                    IDbObject obj = list[0];

                    if (obj.Record.AssetType == AssetDbHelper.GetTypeId(TitleEditorAssetTypes.Title))
                        return highRanking;
                    else if (obj.Record.AssetType == AssetDbHelper.GetTypeId(TitleEditorAssetTypes.TitleProject))
                        return highRanking;
                }
            }
            return EditorModelRanking.MisMatch;
        }


        /// <summary>
        /// Returns null for null data, for data that is not an IObjectsInDocument, and for a
        /// missing or invalid object id. For a DVD menu it returns the type of the menu's page
        /// renderer object instead of the menu's own type, and null when the menu has no valid
        /// renderer id.
        /// </summary>
        private static ObjectType? GetObjectType(object ObjData)
        {
            if (ObjData != null)
            {
                IObjectsInDocument objDoc =  ObjData as IObjectsInDocument;
                if (objDoc == null || objDoc.ObjectID == null || objDoc.ObjectID.IsInvalid())
                    return null;
                IObjectSnapshot obj = objDoc.Document.GetObject(objDoc.ObjectID);
               
                if (obj.Is<IDVDMenu>())
                {
                    IDVDMenu menu = obj.As<IDVDMenu>();
                    if (menu.PageRendererId == null || menu.PageRendererId.IsInvalid())
                        return null;
                    obj = objDoc.Document.GetObject(menu.PageRendererId);
                }
                return obj.ObjectType;
            }
            return null;
        }

        /// <summary>
        /// True only for the exact hint "InsertedNewObject" together with a snapshot that IsTitle
        /// accepts; any other hint, including differently cased text, gives false.
        /// </summary>
        public bool CanOpenWhenAdded(object objData, string Hint)
        {
            bool bCanOpenWhenAdded = (Hint == "InsertedNewObject") && IsTitle(objData as IObjectSnapshot);
            return bCanOpenWhenAdded;

        }

        public bool CanOpenFromContextMenu(object objData, string Hint)
        {
            bool bCanOpen = IsTitle(objData as IObjectSnapshot);
            return bCanOpen;
        }


        #endregion

        public string DataName
        {
            get
            {
                string name = StringTranslator.GetString("Titler.Title");

                return name;
            }
        }

        /// <summary>
        /// Accepts only snapshots whose ObjectType is DVD; null gives false.
        /// </summary>
        static bool IsTitle(IObjectSnapshot clip)
        {

            if (clip == null)
            {
                return false;
            }
            return clip.ObjectType == ObjectType.DVD;
        }



        // ctor
        public TitleEditorModelFactory()
        {
            _NewTitleCommand = new StateModelCommand(
                new ModelCommandExecute(NewTitleCommandExec),
                null, //always enabled
                false);
        }



        public static StateModelCommand NewTitleCommand
        {
            get { return _NewTitleCommand; }
        }

        /// <summary>
        /// Inserts the default title asset: warns and stops if none is found, otherwise takes the
        /// host from the parameter or, failing that, from the desktop's current editor. If neither
        /// is a nested editor host, the data object is built but nothing is inserted.
        /// </summary>
        static void NewTitleCommandExec(object param)
        {

            IDbObject objData = GetDefaultTitle();

            if (objData == null)
            {
                IErrorHandler errorHandler = PublicInterface.Get<IErrorHandler>();
                if (errorHandler != null)
                {
                    errorHandler.ReportWarning(
                        "TitleEditor",
                       StringTranslator.GetString("Title.NoDefaultTitleError"),
                       StringTranslator.GetString("Titler.Title"));
                }
                return;
            }
            List<IDbObject> objDataList = new List<IDbObject>();
            objDataList.Add(objData);


            INestedObjectEditorHost host = null;
            if (param != null && param is INestedObjectEditorHost)
            {
                host = param as INestedObjectEditorHost;
            }
            else
            {
                IDesktop desktop = PublicInterface.Get<IDesktop>();

                if (desktop != null && desktop.CurrentEditor != null)
                {
                    if (desktop.CurrentEditor is INestedObjectEditorHost)
                    {
                        host = desktop.CurrentEditor as INestedObjectEditorHost;
                    }
                }
            }

            // The title travels in drag-and-drop formats, a one-item object list plus an insert
            // hint asking for the default duration, so the host reads it in the same formats used
            // for dragged data.
            DataObject importDataObj = new DataObject();
            const string UseDefaultDurationHint = "UseDefaultDuration";
            importDataObj.SetData(DragDropFormats.DbObjectList, objDataList);
            importDataObj.SetData(DragDropFormats.InsertClipHint, UseDefaultDurationHint);
            if (host != null)
            {
                host.InsertNewObject(importDataObj);
            }
        }

        /// <summary>
        /// Queries the asset database for every id whose DataType equals the title type id, loads
        /// each object, rechecks its asset type, and returns the first whose effect record carries
        /// the fixed UI GUID; returns null when none matches.
        /// </summary>
        static IDbObject GetDefaultTitle()
        {

            IAssetDbQuery assetDbQuery = PublicInterface.Get<IAssetDbQuery>();

            Guid DefaultTitleGuid = new Guid("{44c41490-277e-be61-a36c-790b4e764b5d}");
            uint titleType = AssetDbHelper.GetTypeId(TitleEditorAssetTypes.Title);

            List<uint> list = assetDbQuery.Query("<SELECT FIELD=\"DataType\" CONDITION=\"EQU\">" + titleType + "</SELECT>");
            if (list.Count > 0)
            {
                for (int i = 0; list != null && i < list.Count; i++)
                {
                    IDbObject dbObj = assetDbQuery.GetDbObject(list[i]);
                    if (dbObj != null && dbObj.Record != null && dbObj.Record.AssetType == titleType)
                    {
                        DbFxRecord fxRecord = dbObj.Record as DbFxRecord;
                        if (fxRecord != null && fxRecord.UIGuid == DefaultTitleGuid)
                        {
                            return dbObj;
                        }
                    }
                }
            }
            return null;
        }
    }
}
