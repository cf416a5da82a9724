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
    /// for a document. (The export format model names its strings while it initializes, and the
    /// localisation dictionaries are WPF's; the preset format model builds an operator property
    /// bag, which reads WPF's application resources; the views are WPF's.)
    /// </summary>
    [Collection("Engine")]
    public class ExportTests : IDisposable
    {
        private readonly ExtenderHost _host = new ExtenderHost();
        private readonly ExportModel _export = new ExportModel();
        private readonly ITransformerService _exporter;

        public ExportTests()
        {
            _host.Start(TestSetup.ExtendersOf(TestSetup.CommandFramework, TestSetup.Engine));
            _export.Initialize(new MVCInfo());
            _exporter = _export.Exporter;
            _exporter.TargetType = ExporterDefines.FileTargetGuid;
            IDocumentManager documents = PublicInterface.Get<IDocumentManager>();
            _export.Document = documents.GetDocument(documents.NewSmartCollectionDocument(2, "Holiday"));
        }

        public void Dispose()
        {
            TestSetup.ShutDown(_host);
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
        public void AFormatAndAPresetGiveTheExportItsSettings()
        {
            Format("MPEG-4");
            Assert.Equal(720, Setting(ExportParameterIds.Width));

            _export.ExecuteApplyPresetCommand(_exporter.CurrentTransformerPresets.First(p => p.PresetID == 11));
            Assert.Equal(1280, Setting(ExportParameterIds.Width));

            // Another format brings its own settings.
            Format("AVI");
            Assert.Equal(720, Setting(ExportParameterIds.Width));
        }

        [Fact]
        public void ASettingTakesOnlyAValueOfItsType()
        {
            Format("MPEG-4");

            bool success = false;
            _export.ExecuteInterpolationCommand(new[] { ExportUtils.GetInterpolationAction(ExportParameterIds.Stereoscopic, 4) }, false, ref success);
            Assert.True(success);
            Assert.Equal(4, Setting(ExportParameterIds.Stereoscopic));

            // A text for a number, or a setting the format does not have, changes nothing.
            _export.ExecuteInterpolationCommand(new[] { ExportUtils.GetInterpolationAction(ExportParameterIds.Stereoscopic, "side by side") }, true, ref success);
            Assert.False(success);
            _export.ExecuteInterpolationCommand(new[] { ExportUtils.GetInterpolationAction(999, 1) }, true, ref success);
            Assert.False(success);
            Assert.Equal(4, Setting(ExportParameterIds.Stereoscopic));
        }
    }
}
