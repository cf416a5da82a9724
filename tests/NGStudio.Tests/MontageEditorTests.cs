namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Braveren.AppFramework;
    using Braveren.NGStudio.Api;
    using Braveren.NGStudio.EditorComponents.ClipEditorComponents;
    using Braveren.TaltaNia;
    using Braveren.TaltaNia.AssetDb;
    using EngineStandIn;
    using MontageEditor;
    using Xunit;

    /// <summary>
    /// The montage editor (part 010) on a montage of the library dropped into a movie of the engine
    /// stand-in: the editor model manager offers the editor for it as the timeline asks
    /// (ClipContextMenuModel.CanOpenEditorCore, SequenceModel.GetObjectInDocument). (The editor
    /// model builds WPF elements, which do not load here.)
    /// </summary>
    [Collection("Engine")]
    public class MontageEditorTests : IDisposable
    {
        private readonly ExtenderHost _host = new ExtenderHost();
        private readonly ICommandSequence _commands;
        private readonly IDocument _movie;
        private readonly ISequence _sequence;
        private readonly IBaseClip _montage;

        /// <summary>
        /// The library's record of the montage operator the effect watcher found (AssetWatcherTests),
        /// dropped at the start of a new movie.
        /// </summary>
        public MontageEditorTests()
        {
            _host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine, "Braveren.NGStudio.ElromexTools.EditorModelManager,"));
            MontageEditorRegistration.RegisterModelFactory();
            _commands = PublicInterface.Get<ICommandSequenceManager>().CreateCommandSequence("Montage", true, null);
            OperatorId op = EngineOperator.All.Single(o => o.Category == OperatorCategory.Montage).ID;
            _sequence = MediaEditorMovieTests.Movie(_commands, new DbFxRecord(Type("Montage"), op.Engine, op.Operator, op.UI, "Split screen"));
            _movie = PublicInterface.Get<IDocumentManager>().GetDocument(_sequence.DocumentInstanceId);
            _montage = _sequence.GetTrack(0).GetClip(0);
        }

        public void Dispose()
        {
            TestSetup.ShutDown(_host);
        }

        private static uint Type(string name)
        {
            return PublicInterface.Get<IAssetTypeRegistry>().GetTypeIdByName(name);
        }

        /// <summary>
        /// The objects as the timeline names them to the editor model manager: a clip (and its
        /// effect), the movie, the track.
        /// </summary>
        private ObjectsInDocument Edited(params ID[] objects)
        {
            return new ObjectsInDocument(_movie, objects.Concat(new[] { _sequence.ObjectId, _sequence.GetTrack(0).ObjectId }).ToArray());
        }

        private static IList<IEditorModelFactory> Editors(object edited)
        {
            return PublicInterface.Get<IEditorModelManager>().GetMatchingEditors(edited, null);
        }

        [Fact]
        public void AMontageClipOpensInTheMontageEditorWhichRanksLowerWithAnEffectAndAMontageHintWinsForAnyObject()
        {
            EffectsOperationsHandler effects = MediaEditorMovieTests.Effects(_sequence, _commands, 0);
            Assert.True(effects.Add_Effect(EngineOperator.Filter.ID, 0, true));
            ID effect = effects.Effects[0].ObjectId;
            IEditorModelFactory editor = Assert.IsType<MontageEditorModelFactory>(Assert.Single(Editors(Edited(_montage.ObjectId))));
            Assert.True(editor.CanOpenFromContextMenu(_montage, null));

            Assert.Equal(EditorModelRanking.PerfectMatch, editor.GetRanking(Edited(_montage.ObjectId), "effects"));
            Assert.Equal(EditorModelRanking.GoodMatch, editor.GetRanking(Edited(_montage.ObjectId), "Effects"));
            Assert.Equal(EditorModelRanking.GoodMatch, editor.GetRanking(Edited(_montage.ObjectId, effect), null));

            // The montage's effect, the movie or a file is no montage, unless the hint names it.
            Assert.Empty(Editors(Edited(effect, _montage.ObjectId)));
            Assert.Empty(Editors("holiday.mpg"));
            Assert.False(editor.CanOpenFromContextMenu(_sequence, null) || editor.CanOpenFromContextMenu("holiday.mpg", null));
            Assert.Equal(EditorModelRanking.PerfectMatch, editor.GetRanking(Edited(effect), "montage"));
            Assert.Equal(EditorModelRanking.PerfectMatch, editor.GetRanking("holiday.mpg", "Open in MONTAGE editor"));
        }
    }
}
