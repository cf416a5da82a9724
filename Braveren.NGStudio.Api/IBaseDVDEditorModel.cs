/*
 * Gives a DVD editor part its project, bucket and bucket ID, plus a write-only menu info setter.
 */
using Braveren.TaltaNia;
namespace Braveren.NGStudio.Api
{
    public interface IBaseDVDEditorModel
    {
        IDVDProject Project { get; }
        IDVDBucket Bucket { get; }
        ID BucketId { get; }
        IDVDMenuInfo DVDMenuInfo { set; }
    }
}
