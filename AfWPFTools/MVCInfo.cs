namespace Braveren.AppFramework.WPF
{
    /// <summary>
    /// Handed to Initialize of models and views. It carries nothing yet; callers pass a new one.
    /// </summary>
    public class MVCInfo
    {
    }
}
