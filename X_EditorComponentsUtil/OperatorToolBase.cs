/*
 * Defines a named operator tool base that carries an editor tool description, plus a shadow tool
 * whose name is fixed to "Shadow".
 */
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.Util
{
    public abstract class OperatorToolBase
    {
        public abstract string name { get; }
		private IOperatorEditorToolDescription mTool;
		public IOperatorEditorToolDescription Tool
		{
			get { return mTool; }
			set { mTool = value; }
		}


    }

    public class OperatorToolShadow : OperatorToolBase
    {
        override public string name
        {
            get
            {
                return "Shadow";
            }
        }
    }
}
