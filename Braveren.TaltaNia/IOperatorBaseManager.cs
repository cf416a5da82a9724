using System.Collections.Generic;
using System.Linq;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Base manager of all managers that contain operators (e.g export, enhance, fx)
    /// </summary>
    public interface IOperatorBaseManager
    {
        /// <summary>
        /// Get the operator type description for the specified operator.
        /// </summary>
        /// <see cref="OperatorTypeDescription"/>
        /// <param name="ID">The OperatorID.</param>
        /// <returns>The operator typ description (otherwise null)</returns>
        IOperatorTypeDescription GetOperatorTypeDescription(OperatorId ID);
        /// <summary>
        /// Gets the editor description.
        /// </summary>
        /// <param name="ID">The opertator id.</param>
        /// <returns></returns>
        IOperatorEditorDescription GetEditorDescription(OperatorId ID);
        /// <summary>
        /// Gets the editor description with a specific editor id.
        /// </summary>
        /// <param name="ID">The opertator id</param>
        /// <param name="EditorID">The editor identifier.</param>
        /// <returns>OperatorEditorDescription</returns>
        IOperatorEditorDescription GetEditorDescription(OperatorId ID, int EditorID);
        /// <summary>
        /// Gets the operator properties.
        /// </summary>
        /// <param name="ID">The opertator id</param>
        /// <returns></returns>
        IOperatorProperty GetOperatorProperties(OperatorId ID);
        /// <summary>
        /// Gets the operator properties for a specific preset.
        /// </summary>
        /// <param name="ID">The operator id</param>
        /// <param name="PresetID">The preset identifier.</param>
        /// <returns><see cref="IOperatorProperty"/> instance containting prop content of the preset</returns>
        IOperatorProperty GetOperatorProperties(OperatorId ID, int PresetID);
        /// <summary>
        /// Gets the operator inputs.
        /// </summary>
        /// <param name="ID">The operator id</param>
        /// <returns><see cref="IOperatorInputs"/> instance containting inputs</returns>
        IOperatorInputs GetOperatorInputs(OperatorId ID);
        /// <summary>
        /// Gets the initialization data.
        /// </summary>
        /// <param name="ID">The operator id</param>
        /// <returns>OperatorInitializationData</returns>
        IOperatorInitializationData GetInitializationData(OperatorId ID);
        /// <summary>
        /// Gets the preset.
        /// </summary>
        /// <param name="ID">The operator id</param>
        /// <param name="PresetID">The preset id.</param>
        /// <returns></returns>
        IOperatorPreset GetPreset(OperatorId ID, int PresetID);
        /// <summary>
        /// Determines whether the specified I operator property is preset or default.
        /// </summary>
        /// <param name="iOP">The i operator property.</param>
        /// <returns>the preset id if its a preset, 0 if default, otherwise -1</returns>
        int IsPresetOrDefault(IOperatorProperty iOP);
        /// <summary>
        /// Check if the specified property is preset or default, ignoring some parameter ids.
        /// </summary>
        /// <param name="iOP">The current property to compare.</param>
        /// <param name="IgnoreParameterIds">An array with parameter ids to ignore from check.</param>
        /// <returns>the preset id if its a preset, 0 if default, otherwise -1</returns>
        int IsPresetOrDefault(IOperatorProperty iOP, int[] IgnoreParameterIds);
        /// <summary>
        /// Gets the V1 plugin path.
        /// </summary>
        /// <value>The V1 plugin path.</value>
        string V1PluginPath { get; }
        /// <summary>
        /// Gets the V2 plugin path.
        /// </summary>
        /// <value>The V2 plugin path.</value>
        string V2PluginPath { get; }
        /// <summary>
        /// Gets the system audio path.
        /// </summary>
        /// <value>The system audio path.</value>
        string SystemAudioPath { get; }
        /// <summary>
        /// Gets the VST path.
        /// </summary>
        /// <value>The VST path.</value>
        string VSTPath { get; }
        /// <summary>
        /// Gets the dynamic Fx path.
        /// </summary>
        /// <value>The smart fx path.</value>
        string SmartPath { get; }
        /// <summary>
        /// Gets the content path.
        /// </summary>
        /// <value>The content path.</value>
        string ContentPath { get; }
        /// <summary>
        /// Gets the directories.
        /// </summary>
        /// <value>The directories.</value>
        IList<string> Directories { get; }
        /// <summary>
        /// Initializes the path to look up for operators.
        /// </summary>
        /// <param name="Pathes">The pathes.</param>
        void InitializeDirectories(IList<string> Pathes);
        /// <summary>
        /// Updates the directory.
        /// </summary>
        /// <param name="Path">The Path.</param>
        void UpdateDirectory(string Path);
        /// <summary>
        /// Resets the list of Operators by reading from the platform.
        /// All previously enumerated operators that are not any longer available will be removed
        /// from the list.
        /// </summary>
        /// <remarks>
        /// Do not use if you are using the OperatorManager inside heavy threaded environments like widgets or hover object.
        /// For those use the specific methods to create an UI description or effect description 
        /// </remarks>
        void ReEnumerateOperators();
        /// <summary>
        /// Occurs when a priority group is initialized.
        /// </summary>
        event OperatorManagerPrioGroupInitializedHandler PrioGroupInitialized;

        /// <summary>
        /// Occurs after prio operators were initialized.
        /// </summary>
        event OperatorManagerPrioGroupInitializedHandler PostPrioGroupInitialized;
        /// <summary>
        /// Occurs when operators are added, changed or removed.
        /// </summary>
        event OperatorManagerChangedEventHandler Changed;
        /// <summary>
        /// Determines whether prio group is initialized.
        /// </summary>
        /// <param name="prio">The prio.</param>
        /// <returns>
        /// 	<c>true</c> if [is prio group initialized] [the specified priority]; otherwise, <c>false</c>.
        /// </returns>
        bool IsPrioGroupInitialized(OperatorLoadingPriority prio);
 
    }
}
