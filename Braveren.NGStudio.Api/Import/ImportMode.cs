namespace Braveren.NGStudio.Api.Import
{
    /// <summary>
    /// Definies the vaild panels for the 'Import' service profile
    /// </summary>
    public enum ImportMode
    {
        /// <summary>
        /// Zero is the default value, so an unset ImportMode reads as NotExistent.
        /// </summary>
        NotExistent = 0,    // A device which is not initially or final present, will be handled as if it does not exist
        /// <summary>
        /// Members after NotExistent take the implicit values 1 to 6.
        /// </summary>
        AnalogCapture,
        DVHDVCapture,
        Import,
        DVDBD,
        DigitalCamera,
        StopMotion
    }
}
