namespace Braveren.NGStudio.EditorComponents.Export.Settings.ExportFormat
{
    using Braveren.TaltaNia;

    /// <summary>
    /// UI entity for PreProcessingType combobox.
    /// </summary>
    public class PreProcessingUIEntity
    {
        /// <summary>
        /// PreProessingType
        /// </summary>
        private readonly PreProcessingType _type;

        /// <summary>
        /// Name for entity.
        /// </summary>
        private readonly string _name;

        /// <summary>
        /// Initialize a new instance of the PreProcessingUIEntity class.
        /// </summary>
        /// <param name="type">PreProcessingType.</param>
        /// <param name="name">UI entity name.</param>
        public PreProcessingUIEntity(PreProcessingType type, string name)
        {
            _type = type;
            _name = name;
        }
        /// <summary>
        /// Gets name of the current PreProcessingType.
        /// </summary>
        public string Name
        {
            get { return _name; }
        }

        /// <summary>
        /// Gets current PreProcessingType.
        /// </summary>
        public PreProcessingType PreProcessingType
        {
            get { return _type; }
        }

        /// <summary>
        /// Return entity name.
        /// </summary>
        /// <returns>PreProcessingType name.</returns>
        public override string ToString()
        {
            // Falls back to the type name when no display name was given. The combobox shows
            // ToString when no display member is bound.
            return !string.IsNullOrEmpty(_name) ? _name : base.ToString();
        }
    }
}
