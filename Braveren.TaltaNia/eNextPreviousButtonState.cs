/*
 * Lists the states of the next and previous buttons; None is zero.
 */
namespace Braveren.TaltaNia
{
    public enum eNextPreviousButtonState
    {
        None,
        Active,
        Inactive
    }
}
