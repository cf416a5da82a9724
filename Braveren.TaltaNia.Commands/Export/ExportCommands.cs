using Braveren.AppFramework;

using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands;
using Braveren.TaltaNia.Commands.Sequence;

namespace Braveren.TaltaNia.Commands.Export
{
    /// <summary>
    /// Command to apply a parameter set, and all of its options, to the selected operators in an ExportCollection.
    /// </summary>
    public interface IExportApplyParameterSetCommand : IExportEditCommand, ICommand
    {
        /// <summary>
        /// The parameter set to apply to the selected operators in the collection.
        /// </summary>
        string ParameterSet { set; }

    } // interface IExportApplyParameterSetCommand

    /// <summary>
    /// Command to apply the specified IOperator to the selected transformers in an ExportCollection.
    /// </summary>
    public interface IExportApplyPresetCommand : IExportEditCommand, ICommand
    {
        /// <summary>
        /// The preset to apply to the selected operators in the collection.
        /// </summary>
        IOperatorPreset Preset { set; }

    } // interface IExportApplyPresetCommand

    /// <summary>
    /// Base interface for ExportCollection operations.
    /// </summary>
    /// <remarks>
    /// This interface supports CLS rules.
    /// </remarks>
    public interface IExportEditCommand : ICommand
    {
        /// <summary>
        /// Assiciate the ExportCollection being edit with this command
        /// </summary>
        /// <returns> true on success, false on failure </returns>
        bool SetExportCollection(ID id);

        /// <summary>
        /// Whether or not the operators were modified by validation.
        /// </summary>
        bool ModifiedByValidation { get; }

    } // interface IExportEditCommand

    /// <summary>
    /// Command to replace missing/invalid interpolation parameters in export.
    /// </summary>
    public interface IExportInterpolationCommand : IExportEditCommand, ICommand
    {
        /// <summary>
        /// The effect duration used with GenericInterpolation actions.
        /// </summary>
        MTime EffectDuration { set; }

        /// <summary>
        /// Actions to use when replacing invalid/missing interpolation parameters in the ExportCollection.
        /// </summary>
        bool SetActions(OperatorInterpolationAction[] actions);

    } // interface IExportInterpolationCommand

    /// <summary>
    /// Command to mark in and mark out the selected operators in an ExportCollection.
    /// </summary>
    public interface IExportSelectMarkInOutCommand : IExportEditCommand, ICommand
    {
        /// <summary>
        /// The IN point to apply to the selected operators in the collection.
        /// </summary>
        MTime MarkIn { set; }

        /// <summary>
        /// The OUT point to apply to the selected operators in the collection.
        /// </summary>
        MTime MarkOut { set; }

    } // interface IExportSelectMarkInOutCommand

    /// <summary>
    /// Command to apply a transformer's group of prameters to the selected operators in an ExportCollection.
    /// </summary>
    public interface IExportSelectTransformerCommand : IExportEditCommand, ICommand
    {
        /// <summary>
        /// The transformer that should be selected.
        /// </summary>
        OperatorId Theme { set; }

        /// <summary>
        /// Whether or not to apply the global transformer parameters to the mix.
        /// </summary>
        bool ApplyGlobalParameters { set; }

    } // interface IExportSelectTransformerCommand

} // namespace Braveren.TaltaNia.Commands.Export
