/*
 * Lists the roles an operator can fill, with Source at zero.
 */
namespace Braveren.TaltaNia
{
    public enum OperatorUsage
    {
        Source,
        Filter,
        Transition,
        Transformer,
        Preset,
        Formatter,
    }
}
