/*
 * Operator tool subclass whose only behavior here is reporting the name "Transparency" through its
 * overridden name property.
 */
using Braveren.TaltaNia;
using Braveren.NGStudio.EditorComponents.Util;

namespace Braveren.NGStudio.EditorComponents
{
    public class OperatorToolTransparency: OperatorToolBase 
    {
        public override string name
        {
            get
            {
                return "Transparency";
            }
        }
    }
}
