using Braveren.LocalizationTools;

namespace Braveren.NGStudio.EditorComponents.Export.Settings.Stereoscopic
{
    /// <summary>
    /// A stereoscopic (3D) output type: its name, its bit in the codec's mask of offered types and
    /// the value of the stereoscopic parameter that selects it.
    /// </summary>
    public class S3DType
    {
        private static S3DType _default;

        public S3DType(string name, int mask, int value)
        {
            Name = name;
            Mask = mask;
            Value = value;
        }

        /// <summary>
        /// Plain (not stereoscopic) output, always offered.
        /// </summary>
        public static S3DType Default
        {
            get
            {
                return _default ?? (_default = new S3DType(LocalizationHelper.GetString("Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat.S3DType.Default"), 0, 0));
            }
        }

        public string Name { get; private set; }
        public int Mask { get; private set; }
        public int Value { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }
}
