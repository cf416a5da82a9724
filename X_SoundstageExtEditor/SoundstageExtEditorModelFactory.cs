/*
 * Gives the editor framework a factory for the external Soundstage editor. The factory ranks
 * incoming data, creates SoundstageExtEditorModel instances and exposes a static command that
 * opens a new-song asset. Ranking accepts a list whose first item is a SoundStageExtUi asset, or
 * an object-in-document reference to a variation whose provider has an external UI. The preferred
 * provider comes from a machine-wide registry value. That provider decides whether the constructor
 * registers the editor's commands, and it also filters which asset the new-song command opens.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Braveren.NGStudio.Api;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;
using Braveren.NGStudio.ElromexTools;

using System.Windows;
using Microsoft.Win32;

namespace Braveren.NGStudio.Editors.SoundstageExtEditor
{
	public class SoundstageExtEditorModelFactory : IEditorModelFactory
	{
		public SoundstageExtEditorModelFactory()
		{
            // The command is created on every construction, whether or not the provider check
            // below passes, so NewExtSongCommand is non-null once any factory exists.
            _NewSongCommand = new StateModelCommand(NewSongCommandExec);
            // Commands are loaded and registered only when the Soundstage service has the provider
            // chosen by GetPreferredExtProvider.
            if (PublicInterface.Get<ISoundstageService>().HasProvider(GetPreferredExtProvider()))
            {
                ResourceDictionary pDictCommands = new ResourceDictionary();
                pDictCommands.Source = new Uri("pack://application:,,,/X_SoundstageExtEditor;component/SoundstageExtEditorCommands.xaml", UriKind.Absolute);

                // Register commands
                CommandRegistry.RegisterCommandList((ViewCommandList)pDictCommands["SoundstageExtEditorViewCommands"]);
                // The static command list is attached to this factory type here and then
                // registered globally on the next call.
                CommandRegistry.AddCommands((ViewCommandList)pDictCommands["SoundstageExtEditorStaticCommands"], typeof(SoundstageExtEditorModelFactory));
                // Registered with the whole application, the keyboard page lists it.
                CommandRegistry.RegisterCommandList((ViewCommandList)pDictCommands["SoundstageExtEditorStaticCommands"]);
            }
		}

        /// <summary>
        /// GetPreferredExtProvider chooses between these two GUIDs; they are compared against
        /// DbFxRecord.EffectGuid when the new-song asset is searched.
        /// </summary>
        private static readonly Guid SmartSoundGuid = new Guid("FD65071A-F7D3-4c33-8BAD-AB1B95DDB7A8");
        private static readonly Guid SampleMGGuid = new Guid("4AE9A93D-C6E8-418a-A804-EB44301F339D");

        public string EditorName
		{
			get { return StringTranslator.GetString("SoundStage.ExtEditor"); }
		}       

        public IEditorModel Create(object objData, string Hint, ICommandSequence ParentCommandSequence)
        {
            SoundstageExtEditorModel model = new SoundstageExtEditorModel();
            // The command sequence is created, with the caller's sequence as its parent, before
            // the data is handed to the model.
            model.CreateCommandSequence("Soundstage external editor command sequence", ParentCommandSequence);
            model.objData = objData;

            return model;
        }

        /// <summary>
        /// Returns PerfectMatch, GoodMatch or MisMatch depending on the shape of objData and on
        /// Hint. Only two input shapes can match: a non-empty IList, or an IObjectsInDocument.
        /// </summary>
        public EditorModelRanking GetRanking(object objData, string Hint)
        {
            Log.Trace(false, "SoundstageExtEditorModelFactory: trying to recognize object");

            // return PerfectMatch if object is SoundstageExtUi

            if (objData is IList && (objData as IList).Count > 0)
            {
                Log.Trace(false, "SoundstageExtEditorModelFactory: object is single IDbObject");

                // Only the first list element is inspected; any further elements do not affect the
                // ranking.
                IDbObject obj = (objData as IList)[0] as IDbObject;
                if (obj != null)
                {
                    if (obj.Record.AssetType == AssetDbHelper.GetTypeId("SoundStageExtUi"))
                    {
                        Log.Trace(false, "SoundstageExtEditorModelFactory: object is recognized: PerfectMatch");
                        return EditorModelRanking.PerfectMatch;
                    }
                    else
                    {
                        Log.Trace(false, "SoundstageExtEditorModelFactory: object is not recognized. AssetType is " + obj.Record.AssetType.ToString());
                    }
                }
                else
                {
                    Log.Trace(false, "SoundstageExtEditorModelFactory: object is not recognized. objData[0] is " + ((objData as IList)[0] == null ? "null" : (objData as IList)[0].GetType().FullName));
                }


            }
            else
            {
                // This branch also receives empty lists, because the outer test requires a count
                // above zero.
                if (objData is IObjectsInDocument)
                {
                    Log.Trace(false, "SoundstageExtEditorModelFactory: object is IObjectsInDocument");
                    IObjectsInDocument pObjsInDoc = (IObjectsInDocument)objData;
                    IObjectSnapshot poObj = pObjsInDoc.Document.GetObject(pObjsInDoc.ObjectID);

                    if (poObj.Is<ISoundstageVariation>())
                    {
                        ISoundstageService srv = PublicInterface.Get<ISoundstageService>();
                        ISoundstageVariation kv = poObj.As<ISoundstageVariation>();

                        // A variation whose provider has no external UI falls through to MisMatch.
                        if (srv.IsExternalUiProvider(kv.ProviderID))
                        {
                            // If the reference carries no effect and Hint is null or lacks
                            // "Effects", the result is PerfectMatch. For example, Hint "Effects"
                            // or a reference that contains an effect gives GoodMatch, so an editor
                            // that ranks higher can handle the effects. Contains is an ordinal,
                            // case-sensitive test, so "effects" does not count.
                            if (!(objData as IObjectsInDocument).ContainsEffect && (Hint == null || !Hint.Contains("Effects")))
                            {
                                Log.Trace(false, "SoundstageExtEditorModelFactory: object is ISoundstageVariation with external UI: PerfectMatch");
                                return EditorModelRanking.PerfectMatch;
                            }
                            else
                            {
                                Log.Trace(false, "SoundstageExtEditorModelFactory: object is ISoundstageVariation with external UI, effects to be edited: GoodMatch");
                                return EditorModelRanking.GoodMatch;
                            }

                        }
                    }

                }
                else
                {
                    Log.Trace(false, "SoundstageExtEditorModelFactory: object is not recognized. objData is IList or has no items");
                }
            }

            // Reached for lists whose first item is not a SoundStageExtUi asset, for non-variation
            // objects, and for any other input type.
            return EditorModelRanking.MisMatch;
        }

        public bool CanOpenWhenAdded(object objData, string Hint)
        {
            // Returns false for every input, so this editor never opens automatically when data is
            // added.
            return false; // no matter what the argument, it is really what we do not want
        }

        public bool CanOpenFromContextMenu(object objData, string Hint)
        {
            // Anything that is not an IQueryInterface, including a list, becomes null here and
            // yields false. This differs from GetRanking, which accepts lists.
            return IsSoundstageExtUi(objData as IQueryInterface);
        }

        public string DataName
        {
            get { return StringTranslator.GetString("SoundStage.ExtUi.Music"); }
        }

        /// <summary>
        /// True only when the object exposes ISoundstageVariation and the service reports its
        /// provider as having an external UI.
        /// </summary>
        private bool IsSoundstageExtUi(IQueryInterface clip)
        {
            if (null == clip)
                return false;

            ISoundstageVariation fx = clip.As<ISoundstageVariation>();
            if (null == fx)
                return false;

            ISoundstageService srv = PublicInterface.Get<ISoundstageService>();

            if (!srv.IsExternalUiProvider(fx.ProviderID))
                return false;

            return true;
        }

        /// <summary>
        /// Static, so all factory instances share one command; each new factory replaces it with a
        /// fresh instance.
        /// </summary>
        private static StateModelCommand _NewSongCommand;
        /// <summary>
        /// A command to create a NewSong effect and edit it.
        /// </summary>
        public static StateModelCommand NewExtSongCommand
        {
            get { return _NewSongCommand; }
        }        

        /// <summary>
        /// Looks up the new-song asset, wraps it in a one-item list and opens it in a nested editor
        /// host. If no asset or no host is found, nothing happens.
        /// </summary>
        private static void NewSongCommandExec(object param)
        {
            IDbObject obj = GetExtSoundstageNewSong();
            if (null == obj)
                return;

            List<IDbObject> objList = new List<IDbObject>();
            objList.Add(obj);
            INestedObjectEditorHost host = null;

            // Choose the host depending on the commandparameter or visibility
            if (param != null && param is INestedObjectEditorHost)
            {
                host = param as INestedObjectEditorHost;
            }
            else if (null != PublicInterface.Get<IDesktop>() && null != PublicInterface.Get<IDesktop>().CurrentEditor && PublicInterface.Get<IDesktop>().CurrentEditor is INestedObjectEditorHost)
            {
                host = PublicInterface.Get<IDesktop>().CurrentEditor as INestedObjectEditorHost;
            }

            if (host != null)
            {
                host.OpenObjectEditor(objList, null);
            }
        }


        private static IDbObject GetExtSoundstageNewSong()
        {
            
            // Selects assets of the SoundStageExtUi type whose name equals "internal operator"; an
            // empty result makes the method return null.
            List<uint> ChildrenAssetIds =
PublicInterface.Get<IAssetDbQuery>().Query("<AND><SELECT FIELD=\"DataType\" CONDITION=\"EQU\">" + AssetDbHelper.GetTypeId("SoundStageExtUi") + "</SELECT><SELECT FIELD=\"Name\" CONDITION=\"EQU\">internal operator</SELECT></AND>");

            if (ChildrenAssetIds.Any())
            {
                if (PublicInterface.Get<IAssetDbQuery>() != null)
                {
                    Guid pref=GetPreferredExtProvider();

                    // Returns the first matching asset whose record is a DbFxRecord with an
                    // EffectGuid equal to the preferred provider; records of other types are
                    // skipped.
                    foreach (uint id in ChildrenAssetIds)
                    {
                        IDbObject poObject = PublicInterface.Get<IAssetDbQuery>().GetDbObject(id);
                        if (poObject.Record is DbFxRecord)
                        {
                            DbFxRecord rec = poObject.Record as DbFxRecord;
                            if (rec.EffectGuid == pref)
                            {
                                return poObject;
                            }
                        }
                    }
                }

            }

            return null;
        }

        private static Guid GetPreferredExtProvider()
        {
            // Registry.GetValue returns null when the key is missing and the default 0 when the
            // value is missing. In both cases, and for non-int values, the result is
            // SmartSoundGuid.
            object oVal = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Braveren\Soundstage2.0", "UseSample", 0);

            // For example, UseSample = 1 as a DWORD gives SampleMGGuid, while UseSample = 0 gives
            // SmartSoundGuid.
            if (oVal != null && (oVal is int) && ((int)oVal != 0))
                return SampleMGGuid;

            return SmartSoundGuid;
        }

    }
}
