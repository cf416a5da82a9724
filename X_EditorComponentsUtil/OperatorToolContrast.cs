/*
 * Operator tool whose only addition to OperatorToolBase is the name "Contrast".
 */
using Braveren.TaltaNia;
using Braveren.NGStudio.EditorComponents.Util;

namespace Braveren.NGStudio.EditorComponents.Util
{
    public class OperatorToolContrast : OperatorToolBase
    {
        public override string name { get { return "Contrast"; } }
    }
}
