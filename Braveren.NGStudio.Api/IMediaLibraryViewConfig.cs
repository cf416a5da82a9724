using Braveren.AppFramework;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// Configuration of the media library views, published by the media browser components.
    /// </summary>
    public interface IMediaLibraryViewConfig : IPublicInterface
    {
        /// <summary>
        /// Shows the image found under the application resource key as thumbnail placeholder for
        /// the given asset types; an unknown key changes nothing.
        /// </summary>
        void SetThumbnailPlaceholderFromAppResources(AssetTypeSet assetTypes, string imageSourceResourceKey);
    }
}
