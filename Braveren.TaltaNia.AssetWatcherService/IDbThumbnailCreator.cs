using Braveren;
using Braveren.AppFramework;

namespace Braveren.TaltaNia.AssetWatcherService
{
  /// <summary>
  /// An IDbThumbnailCreator objects loops over media files listed in 
  /// the DB, and creates thumbnails as necessary.
  /// </summary>
  public interface IDbThumbnailCreator : IPublicInterface
  {
    /// <summary>
    /// Starts the thumbnail generation process. 
    /// </summary>
    /// <param name="updateIntervalSec">(avg) Interval of time to look at the db for thumbless files.</param>
    void Start(int updateIntervalSec);

    /// <summary>
    /// Suspends the thumbnail generation process. 
    /// </summary>
    void Suspend();

    /// <summary>
    /// Shuts down thumbnail generation process. 
    /// </summary>
    void ShutDown();
  }
}
