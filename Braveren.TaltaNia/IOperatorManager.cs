using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Windows;

using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Specified the operator action to be performed.
    /// </summary>
    public enum OperatorChangedAction
    {
        /// <summary>
        /// An operator was added
        /// </summary>
        Add,
        /// <summary>
        /// An operator was updated (e.g. preset added)
        /// </summary>
        Update,
        /// <summary>
        /// An operator was deleted.
        /// </summary>
        Delete,
        /// <summary>
        /// Complete list of operators was reset.
        /// </summary>
        ResetAll,
    }

    /// <summary>
    /// Explicit values; System is 1 and Content is 2, so a zero value matches neither member.
    /// </summary>
    public enum OperatorLoadingPriority
    {
        System = 1,
        Content = 2
    }

    /// <summary>
    /// None is the default value 0, used when no reason is given.
    /// </summary>
    public enum NotifyReason
    {
        None,
        Mounted,
        Removed,
        Changed,
        Destroy
    }

    /// <summary>
    /// Event handler for the operator manager is updated.
    /// </summary>
    /// <see cref="IOperatorManager.Changed"/>
    /// <param name="sender">The sender.</param>
    /// <param name="action">The action.</param>
    /// <param name="EffectTypeDescription">The effect typ description.</param>
    public delegate void OperatorManagerChangedEventHandler(Object sender, OperatorChangedAction action,  IOperatorTypeDescription EffectTypeDescription);
    
    /// <summary>
    /// Handlers can set bContinue to false through the ref parameter to stop it. With several
    /// subscribers the last assignment wins, because all handlers share the same variable.
    /// </summary>
    public delegate void OperatorManagerPrioGroupInitializedHandler(Object sender, OperatorLoadingPriority prio, List<string> directories, ref bool bContinue);


    /// <summary>
    /// Interface to access a manager that can enumerate U2 and U1 operators and return an effect instance of it.
    /// </summary>
    public interface IOperatorManager : IOperatorBaseManager, IPublicInterface
    {
        /// <summary>
        /// Get the operator property - normalized for group enable/disable and positional correctness - filtered for duplicated coordinates
        /// </summary>
        /// <see cref="OperatorProperty"/>
        /// <param name="xml">The XML document.</param>
        /// <param name="bWritable">true if the property is modifiable else false</param>
        /// <returns>The operator property (otherwise null) </returns>
        IOperatorProperty GetOperatorProperties(XmlDocument xml, bool bWritable);

        /// <summary>
        /// Get an effects updated <see cref="OperatorProperty"/> instance - normalized for group enable/disable and positional correctness - filtered for duplicated coordinates
        /// </summary>
        /// <remarks>This functions updates the inProp with missing elements from it's actual operator manager version</remarks>
        /// <see cref="OperatorProperty"/>
        /// <param name="inProp">A <see cref="IOperatorProperty"/> that needs an update</param>
        /// <returns>The operator property (otherwise null)</returns>
        IOperatorProperty GetUpdatedOperatorProperties(IOperatorProperty inProp);

        /// <summary>
        /// Get an effects updated <see cref="IOperatorProperty.OperatorProperty"/> instance - normalized for group enable/disable and positional correctness - filtered for duplicated coordinates
        /// </summary>
        /// <remarks>This functions updates the inProp with missing elements from it's own defaultProp</remarks>
        /// <see cref="OperatorProperty"/>
        /// <param name="inProp">A <see cref="IOperatorProperty"/> that needs an update</param>
        /// <param name="defaultProp"><see cref="OperatorProperty"/> instance that defines the default value for inProp</param>
        /// <returns>The operator property (otherwise null) </returns>
        IOperatorProperty GetUpdatedOperatorProperties(IOperatorProperty inProp, IOperatorProperty defaultProp);

        /// <summary>
        /// Get the editor description for description loaded from XmlDocument.
        /// </summary>
        /// <param name="xml">The XML document.</param>
        /// <returns>OperatorEditorDescription</returns>
        IOperatorEditorDescription GetOperatorEditorDescription(XmlDocument xml);

        /// <summary>
        /// Get the operator type description for the specified operator.
        /// </summary>
        /// <see cref="OperatorTypeDescription"/>
        /// <param name="xml">The XML document.</param>
        /// <returns>The operator typ description (otherwise null)</returns>
        IOperatorTypeDescription GetOperatorTypeDescription(XmlDocument xml);

        /// <summary>
        /// Gets the operator inputs.
        /// </summary>
        /// <param name="xml">The XML document.</param>
        /// <returns></returns>
        IOperatorInputs GetOperatorInputs(XmlDocument xml);

        /// <summary>
        /// Gets the operator buttons.
        /// </summary>
        /// <param name="xml">The XML document.</param>
        /// <returns>OperatorButtons</returns>
        IOperatorButtons GetOperatorButtons(XmlDocument xml);
    }
}
