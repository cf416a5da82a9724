/*
 * Defines which transport controls a view shows, as combinable bit flags with preset combinations,
 * and the transport model that drives a player: it takes a player, seeks, loops, keeps mark in and
 * out and a range, and asks event handlers for start and end values and for permission to play.
 */
using System;
using System.Linq;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using System.ComponentModel;
using Braveren.TaltaNia;
using Braveren.TaltaNia.Commands;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using System.Windows;

namespace Braveren.NGStudio.Api
{
    /// <summary>
    /// A parameter defining the element to show in the 
    /// transport view.
    /// </summary>
    [Flags]
    public enum TransportElements
    {
        LongJump            = 0x000001,
        ShortJump           = 0x000002,
        Frame10Step         = 0x000004,
        FrameStep           = 0x000008,
        PlayPause           = 0x000010,
        Loop                = 0x000020,
        JogShuttle          = 0x000040,
        MarkInOut           = 0x000080,
        Audio               = 0x000100,
        Trim10Step          = 0x000200,
        TrimStep            = 0x000400,
        DVDSimulation       = 0x000800,
        DVD                 = 0x001000,
        DVDMenu             = 0x002000,
        Stop                = 0x004000,
        TrimPlayPause       = 0x008000,
        ModeSwitcher        = 0x010000,
        DoNotShowSwitcher   = 0x020000,
        ASSET_TC            = 0x040000,     // the asset's time code
        ASSET_DESCRIPTION   = 0x080000,     // the asset's description
        VISIBLE             = 0x100000,     // the transport is shown
        /// <summary>
        /// Each preset is an OR of the single flags above: Essential 0x52 is JogShuttle, PlayPause
        /// and ShortJump; Timeline 0x17B adds LongJump, FrameStep, Loop and Audio; Editor 0x17A is
        /// Timeline without LongJump.
        /// </summary>
        Essential           = 0x52,
        Compact             = 0x12,
        Timeline            = 0x17B,
        TimelineSource      = 0x1FA,
        TimelineTrim        = 0x8600,
        Editor              = 0x17A,
        Fullscreen          = 0x32,
        /// <summary>
        /// DVDFullscreen and DVDInfoPlayer share the value 0x5110 (Stop, DVD, Audio, PlayPause), so
        /// the two cannot be told apart at run time.
        /// </summary>
        DVDFullscreen       = 0x5110,
        InfoPlayer          = 0x173,
        DVDInfoPlayer       = 0x5110,
        DVDTimeline         = 0x387B,
        PlayFlags           = 0x1FC,
        /// <summary>
        /// 0xFFFF covers the bits up to TrimPlayPause only, so ModeSwitcher and every flag above it
        /// is not included.
        /// </summary>
        All                 = 0xFFFF  // all data
    }

    /// <summary>
    /// model for transport control.
    /// </summary>
    public interface ITransportModel : IModel, IPlaybackSwitcherModel
    {
        // Playback control
        void SetPlayer(IPlayer player, bool IsPlayable);
        /// <summary>
        /// This overload also gives the position the new player starts at.
        /// </summary>
        void SetPlayer(IPlayer player, bool isPlayable, MTime initialPos);
        void SetLoop(MTime from, MTime to);

        void Seek(MTime newPos, int seekId, bool bFirstSeek);

        // Player's current operating state
        MTime Position { get; set; }

        ICommand SeekCommand { get; }

        bool IsMarkInOutEnabled { get; }

        bool EnableMarkInOut { set; }

        MTime MarkIn { get; set; }

        MTime MarkOut { get; set; }
        
        MTime Duration { get; }

        bool IsPlayerAtStartPos { get; }

        bool IsPlayerAtEndPos { get; }
        bool IsScrubbing { get; set; }
        bool IsAudioScrubbing { get; set; }
        bool IsPlayable { get; set; }
        bool IsTrimMode { get; set; }
        
        IPlayer Player { get; }

        bool ResumeOnSeek { get; set; }

        int LoopState { get; set; }


        double FrameRate { get; }
        MTime FrameLength { get; }
        VideoFormat VideoFormat { get; set; }

        MTime WantSeekPosition { get; }

        event TransPortGetStartEndEventHandler GetStartEnd;
        event PlayValidationCallback PlayValidation;

        MTime Range_Start { get; set; }
        MTime Range_End { get;set; }

        bool DVDMode { get; }
        bool Has3DContent { get; }

        ExecuteJumpDelegate OnExecuteJump { set; }
    }
    /// <summary>
    /// Handlers receive start, end and the loop flag by reference; with several subscribers, each
    /// one sees the values written by the one before it, and the caller gets the last writes.
    /// </summary>
    public delegate void TransPortGetStartEndEventHandler(ref MTime start, ref MTime end, ref bool IsLoop);

}
