// Stand-in for the native media engine, which is outside this code: the extender that publishes
// the engine's services, and starts and shuts down the engine and its asset database.
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace EngineStandIn
{
    public class EngineRegistration : ExtenderRegistration
    {
        private static readonly string[] publish =
        {
            "IAssetTypeRegistry", "IAssetDb", "IAssetDbQuery", "IMediaManager", "IDocumentManager", "IFileMetaDataAccess", "IStringTranslator",
            "IEffectManager", "IArchiverService",
            "IDocumentMgr",     // the desktop's name for the document manager
            "ISystem", "IOperatorManager", "ICache",
            "IOperatorProperty",    // the operators' properties (the media editor waits for them)
            "IObjectToDisplayInfo",
            "ITauLauncher",
            "ITransformerService",
            "ISoundstageService",
            "IExportSettingsManager", "IExportModuleManager",
            "IVoiceOverRecorder",
            "IRuntime", "IGlobalSettings", "IConfiguration", "IContentAnalysisService", "IDVDInfo", "IDebugNGEBase",
            "IImageEncodingService", "IPlayerController", "IPlayeeController", "IProjectImporter", "ISequenceToSnapshot",
            "ICustomFormatterSupport",
        };

        // One engine per process, as the native one: the code keeps its type registry and asset
        // database in statics (DbRecord, AssetDbHelper, DbSubRecord), so a later start of the
        // extender in the same process opens the same ones again.
        private static readonly AssetTypeRegistry _types = new AssetTypeRegistry();
        private static readonly AssetDb _assetDb = new AssetDb();
        private static readonly AssetDbQuery _assetDbQuery = new AssetDbQuery(_assetDb);
        private EngineSystem _system;

        public override Error GetDependencies(out string[] depending, out string[] publishing)
        {
            depending = new[] { "ICommandRegistry" };   // the stand-in's commands join the command registry
            publishing = publish;
            return Error.NoError;
        }

        /// <summary>
        /// The type registry goes first: the records read it when their type is first used.
        /// </summary>
        public override Error Init()
        {
            MTimeFactory.Register();
            _types.Reset();
            PublicInterface.Publish<IAssetTypeRegistry>(_types);
            PublicInterface.Publish<IAssetDb>(_assetDb);
            PublicInterface.Publish<IAssetDbQuery>(_assetDbQuery);
            PublicInterface.Publish<IMediaManager>(new MediaManager());
            PublicInterface.Publish<IDocumentManager>(new DocumentManager());
            PublicInterface.Publish<IFileMetaDataAccess>(new FileMetaDataAccess());
            PublicInterface.Publish<IStringTranslator>(new StringTranslator());
            PublicInterface.Publish<IEffectManager>(new EffectManager());
            PublicInterface.Publish<IArchiverService>(new ArchiverService());
            PublicInterface.Publish<IOperatorManager>(new OperatorManager());
            PublicInterface.Publish<ICache>(new ThumbnailCache());
            PublicInterface.Publish<IObjectToDisplayInfo>(new ObjectToDisplayInfo());
            PublicInterface.Publish<SYTALOR.ITauLauncher>(new TauLauncher());
            PublicInterface.Publish<ITransformerService>(new TransformerService());
            SmartEditCommand.Register();
            AssetDbCommand.Register();
            PublicInterface.Publish<ISoundstageService>(new SoundstageService());
            SetSoundstageVariationCommand.Register();
            PublicInterface.Publish<IExportSettingsManager>(new ExportSettingsManager());
            PublicInterface.Publish<IExportModuleManager>(new ExportModuleManager());
            ExportEditCommand.Register();
            PublicInterface.Publish<IVoiceOverRecorder>(new VoiceOverRecorder());
            PublicInterface.Publish<IRuntime>(new Runtime());
            PublicInterface.Publish<IGlobalSettings>(new GlobalSettings());
            PublicInterface.Publish<IConfiguration>(new Configuration());
            PublicInterface.Publish<IContentAnalysisService>(new ContentAnalysisService());
            PublicInterface.Publish<IDVDInfo>(new DVDInfo());
            PublicInterface.Publish<IDebugNGEBase>(new DebugNGEBase());
            PublicInterface.Publish<IImageEncodingService>(new ImageEncodingService());
            PublicInterface.Publish<IPlayerController>(new PlayerController());
            PublicInterface.Publish<IPlayeeController>(new PlayeeController());
            PublicInterface.Publish<IProjectImporter>(new ProjectImporter());
            PublicInterface.Publish<ISequenceToSnapshot>(new SequenceToSnapshot());
            PublicInterface.Publish<ICustomFormatterSupport>(new CustomFormatter());
            SequenceInsertCommand.Register();
            TitleCommandBase.Register();
            SetTextLayerAlignmentCommand.Register();
            MontageCommand.Register();
            DocumentCommand.Register();
            DVDCommandBase.Register();
            SourceEditCommandBase.Register();
            ClipSceneCommandBase.Register();
            _system = new EngineSystem();
            PublicInterface.Publish<ISystem>(_system);
            _assetDb.StartUp();
            // Nothing else in the program starts the engine: it is started with its extender.
            _system.Start();
            return Error.NoError;
        }

        public override Error ShutDown()
        {
            _system.Shutdown();
            _assetDb.ShutDown();
            return Error.NoError;
        }
    }
}
