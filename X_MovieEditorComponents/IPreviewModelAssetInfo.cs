/*
 * Internal interface that exposes a single asset type name string.
 */
namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
  internal interface IPreviewModelAssetInfo
  {
    string DBAssetTypeName { get; }
  }
}
