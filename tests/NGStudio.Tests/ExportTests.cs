namespace NGStudio.Tests
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Braveren.AppFramework;
    using Braveren.AppFramework.WPF;
    using Braveren.NGStudio.EditorComponents.Export;
    using Braveren.NGStudio.EditorComponents.Export.Settings.PresetFormat;
    using Braveren.NGStudio.EditorComponents.Export.Tools;
    using Braveren.NGStudio.ElromexTools;
    using Braveren.TaltaNia;
    using EngineStandIn;
    using Xunit;

    /// <summary>
    /// The export components (part 025): the export model edits the engine's export collection
    /// for a document, and the preset format model takes the format's settings and presets from
    /// it under the licence's rules. (The export format model names its strings while it
    /// initializes, and the localisation dictionaries are WPF's; the views are WPF's.)
    /// </summary>
    [Collection("Engine")]
    public class ExportTests : IDisposable
    {
        private readonly ExportModel _export = new ExportModel();
        private readonly PresetFormatModel _presets = new PresetFormatModel();
        private readonly ITransformerService _exporter;
        private readonly List<string> _changes = new List<string>();

        public ExportTests()
        {
            MTimeFactory.Register();
            Assert.Equal(ExtenderRegistration.Error.NoError, new Registration().Init());
            Assert.Equal(ExtenderRegistration.Error.NoError, new EngineRegistration().Init());
            PixieHandler.Instance.Init();
            PublicInterface.Publish<IPixieHandler>(PixieHandler.Instance);

            _export.AddNestedModel(_presets);
            _export.Initialize(new MVCInfo());
            _presets.PropertyChanged += (sender, e) => _changes.Add(e.PropertyName);
            _exporter = _export.Exporter;
            _exporter.TargetType = ExporterDefines.FileTargetGuid;
            IDocumentManager documents = PublicInterface.Get<IDocumentManager>();
            _export.Document = documents.GetDocument(documents.NewSmartCollectionDocument(2, "Holiday"));
        }

        public void Dispose()
        {
            PublicInterface.Revoke<IPixieHandler>(PixieHandler.Instance);
        }

        private OperatorId Format(string name)
        {
            OperatorId format = _exporter.Transformers.First(t => t.name == name).ID;
            _exporter.CurrentTransformer = format;
            _export.ExecuteSelectTransformerCommand(format);
            return format;
        }

        private int Setting(int id)
        {
            return ((TypedParameterValue<int>)_export.ExportCollection.ParameterSet.GetParameter(id).InterpolatedValue(MTime.Zero)).Value;
        }

        [Fact]
        public void PresetModelTakesTheFormatsSettingsAndTheSizesTheLicenceAllows()
        {
            Format("MPEG-4");

            // Unlicensed, the format's presets above HD (1920 x 1088) are taken out of its list.
            Assert.Equal(new[] { 10, 11, 12 }, _exporter.CurrentTransformerPresets.Select(p => p.PresetID));
            Assert.Same(_export.ExportCollection.ParameterSet, _presets.OperatorProperty);
            Assert.Null(_presets.OperatorPreset);
            Assert.NotNull(_presets.PropertyBag.TheBag);
            Assert.Equal(720, Setting(ExportParameterIds.Width));

            // A preset gives the settings its values, and the model takes it as its preset.
            _export.ExecuteApplyPresetCommand(_exporter.CurrentTransformerPresets.First(p => p.PresetID == 11));
            Assert.Equal(1280, Setting(ExportParameterIds.Width));
            Assert.Equal(11, _presets.OperatorPreset.PresetID);
            Assert.Contains("Preset", _changes);

            // Another format brings its own settings and no preset.
            Format("AVI");
            Assert.Null(_presets.OperatorPreset);
            Assert.Equal(new[] { 1, 2 }, _exporter.CurrentTransformerPresets.Select(p => p.PresetID));
            Assert.Equal(720, Setting(ExportParameterIds.Width));
        }

        [Fact]
        public void ASettingTakesOnlyAValueOfItsTypeThroughThePresetModel()
        {
            Format("MPEG-4");
            _changes.Clear();

            _presets.Interpolation(new[] { ExportUtils.GetInterpolationAction(ExportParameterIds.Stereoscopic, 4) }, false);
            Assert.Equal(4, Setting(ExportParameterIds.Stereoscopic));
            Assert.Contains("PropertyBag", _changes);

            // A text for a number, or a setting the format does not have, changes nothing.
            bool success = true;
            _export.ExecuteInterpolationCommand(new[] { ExportUtils.GetInterpolationAction(ExportParameterIds.Stereoscopic, "side by side") }, true, ref success);
            Assert.False(success);
            _export.ExecuteInterpolationCommand(new[] { ExportUtils.GetInterpolationAction(999, 1) }, true, ref success);
            Assert.False(success);
            Assert.Equal(4, Setting(ExportParameterIds.Stereoscopic));
        }
    }
}
