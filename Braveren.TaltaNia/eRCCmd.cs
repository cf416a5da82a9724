/*
 * Lists remote control commands with explicit values 0 to 9; RCC_NoCmd is zero.
 */
namespace Braveren.TaltaNia
{
    public enum eRCCmd
    {
        RCC_NoCmd = 0,
        RCC_OK = 1,
        RCC_Left = 2,
        RCC_Right = 3,
        RCC_Up = 4,
        RCC_Down = 5,
        RCC_Next = 6,
        RCC_Prev = 7,
        RCC_Back = 8,
        RCC_MainMenu = 9,
    }
}
