/*
 * Two operator tools deriving from OperatorToolBase, each returning its own fixed name, "Rotate"
 * or "Brightness", and adding no state of its own.
 */
using System.Windows.Media.Animation;
using System.Diagnostics.CodeAnalysis;

using Braveren.NGStudio.Api;
using Braveren.NGStudio.ElromexTools;


namespace Braveren.NGStudio.EditorComponents.Util
{
    public class OperatorToolRotate : OperatorToolBase
    {
        public override string name
        {
            get { return "Rotate"; }
        }

        public OperatorToolRotate() { }
    }

    public class OperatorToolBrightness : OperatorToolBase
    {
        public override string name
        {
            get { return "Brightness"; }
        }

        public OperatorToolBrightness() { }
    }
}
