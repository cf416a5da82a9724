/*
 * Base for every editor element: a name, a description and a condition check at a time position.
 */
namespace Braveren.TaltaNia
{
    public interface IOperatorEditorElement
    {
        string name { get; }
        string description { get; }

        ConditionAction CheckConditions(IOperatorProperty iOP, MTime pos, IConditionEnvironment env);
    }
}
