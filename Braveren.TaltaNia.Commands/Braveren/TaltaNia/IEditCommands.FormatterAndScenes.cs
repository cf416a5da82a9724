using System;
using Braveren.AppFramework;
using Braveren.TaltaNia.Commands.Sequence;

namespace Braveren.TaltaNia
{
    /// <summary>
    /// How a clip's pan and zoom formatter moves: not at all, from a start to an end frame, or
    /// along keyframes.
    /// </summary>
    public enum FormatterInterpolationMode
    {
        Static,
        KeyframesStartEnd,
        Keyframes
    }

    /// <summary>
    /// The commands on the formatter (pan and zoom) of the clip at ClipIndex of the track at
    /// TrackIndex of the sequence, over an effect of EffectDuration.
    /// </summary>
    public interface IFormatterCommand : ISequenceEditCommand, ICommand
    {
        UInt32 TrackIndex { set; }
        UInt32 ClipIndex { set; }
        MTime EffectDuration { set; }
    }

    /// <summary>
    /// Adds, changes or removes keyframes of the formatter.
    /// </summary>
    public interface IFormatterInterpolationCommand : IFormatterCommand
    {
        void SetActions(OperatorInterpolationAction[] actions);
    }

    /// <summary>
    /// Gives the formatter the settings of its preset of the name.
    /// </summary>
    public interface IFormatterPropertyPresetCommand : IFormatterCommand
    {
        void SetPresetName(string presetName);
    }

    /// <summary>
    /// Acts on parameters of the formatter (e.g. switches their keyframes on or off).
    /// </summary>
    public interface IFormatterPropertyParameterCommand : IFormatterCommand
    {
        void SetAction(OperatorParameterAction action);
        void SetParameterIDs(int[] parameterIds);
    }

    /// <summary>
    /// Sets how the formatter moves.
    /// </summary>
    public interface IFormatterPropertyInterpolationModeCommand : IFormatterCommand
    {
        FormatterInterpolationMode InterpolationMode { set; }
    }

    /// <summary>
    /// Replaces the formatter's settings.
    /// </summary>
    public interface IFormatterPropertySetCommand : IFormatterCommand
    {
        void SetNewProp(IOperatorProperty property);
    }

    /// <summary>
    /// Adds a scene boundary at SceneStart to the source's scene list.
    /// </summary>
    public interface IAddClipSceneCommand : ICommand
    {
        ID SourceId { set; }
        MTime SceneStart { set; }
    }

    /// <summary>
    /// Removes the scene boundaries of the indexes from the source's scene list.
    /// </summary>
    public interface IDeleteClipScenesCommand : ICommand
    {
        ID SourceId { set; }
        void SetSceneIndexes(uint[] sceneIndexes);
    }

    /// <summary>
    /// Hides or shows the scene of the index.
    /// </summary>
    public interface IHideClipSceneCommand : ICommand
    {
        ID SourceId { set; }
        uint SceneIdx { set; }
        bool HideScene { set; }
    }

    /// <summary>
    /// Applies a preset to the adjustments (property overrides) of the source.
    /// </summary>
    public interface IAdjustmentsEffectPropertyPresetCommand : ICommand
    {
        ID SourceId { set; }
    }

    /// <summary>
    /// Gives the source the default corrections of its media type.
    /// </summary>
    public interface IAddDefaultCorrectionsCommand : ICommand
    {
        ID SourceId { set; }
    }
}
