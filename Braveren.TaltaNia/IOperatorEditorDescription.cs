/*
 * Describes an operator's editor: validity and emptiness flags, the operator and editor IDs, its
 * presets, supported source categories and a list of editor elements, each of which is some
 * IOperatorEditorElement.
 */
using System.Collections.Generic;

namespace Braveren.TaltaNia
{
    public interface IOperatorEditorDescription
    {
        bool IsValid { get; }
        bool IsEmpty { get; }

        OperatorId ID { get; }
        int EditorID { get; }
        string name { get; }
        IList<IOperatorPreset> Presets { get; }
        /// <summary>
        /// Entries can be groups or tool collections that hold their own Elements lists, so this
        /// list is the root of a tree.
        /// </summary>
        IList<IOperatorEditorElement> Elements { get; }
        SourceCategories SupportedSourceCategories { get; }

        CustomEditorType CustomEditor { get; }

        bool IsAutomaticActive { get; }

        bool IsStabilizeActive { get; }
        string CustomModule { get; }
        string Theme { get; }
        string DemoMovie { get; }

        string host { get; }
    }
}
