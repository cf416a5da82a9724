using System.Collections.Generic;


namespace Braveren.TaltaNia
{
    /// <summary>
    /// The specific group inside look editor
    /// </summary>
    /// <remarks>
    /// multiple groups make up the complete look editor.
    /// </remarks>
    public interface ILookDetail
    {
        /// <summary>
        /// ID of this group
        /// </summary>
        int ID { get; }
        /// <summary>
        /// user visible name of the group
        /// </summary>
        string Name { get; }
        /// <summary>
        /// flag indicating whether this group is visible or not
        /// </summary>
        bool IsVisible { get; }
        /// <summary>
        /// flag indicating whether this group is expanded or not
        /// </summary>
        bool IsExpanded { get; }
        /// <summary>
        /// collection of parameters (parameters!! - so operator properties) inside this group.
        /// This could be all four names of a spacial key, or things like text, font substyle and such.
        /// </summary>
        IList<IParameterValue> ParameterValues { get; }
    }


}
