// Stand-in for the native media engine, which is outside this code: its commands that edit an
// export collection document (part 004's export command interfaces). Each takes the document's
// state before and after its edit, so that undo and redo put that state back.
using System;
using Braveren.AppFramework;
using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands.Export;

namespace EngineStandIn
{
    [Serializable]
    public abstract class ExportEditCommand : EngineCommand, IExportEditCommand
    {
        private ObjectIdentifier _collection;
        private ExportState _before;
        private ExportState _after;

        public static void Register()
        {
            Register(typeof(ExportSelectTransformerCommand), typeof(ExportApplyPresetCommand), typeof(ExportInterpolationCommand), typeof(ExportSelectMarkInOutCommand));
        }

        /// <summary>
        /// The stand-in does not correct the settings it is given.
        /// </summary>
        public bool ModifiedByValidation { get { return false; } }

        public override CommandContext OperationContext
        {
            get { return Document == null ? CommandContext.Empty : Document.Context; }
        }

        public bool SetExportCollection(ID id)
        {
            _collection = id as ObjectIdentifier;
            return CanDo();
        }

        private ExportCollectionDocument Document
        {
            get
            {
                return _collection == null ? null
                    : PublicInterface.Get<IDocumentManager>().GetDocument(_collection.DocumentId) as ExportCollectionDocument;
            }
        }

        public override bool CanDo()
        {
            return Document != null && Document.GetObject(_collection) is ExportCollection;
        }

        public override void Do()
        {
            ExportCollectionDocument document = Document;
            _before = document.TakeState();
            ExportState state = document.TakeState();
            Success = Edit(state);
            if (Success)
            {
                _after = state;
                document.SetState(state);
            }
        }

        public override void Undo()
        {
            Document.SetState(_before);
        }

        public override void Redo()
        {
            Document.SetState(_after);
        }

        protected abstract bool Edit(ExportState state);
    }

    /// <summary>
    /// The format: its default settings, and no preset yet.
    /// </summary>
    [Serializable]
    public class ExportSelectTransformerCommand : ExportEditCommand, IExportSelectTransformerCommand
    {
        private OperatorId _theme;

        public override Type CommandType { get { return typeof(IExportSelectTransformerCommand); } }
        public OperatorId Theme { set { _theme = value; } }
        public bool ApplyGlobalParameters { set { } }

        protected override bool Edit(ExportState state)
        {
            ExportFormat format = ExportFormats.Find(_theme);
            if (format == null)
                return false;
            state.Transformer = _theme;
            state.PresetId = -1;
            state.Parameters = format.DefaultParameters.Copy();
            return true;
        }
    }

    /// <summary>
    /// A preset of the current format: its values go into the settings.
    /// </summary>
    [Serializable]
    public class ExportApplyPresetCommand : ExportEditCommand, IExportApplyPresetCommand
    {
        private int _presetId = -1;

        public override Type CommandType { get { return typeof(IExportApplyPresetCommand); } }
        public IOperatorPreset Preset { set { _presetId = value == null ? -1 : value.PresetID; } }

        protected override bool Edit(ExportState state)
        {
            ExportFormat format = ExportFormats.Find(state.Transformer);
            if (format == null || state.Parameters == null)
                return false;
            foreach (IOperatorPreset preset in ((IOperatorEditorDescription)format).Presets)
            {
                if (preset.PresetID == _presetId)
                {
                    state.PresetId = _presetId;
                    return state.Parameters.ApplyPreset(preset);
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Values for the settings; the export's settings take one value each.
    /// </summary>
    [Serializable]
    public class ExportInterpolationCommand : ExportEditCommand, IExportInterpolationCommand
    {
        private OperatorInterpolationAction[] _actions;

        public override Type CommandType { get { return typeof(IExportInterpolationCommand); } }
        public MTime EffectDuration { set { } }

        public bool SetActions(OperatorInterpolationAction[] actions)
        {
            _actions = actions;
            return actions != null;
        }

        protected override bool Edit(ExportState state)
        {
            if (state.Parameters == null || _actions == null)
                return false;
            foreach (OperatorInterpolationAction action in _actions)
            {
                ExportParameter parameter = state.Parameters.Find(action.ParameterID);
                if (parameter == null || action.type != OperatorInterpolationActionType.SetConstantValue || !parameter.SetConstantValue(action.key.key.Value))
                    return false;
            }
            return true;
        }
    }

    /// <summary>
    /// The range of the source that is exported.
    /// </summary>
    [Serializable]
    public class ExportSelectMarkInOutCommand : ExportEditCommand, IExportSelectMarkInOutCommand
    {
        private MTime _markIn;
        private MTime _markOut;

        public override Type CommandType { get { return typeof(IExportSelectMarkInOutCommand); } }
        public MTime MarkIn { set { _markIn = value; } }
        public MTime MarkOut { set { _markOut = value; } }

        protected override bool Edit(ExportState state)
        {
            if (_markOut < _markIn)
                return false;
            state.MarkIn = _markIn;
            state.MarkOut = _markOut;
            return true;
        }
    }
}
