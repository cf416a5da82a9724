/*
 * The values start at 1, so the zero default of this enum matches no member.
 */
namespace Braveren.TaltaNia
{
    public enum RTBGRenderWhilePlay
    {
        BGR_Play_Off = 1, // Off
        BGR_Play_On = 2, // On
        BGR_Play_Auto = 3, // Automatic
    }
}
