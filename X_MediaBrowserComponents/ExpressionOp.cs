namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
    /// <summary>
    /// Operators of a search expression. The parser splits at the operator with the lowest value
    /// first, so Or binds loosest and Not tightest; None marks "no operator found".
    /// </summary>
    public enum ExpressionOp
    {
        None,
        Or,
        And,
        Not
    }
}
