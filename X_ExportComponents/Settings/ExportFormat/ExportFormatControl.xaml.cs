/*
 * Defines a display item that pairs a transformer name with an operator id and its preset names.
 * Also holds the code-behind of a user control whose constructor only loads its XAML.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat
{
    public class TransformerUIEntity
    {
        string _name;
        Braveren.TaltaNia.OperatorId _operatorId;
        System.Collections.Generic.IList<string> _presets;
        /// <summary>
        /// Keeps the given presets list reference; Presets exposes it only as IEnumerable.
        /// </summary>
        public TransformerUIEntity(string name, Braveren.TaltaNia.OperatorId operatorId, System.Collections.Generic.IList<string> presets)
		{
            _name = name;
            _operatorId = operatorId;
            _presets = presets;
		}

        public System.Collections.Generic.IEnumerable<string> Presets
        {
            get { return _presets; }
        }

        public string Name
        {
            get { return _name; }
        }

        public Braveren.TaltaNia.OperatorId OperatorId
        {
            get { return _operatorId; }
        }

        /// <summary>
        /// Lets list controls show the name. With a null or empty name it falls back to
        /// object.ToString, which returns the full type name.
        /// </summary>
        public override string ToString()
        {
            if (!string.IsNullOrEmpty(_name))
            {
                return _name;
            }
            return base.ToString();
        }
    }
	
    public partial class ExportFormatControl : UserControl
    {
        public static int count = 0;

        #region Create

        public ExportFormatControl()
        {
            InitializeComponent();
        }
        #endregion
    }
}
