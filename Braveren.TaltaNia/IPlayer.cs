using System;
using System.ComponentModel;
using System.Collections.Generic;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// A playback engine instance. It raises PropertyChanged when its observable state changes.
    /// </summary>
    public interface IPlayer : INotifyPropertyChanged
    {
        IPlayee Playee { get; }
        PlayerStates State { get; }

        PlaybackQuality Playback_Quality { get; set; }
        PlaybackDisplayMode Playback_DisplayMode { get; set; }
        HashSet<PlaybackDisplayMode> Playback_AllowedDisplayMode { get; set; }
        int JobID { get; }
        /// <summary>
        /// Position is expected to lie between Start and End.
        /// </summary>
        MTime Position { get; set; }
        MTime Start { get; set; }
        MTime End { get; set; }

        /// <summary>
        /// Specifies how extra trailing silence should be added to the end of the Player's range
        /// </summary>
        MTime FakeOverhang { get; set; }

        // Audio Controls
        float Volume { get; set; }
        bool Mute { get; set; }
        OutputSettings OutputSettings { get; set; }
        /// <summary>
        /// Peaks holds the current audio levels. PeakList holds the levels keyed per source.
        /// </summary>
        float[] Peaks { get; }
        Dictionary<int, float[]> PeakList { get; }

        eSeekMonitor SeekMonitor { get; set; }

        eSimulateMode SimulateMode { get; set; }
        bool ForceCPUDisplay { get; set; }
        /// <summary>
        /// A null value leaves the display quality to the runtime instead of forcing one.
        /// </summary>
        RTDisplayQuality? ForceDisplayQuality { get; set; }
        bool ForceRescaleForPreview { get; set; }

        bool SetPlayee(IPlayee playee);
        bool SetPlayee(IPlayee playee, MTime FirstSeekPos);
        bool SetPlayee(IPlayee playee, bool NoCompile);
        /// <summary>
        /// Binds a new playee. With NoCompile set, the compile step is skipped on binding.
        /// </summary>
        bool SetPlayee(IPlayee playee, MTime InitialPosition, bool NoCompile);
        bool Play();
        /// <summary>
        /// Plays the range from "from" to "to" at the given speed, and optionally loops it.
        /// </summary>
        bool Play(MTime from, MTime to, double speed, bool Loop);
        bool Pause();
        /// <summary>
        /// bAudio selects whether audio is also positioned at the seek target.
        /// </summary>
        bool Seek(MTime pos, bool bAudio);
        bool Seek(MTime pos, bool bAudio, int id, bool bFirstSeek);
        bool Suspend();
        /// <summary>
        /// Suspend(true) also closes the player, while Suspend() keeps it ready to Resume.
        /// </summary>
        bool Suspend(bool Close);
        bool Resume();
        /// <summary>
        /// When forceRecompile is true, the playee is rebuilt even if nothing is marked dirty.
        /// </summary>
        bool Refresh(bool forceRecompile);
        bool Close();
        bool CleanupRenderFiles();

        /// <summary>
        /// Isolates one video node and one audio node for playback. Pass doRefresh as false when
        /// several calls are batched.
        /// </summary>
        bool SetSolo(ID VideoNode, ID AudioNode, SoloContextMode ContextMode, bool doRefresh = true);
        bool SetEdit(ID VideoNode);
        SliceInfo[] GetSliceInfo(MTime Start, MTime End);

        /// <summary>
        /// Opens a modal editor for an operator on a node. The returned property holds the edited
        /// result.
        /// </summary>
        IOperatorProperty EditModal(ID id, OperatorId EffID, IntPtr hMainWnd);
        /// <summary>
        /// Builds operator parameters by analysing the node's content. The callback reports
        /// progress.
        /// </summary>
        IOperatorProperty CreateParametersFromContent(ID id, OperatorId EffID, uint inTpye, IntPtr hMainWnd, PlayerProgressCallback callback);
        
        bool RemoteControl(eRCCmd RCCmd);
        bool RemoteMouseEvent(eRCMEvent RCMEvent, System.Drawing.Point mousePosition, System.Drawing.Point inlayDimension);

        // Real Time Interfaces
        /// <summary>
        /// Opens the specified interface if available.
        /// </summary>
        /// <typeparam name="T">Specifies the interface type to open.</typeparam>
        /// <param name="id">Specifies the ID of the node to open the interface to</param>
        /// <param name="bOpenAsynchronously">Specifies whether to open this interface in an asynchronous manner. Please check guidelines.</param>
        /// <returns></returns>
        T OpenRTInterface<T>(ID id, bool bOpenAsynchronously) where T : IRTInterface;

        /// <summary>
        /// Initiates an asynchronous request to open the specified interface if available.
        /// This method is combined with an EndOpenRTInterface which waits for the asynchronous output. Please see guidelines.
        /// </summary>
        IAsyncResult BeginOpenRTInterface<T>(ID id, AsyncCallback callback, object state, bool bOpenAsynchronously) where T : IRTInterface;
        /// <summary>
        /// Returns the Interface opened by a prior call to BeginOpenRTInterface(). Will block if the Interface has not been opened yet.
        /// </summary>
        T EndOpenRTInterface<T>(IAsyncResult asyncResult) where T : IRTInterface;
        /// <summary>
        /// Cancels a pending BeginOpenRTInterface. Do not call EndOpenRTInterface on the same
        /// result afterwards.
        /// </summary>
        bool CancelOpenRTInterface(IAsyncResult asyncResult);

        /// <summary>
        /// Closes the specified interface. In general it is recommended that using code itself
        /// calls dispose on the specified interface which then will internally call this method.
        /// </summary>
        bool CloseRTInterface(IRTInterface interFace);
        /// <summary>
        /// Returns an already existing open interface of the specified type, if available. Null if no interface of that type is open.
        /// </summary>
        T GetRTInterface<T>() where T : IRTInterface;
        /// <summary>
        /// Reports whether the bound content contains 3D material.
        /// </summary>
        bool Has3DContent();
    }
}
