namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Tells whether a licensed feature is enabled; the index is the feature's enum name.
    /// </summary>
    public interface IPixieHelper
    {
        bool this[string name] { get; }
        void RaiseFeaturePropertyChanged(string featureEnumName);
    }
}
