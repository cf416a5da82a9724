using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Entry for one hardware output; when bNone is true the other fields are not used.
    /// </summary>
    public struct RTHWOutputInfo
    {
        public int ID;             // Output physical index
        public bool bNone;         // If true output settings is none
        public string DriverName;  // Driver description
        public string OutputName;  // Output description
    }
}
