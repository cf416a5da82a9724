namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Reflection;
    using System.Runtime.Remoting;
    using System.Runtime.Remoting.Messaging;
    using System.Runtime.Remoting.Proxies;
    using System.Xml;
    using Braveren.AppFramework;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.ElromexTools;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
    using Braveren.TaltaNia.Commands.Sequence;
    using EngineStandIn;
    using MontageEditor;
    using Xunit;

    /// <summary>
    /// The montage editor (part 010): which objects the editor model manager offers it for. The
    /// editor's model and view build WPF elements, which do not load here.
    /// </summary>
    public class MontageEditorTests : IDisposable
    {
        /// <summary>
        /// An engine object as the engine hands it out: it answers the members given by name (getters
        /// as "get_Name", overloads by one name), is the interfaces given, and As of one of those
        /// interfaces gives itself.
        /// </summary>
        private class EngineObject : RealProxy, IRemotingTypeInfo
        {
            private readonly Dictionary<string, Func<object[], object>> _members;
            private readonly Type[] _interfaces;

            private EngineObject(Type[] interfaces, Dictionary<string, Func<object[], object>> members)
                : base(interfaces[0])
            {
                _interfaces = interfaces;
                _members = members;
            }

            public static T Make<T>(Dictionary<string, Func<object[], object>> members, params Type[] more)
            {
                List<Type> interfaces = new List<Type> { typeof(T) };
                interfaces.AddRange(more);
                return (T)new EngineObject(interfaces.ToArray(), members ?? new Dictionary<string, Func<object[], object>>()).GetTransparentProxy();
            }

            public string TypeName { get; set; }

            public bool CanCastTo(Type fromType, object o)
            {
                return Array.Exists(_interfaces, t => fromType.IsAssignableFrom(t));
            }

            public override IMessage Invoke(IMessage msg)
            {
                IMethodCallMessage call = (IMethodCallMessage)msg;
                object result;
                Func<object[], object> member;
                if (call.MethodName == "As")
                {
                    Type asked = ((MethodInfo)call.MethodBase).GetGenericArguments()[0];
                    result = CanCastTo(asked, null) ? GetTransparentProxy() : null;
                }
                else if (_members.TryGetValue(call.MethodName, out member))
                    result = member(call.Args);
                else
                    throw new NotSupportedException(call.MethodName);
                return new ReturnMessage(result, null, 0, call.LogicalCallContext, call);
            }
        }

        private static readonly OperatorId MontageOperator = new OperatorId(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
        private static readonly OperatorId FilterOperator = new OperatorId(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());
        private static readonly OperatorId UnknownOperator = new OperatorId(Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid());

        private readonly IOperatorManager _engineOperators = PublicInterface.Get<IOperatorManager>();
        private readonly IOperatorManager _operators;
        private readonly MontageEditorModelFactory _factory = new MontageEditorModelFactory();

        /// <summary>
        /// The engine's operator manager knows the montage operator by its ID, the filter by its ID,
        /// and an operator that it knows by no ID by its property XML (a root element "Montage").
        /// </summary>
        public MontageEditorTests()
        {
            _operators = EngineObject.Make<IOperatorManager>(new Dictionary<string, Func<object[], object>>
            {
                { "GetOperatorTypeDescription", args =>
                    {
                        XmlDocument xml = args[0] as XmlDocument;
                        OperatorCategory category;
                        if (xml != null)
                            category = xml.DocumentElement.Name == "Montage" ? OperatorCategory.Montage : OperatorCategory.Unknown;
                        else if (args[0].Equals(MontageOperator))
                            category = OperatorCategory.Montage;
                        else if (args[0].Equals(FilterOperator))
                            category = OperatorCategory.Filter;
                        else
                            return null;
                        return EngineObject.Make<IOperatorTypeDescription>(new Dictionary<string, Func<object[], object>> { { "get_Category", a => category } });
                    }
                },
            });
            PublicInterface.Publish(_operators);
        }

        public void Dispose()
        {
            PublicInterface.Revoke(_operators);
            if (_engineOperators != null)
                PublicInterface.Publish(_engineOperators);
        }

        /// <summary>
        /// A clip whose primary input (video) operator is the one given, with that operator's
        /// property XML; further interfaces (IEffect) as given.
        /// </summary>
        private static IObjectSnapshot Clip(OperatorId op, string propertyXml = "<Filter/>", params Type[] more)
        {
            IOperatorProperty property = EngineObject.Make<IOperatorProperty>(new Dictionary<string, Func<object[], object>> { { "get_ID", a => op } });
            List<Type> interfaces = new List<Type> { typeof(IAccessProperty) };
            interfaces.AddRange(more);
            return EngineObject.Make<IObjectSnapshot>(new Dictionary<string, Func<object[], object>>
            {
                { "GetProperty", a => (SourceCategories)a[0] == SourceCategories.Video ? property : null },
                { "GetFullPropertyXML", a =>
                    {
                        XmlDocument doc = new XmlDocument();
                        doc.LoadXml(propertyXml);
                        return doc;
                    }
                },
            }, interfaces.ToArray());
        }

        private static IDocument DocumentWith(IObjectSnapshot clip)
        {
            return EngineObject.Make<IDocument>(new Dictionary<string, Func<object[], object>> { { "GetObject", a => clip } });
        }

        private static readonly ID ClipId = new ObjectIdentifier(1, 1);

        [Fact]
        public void TheEditorModelManagerOffersTheMontageEditorForAMontageClipOnly()
        {
            EditorModelManager manager = new EditorModelManager();
            manager.RegisterEditorModel(_factory);

            Assert.Equal(new IEditorModelFactory[] { _factory }, manager.GetMatchingEditors(new ObjectsInDocument(DocumentWith(Clip(MontageOperator)), ClipId), null));
            Assert.Empty(manager.GetMatchingEditors(new ObjectsInDocument(DocumentWith(Clip(FilterOperator)), ClipId), null));
            Assert.Empty(manager.GetMatchingEditors("holiday.mpg", null));
        }

        [Fact]
        public void AMontageRanksLowerWithAnEffectOrTheEffectsHintAndAMontageHintWinsForAnyObject()
        {
            IDocument montage = DocumentWith(Clip(MontageOperator));
            IDocument montageEffect = DocumentWith(Clip(MontageOperator, "<Filter/>", typeof(IEffect)));

            Assert.Equal(EditorModelRanking.PerfectMatch, _factory.GetRanking(new ObjectsInDocument(montage, ClipId), "effects"));
            Assert.Equal(EditorModelRanking.GoodMatch, _factory.GetRanking(new ObjectsInDocument(montage, ClipId), "Effects"));
            Assert.Equal(EditorModelRanking.GoodMatch, _factory.GetRanking(new ObjectsInDocument(montageEffect, new[] { ClipId }), null));
            Assert.Equal(EditorModelRanking.PerfectMatch, _factory.GetRanking("holiday.mpg", "Open in MONTAGE editor"));
            Assert.Equal(EditorModelRanking.PerfectMatch, _factory.GetRanking(new ObjectsInDocument(DocumentWith(Clip(FilterOperator)), ClipId), "montage"));
        }

        [Fact]
        public void AnOperatorUnknownByItsIdIsLookedUpByItsPropertyXmlAndAnyMissingPieceIsNoMontage()
        {
            Assert.True(_factory.CanOpenFromContextMenu(Clip(UnknownOperator, "<Montage/>"), null));
            Assert.False(_factory.CanOpenFromContextMenu(Clip(UnknownOperator, "<Title/>"), null));
            Assert.False(_factory.CanOpenFromContextMenu(Clip(FilterOperator, "<Montage/>"), null));
            Assert.False(_factory.CanOpenFromContextMenu(EngineObject.Make<IObjectSnapshot>(null), null));
            Assert.False(_factory.CanOpenFromContextMenu(EngineObject.Make<IObjectSnapshot>(new Dictionary<string, Func<object[], object>> { { "GetProperty", a => null } }, typeof(IAccessProperty)), null));
            Assert.False(_factory.CanOpenFromContextMenu("holiday.mpg", null));

            PublicInterface.Revoke(_operators);
            Assert.False(_factory.CanOpenFromContextMenu(Clip(MontageOperator), null));
        }
    }

    /// <summary>
    /// A montage of the library in a movie of the engine stand-in, as the timeline inserts it and
    /// the montage editor (which builds WPF elements, so its commands are run here as it runs
    /// them) fills its inputs and changes its settings.
    /// </summary>
    [Collection("Engine")]
    public class MontageInMovieTests : IDisposable
    {
        private readonly ExtenderHost _host = new ExtenderHost();
        private readonly ICommandSequence _commands;
        private readonly IDocument _movie;
        private readonly ISequence _sequence;

        public MontageInMovieTests()
        {
            _host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine));
            _commands = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Montage", true, null);
            IDocumentManager documents = PublicInterface.Get<IDocumentManager>();
            _movie = documents.GetDocument(documents.NewSequenceDocument(1, new VideoFormat(), new AudioFormat(), "Holiday"));
            _sequence = _movie.GetObject(_movie.RootObjectId).As<ISequence>();
        }

        public void Dispose()
        {
            _host.ShutDown();
        }

        private static uint Type(string name)
        {
            return PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName(name);
        }

        private static T Command<T>() where T : class, ICommand
        {
            return PublicInterface.Get<ICommandRegistry>().CreateCommand<T>();
        }

        private static DbRecord Add(DbRecord record)
        {
            Assert.True(PublicInterface.Get<IAssetDb>().AddRecord(record));
            return record;
        }

        /// <summary>
        /// The library's record of an operator the effect watcher found (AssetWatcherTests), and
        /// the record dropped at the start of the movie, as the timeline inserts library records.
        /// </summary>
        private IBaseClip DropMontage()
        {
            OperatorId op = EngineOperator.All.Single(o => o.Category == OperatorCategory.Montage).ID;
            DbRecord montage = Add(new DbFxRecord(Type("Montage"), op.Engine, op.Operator, op.UI, "Split screen"));
            ISequenceInsertCommand insert = Command<ISequenceInsertCommand>();
            insert.AddInsertInfo(new RecordInsertInfo(montage.Guid, MTime.Unassigned, MTime.Unassigned));
            ((ISequenceEditCommand)insert).SetSequence(_sequence.ObjectId);
            insert.Position = MTime.Zero;
            insert.TrackIndex = 0;
            Assert.True(_commands.Execute(insert));
            return _sequence.GetTrack(0).GetClip(0);
        }

        private bool Run(ICommand command)
        {
            return command.CanDo() && _commands.TryLockContext(command) && _commands.Execute(command);
        }

        [Fact]
        public void ADroppedMontageOpensInTheMontageEditorAndTakesMediaIntoAnInputAndANewSetting()
        {
            IBaseClip montage = DropMontage();
            EditorModelManager manager = new EditorModelManager();
            MontageEditorModelFactory factory = new MontageEditorModelFactory();
            manager.RegisterEditorModel(factory);
            ObjectsInDocument edited = new ObjectsInDocument(_movie, new[] { montage.ObjectId, _sequence.ObjectId, _sequence.GetTrack(0).ObjectId });
            Assert.Equal(new IEditorModelFactory[] { factory }, manager.GetMatchingEditors(edited, null));
            Assert.True(factory.CanOpenFromContextMenu(montage, null));
            Assert.Equal(10.0, _sequence.GetTrack(0).GetDuration(0).Seconds);

            // A video of the library dropped on the first input (SetInput).
            DbFileRecord video = (DbFileRecord)Add(new DbFileRecord(Type("Video"), @"C:\Media\dive.mp4") { Duration = new MTime(30) });
            IMontageSetInputCommand setInput = Command<IMontageSetInputCommand>();
            setInput.InputId = 0;
            setInput.SetInsertInfo(new RecordInsertInfo(video.Guid, MTime.Unassigned, MTime.Unassigned));
            setInput.TargetObjectId = montage.ObjectId;
            Assert.True(Run(setInput));

            IInputList inputs = _movie.GetObject(montage.ObjectId).As<IInputList>();
            IBaseClip input = _movie.GetObject(inputs.GetInput(0)).As<IBaseClip>();
            Assert.Equal(new object[] { "dive.mp4", 30.0, true }, new object[] { input.Name, input.ClipDuration.Seconds, inputs.IsPlaceholderInput(1) });

            // The settings panel's new value of the first setting (SettingsChanged).
            IAccessProperty settings = _movie.GetObject(montage.ObjectId).As<IAccessProperty>();
            int divider = settings.GetProperty(SourceCategories.Video).Parameters[0].ID;
            IEffectInterpolationCommand interpolation = Command<IEffectInterpolationCommand>();
            interpolation.EffectId = montage.ObjectId;
            interpolation.SetActions(new[] { new OperatorInterpolationAction { type = OperatorInterpolationActionType.SetValue, ParameterID = divider,
                key = new Keyframe(new ParameterPoint(new TypedParameterValue<double>(ParameterType.Double, 80.0), MTime.Zero), null, InterpolationTypes.hold, TimeInterpolation.linear) } });
            interpolation.EffectDuration = MTime.Zero;
            Assert.True(_commands.Execute(interpolation));
            Func<double> value = () => ((TypedParameterValue<double>)_movie.GetObject(montage.ObjectId).As<IAccessProperty>().GetProperty(SourceCategories.Video).GetParameter(divider).InterpolatedValue(MTime.Zero)).Value;
            Assert.Equal(80.0, value());

            Assert.True(_commands.Wind(-2));
            Assert.Equal(50.0, value());
            Assert.Equal(ID.InvalidId, _movie.GetObject(montage.ObjectId).As<IInputList>().GetInput(0));
        }

        [Fact]
        public void AnInputTakesOnlyMediaShiftsWithinItAndAMontageKeepsItsInputsThroughAnEditsUndo()
        {
            IBaseClip montage = DropMontage();
            DbFileRecord song = (DbFileRecord)Add(new DbFileRecord(Type("Audio"), @"C:\Media\song.wav") { Duration = new MTime(20) });
            DbRecord filter = Add(new DbFxRecord(Type("Filter"), Guid.NewGuid(), Guid.NewGuid(), Guid.NewGuid(), "Blur"));
            foreach (DbRecord record in new[] { filter, song })
            {
                IMontageSetInputCommand setInput = Command<IMontageSetInputCommand>();
                setInput.InputId = 1;
                setInput.SetInsertInfo(new RecordInsertInfo(record.Guid, MTime.Unassigned, MTime.Unassigned));
                setInput.TargetObjectId = montage.ObjectId;
                Assert.Equal(record == song, Run(setInput));
            }

            foreach (double start in new[] { 25.0, 5.0 })
            {
                IMontageShiftInputCommand shift = Command<IMontageShiftInputCommand>();
                shift.InputId = 1;
                shift.TimeShift = new MTime(start);
                shift.TargetObjectId = montage.ObjectId;
                Assert.Equal(start < 20, Run(shift));
            }
            MTime markIn, duration;
            Assert.True(_movie.GetObject(montage.ObjectId).As<IInputList>().GetInputRange(1, out markIn, out duration));
            Assert.Equal(5.0, markIn.Seconds);

            // Muted, the input gives no sound.
            IMontageMuteAudioInputCommand mute = Command<IMontageMuteAudioInputCommand>();
            mute.InputId = 1;
            mute.Mute = true;
            mute.TargetObjectId = montage.ObjectId;
            Assert.True(Run(mute));
            bool video = false, audio = true;
            Assert.True(_movie.GetObject(montage.ObjectId).As<IAccessProperty>().GetInputs(SourceCategories.Video).GetChannels(1, ref video, ref audio));
            Assert.False(audio);

            // A trim of the montage, taken back, leaves it a montage with its input.
            ISequenceSetTransitionDurationCommand fade = Command<ISequenceSetTransitionDurationCommand>();
            ((ISequenceEditCommand)fade).SetSequence(_sequence.ObjectId);
            fade.Type = TransitionType.FadeIn;
            fade.Duration = new MTime(1);
            Assert.True(_commands.Execute(fade));
            Assert.True(_commands.Wind(-1));
            IInputList inputs = _sequence.GetTrack(0).GetClip(0).As<IInputList>();
            Assert.Equal("song.wav", _movie.GetObject(inputs.GetInput(1)).As<IBaseClip>().Name);
        }

        /// <summary>
        /// A clip of the movie copied as the timeline copies its selection, pasted into a drop zone
        /// of the montage as the timeline's PasteInputToMontage runs the paste (the timeline model
        /// names WPF types, so its steps are taken here).
        /// </summary>
        [Fact]
        public void AClipPastedIntoAMontagesDropZoneFillsThatInputAndUndoEmptiesIt()
        {
            IBaseClip montage = DropMontage();
            DbFileRecord video = (DbFileRecord)Add(new DbFileRecord(Type("Video"), @"C:\Media\dive.mp4") { Duration = new MTime(30) });
            ISequenceInsertCommand insert = Command<ISequenceInsertCommand>();
            insert.AddInsertInfo(new RecordInsertInfo(video.Guid, new MTime(4), new MTime(6)));
            ((ISequenceEditCommand)insert).SetSequence(_sequence.ObjectId);
            insert.Position = new MTime(10);
            insert.TrackIndex = 0;
            Assert.True(_commands.Execute(insert));
            ISequenceSelectCommand select = Command<ISequenceSelectCommand>();
            select.SetSequence(_sequence.ObjectId);
            select.SetRegion(0, 0, new MTime(12), new MTime(12), SelectionType.Exclusive, false);
            Assert.True(_commands.Execute(select));
            IClipboardObject copied = _sequence.Clipboard;

            Func<uint, uint, bool> paste = (clipIndex, dropZone) =>
            {
                IPasteToMontageInputCommand command = Command<IPasteToMontageInputCommand>();
                command.SetSequence(_sequence.ObjectId);
                command.SetEditMode(SequenceEditMode.Smart);
                command.Clipboard = copied;
                command.TrackIndex = 0;
                command.ClipIndex = clipIndex;
                command.DropZoneIndex = dropZone;
                return Run(command);
            };
            Assert.False(paste(1, 1));      // the copied clip is no montage
            Assert.False(paste(0, 2));      // the montage has two inputs
            Assert.True(paste(0, 1));

            IInputList inputs = _movie.GetObject(montage.ObjectId).As<IInputList>();
            MTime markIn, duration;
            Assert.True(inputs.GetInputRange(1, out markIn, out duration));
            Assert.Equal(new object[] { "dive.mp4", 4.0, true }, new object[] { _movie.GetObject(inputs.GetInput(1)).As<IBaseClip>().Name, markIn.Seconds, inputs.IsPlaceholderInput(0) });
            Assert.True(_commands.Wind(-1));
            Assert.True(_movie.GetObject(montage.ObjectId).As<IInputList>().IsPlaceholderInput(1));
        }
    }
}
