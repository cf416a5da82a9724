namespace Braveren.NGStudio.EditorComponents.Util
{
    /// <summary>
    /// The size tool of an operator's editor.
    /// </summary>
    public class OperatorToolSize : OperatorToolBase
    {
        public override string name { get { return "Size"; } }
    }
}
