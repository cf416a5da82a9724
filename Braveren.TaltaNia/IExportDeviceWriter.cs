using System;
using System.Collections.Generic;
using System.Linq;
using Braveren.AppFramework;



namespace Braveren.TaltaNia
{
    #region --- IExportDeviceWriter ---
    /// <summary>
    /// Export device interface.
    /// </summary>
    public interface IExportDeviceWriter : IDisposable
    {
        /// <summary>
        /// Occurs when data was updated.
        /// </summary>
        event EventHandler<UpdateEventArgs> Update;

        /// <summary>
        /// Occurs when an error is displayed.
        /// </summary>
        event EventHandler<DisplayErrorEventArgs> DisplayError;

        /// <summary>
        /// Occurs when the export ended.
        /// </summary>
        event EventHandler<ExportEndedEventArgs> ExportEnded;

        /// <summary>
        /// Triggered when the state of this objected changed.
        /// </summary>
        event EventHandler StateChanged;

        /// <summary>
        /// Display name of the writer; GetPath gives the device path, the key used with
        /// NotifyDeviceChanged.
        /// </summary>
        string GetName();
        string GetPath();

        /// <summary>
        /// Ejects the media.
        /// </summary>
        /// <returns>True if any media ejected</returns>
        bool Eject();

        /// <summary>
        /// Mounts this media.
        /// </summary>
        /// <returns>True of the media was mounted successfully</returns>
        bool Load();


        /// <summary>
        /// Writes an image to the media.
        /// </summary>
        /// <param name="imageFile">The image file.</param>
        /// <param name="eject">if set to <c>true</c> the media will be ejected after the burn process completes.</param>
        /// <returns></returns>
        bool WriteImage(string imageFile, bool eject);

        /// <summary>
        /// Writes a folder to the media.
        /// </summary>
        /// <param name="location">The source location.</param>
        /// <param name="discName">The name of disc which will be created.</param>
        /// <param name="eject">if set to <c>true</c> the media will be ejected after the burn process completes.</param>
        /// <returns></returns>
        bool WriteFolder(string location, string discName, bool eject);

        /// <summary>
        /// Writes any data from Multiple locations to the media.
        /// </summary>
        /// <param name="locations">The source locations.</param>
        /// <param name="discName">Name of the disc which will be created.</param>
        /// <param name="eject">if set to <c>true</c> the media will be ejected after the burn process completes.</param>
        /// <returns></returns>
        bool WriteData(IList<string> locations, string discName, bool eject);
      
        /// <summary>
        /// Gets the device id.
        /// </summary>
        /// <returns>Device id</returns>
        long GetId();
                
        /// <summary>
        /// Erase the media.
        /// </summary>
        /// <param name="fastErase">True - use fast erase.</param>
        void EraseMedia(bool fastErase);

        /// <summary>
        /// Checks if media is mounted.
        /// </summary>
        bool IsMediaMounted();

        /// <summary>
        /// Gets the media info.
        /// </summary>
        /// <returns></returns>
        DriveMediaInfo GetMediaInfo();

        /// <summary>
        /// Called to forward a StateChanged event call to <see cref="StateChanged"/>.
        /// </summary>
        void OnStateChanged();

    }
    #endregion
}
