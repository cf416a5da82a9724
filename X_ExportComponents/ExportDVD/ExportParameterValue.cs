/*
 * Holds a named integer choice for a combo box, shown by its name, while equality and hashing go
 * by the value alone.
 */
namespace Braveren.NGStudio.EditorComponents.Export.ExportDVD
{
    /// <summary>
    /// Class for export combo box parameters
    /// </summary>
    public class ExportParameterValue
    {
        // Data
        private int _value;
        private string _name;

        public ExportParameterValue(string name, int value)
        {
            _name = name;
            _value = value;
        }

        public string Name
        {
            get
            {
                return _name;
            }
        }

        public int Value
        {
            get
            {
                return _value;
            }
        }

        public override bool Equals(object obj)
        {
            if (obj is ExportParameterValue)
            {
                ExportParameterValue rhs = (ExportParameterValue)obj;
                // Items with the same value but different names count as equal, and GetHashCode
                // matches this by hashing only the value.
                return rhs.Value == Value;
            }

            // Null or an object of another type falls back to reference equality, which returns
            // false.
            return base.Equals(obj);
        }

        public override int GetHashCode()
        {
            return Value.GetHashCode();
        }

        public override string ToString()
        {
            // A null or empty name shows the type name from object.ToString instead.
            if (!string.IsNullOrEmpty(Name))
            {
                return Name;
            }

            return base.ToString();
        }
    }
}
