using System;
using System.Linq;

using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Interface for accessing the module manager that allows to re-enumerate available modules (e.g. Plug-ins) from platforms and
    /// operators an ui description.
    /// </summary>
    public interface IExportModuleManager : IPublicInterface
    {
        /// <summary>
        /// Triggered when the plugin requires feature activation.
        /// </summary>
        event EventHandler<FeatureActivationEventArgs> FeatureActivation;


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
        /// Gets the operator properties.
        /// </summary>
        /// <param name="ID">The opertator id.</param>
        /// <returns></returns>
        IOperatorProperty GetOperatorProperties(OperatorId ID);

        /// <summary>
        /// Gets the device access.
        /// </summary>
        /// <returns></returns>
        IExportDeviceAccess GetDeviceAccess();

        /// <summary>
        /// Gets the managerControl object.
        /// Use a <c>Dispose</c> statement to unregister it again.
        /// </summary>
        /// <returns></returns>
        IDeviceManagerControl GetManagerControl();
    }
}
