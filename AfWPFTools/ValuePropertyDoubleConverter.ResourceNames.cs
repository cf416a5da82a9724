namespace Braveren.AppFramework.WPF
{
    public partial class ValuePropertyDoubleConverter
    {
        /// <summary>
        /// The name of the mapped value property and the key of the values it maps; they describe
        /// the converter's resource and take no part in the conversion, which Param drives.
        /// </summary>
        public string PropertyName { get; set; }
        public string PropertyValues { get; set; }
    }
}
