/*
 * Supplies the name "Border" for an operator tool built on OperatorToolBase.
 */
namespace Braveren.NGStudio.EditorComponents.Util
{
    public class OperatorToolBorder : OperatorToolBase
    {
        public override string name
        {
            get { return "Border"; }
        }
    }
}
