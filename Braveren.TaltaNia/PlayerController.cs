using System;
using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// Creates players and refreshes all existing ones.
    /// </summary>
    public interface IPlayerController : IPublicInterface
    {
        /// <summary>
        /// Refresh all existing Players. This method will Refresh the video output so that
        /// changes to renderopts or effects are visible. To determine if a refresh is in fact
        /// required call Player.State() and see if Player.State can_Refresh is true.
        /// This method will Refresh all Players (main window, monitor etc.)
        /// </summary>
        void RefreshAll();

        /// <summary>
        /// This method will be called by the engine everytime a player is created
        /// to get the default custom playback info. The process creating the player is then
        /// able to modify the returned object and pass it back to CreatePlayer which can then
        /// use the information to initialize the players.
        /// The object returned is opaque, the UI code should only change the package status in the 
        /// settings version object that it then returns to the engine.
        /// </summary>
        object GetDefaultCustomInfo(IDocument doc);

        /// <summary>
        /// Creates a new player with the specified render options and stylesheet.
        /// </summary>
        IPlayer CreatePlayer(IntPtr hWindow, object NewCustomInfo, IPlayer reusePlayer, object reusePlayerCustomInfo);
        /// <summary>
        /// Same as the overload above, but notifications are routed through the given dispatcher,
        /// for example to marshal them onto the UI thread.
        /// </summary>
        IPlayer CreatePlayer(IntPtr hWindow, object NewCustomInfo, IPlayer reusePlayer, object reusePlayerCustomInfo, IPlayerNotificationDispatcher dispatcher);

    }
    /// <summary>
    /// Delivers player notifications asynchronously, passing two arguments to the delegate.
    /// </summary>
    public interface IPlayerNotificationDispatcher
    {
        void BeginInvoke(Delegate d, object a, object b);
    }
}
