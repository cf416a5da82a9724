/*
 * Lists two event kinds, move or click; RCM_Move is zero.
 */
namespace Braveren.TaltaNia
{
    public enum eRCMEvent
    {
        RCM_Move,
        RCM_Click
    }
}
