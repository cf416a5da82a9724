/*
 * Lists provider states: OK at zero, then init and external UI failures.
 */
namespace Braveren.TaltaNia
{
    public enum SoundstageProviderState
    {
        OK,
        InitFailed,
        ExtUiAppNotValid,
        ExtUiPluginNotValid,
        ExtUiAppCannotStart,
        ExtUiActivationBadData,
        ExtUiActivationFailed
    }
}
