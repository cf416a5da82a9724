using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Both is Upper combined with Lower.
    /// </summary>
    public enum RTStillFieldDisplay
    {
        SFD_Default = 0x00000000,	// Use the system setting
        SFD_Upper	= 0x00000001,	// Display the upper field only
        SFD_Lower	= 0x00000002,	// Display the lower field only
        SFD_Both	= 0x00000003,	// Display both fields
    }
}
