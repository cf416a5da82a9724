using System.Windows;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.ClipEditorComponents
{
    public delegate void SetNewIsHiddenEventArgsEventHandler(object sender, SetNewIsHiddenEventArgs e);

    /// <summary>
    /// What the straighten overlay draws to help: a dotted grid, or two movable rulers.
    /// </summary>
    public enum StraightenFrameGridMode
    {
        StraightenFrameGrid,
        StraightenFrameRuler
    }

    /// <summary>
    /// One entry of an effect's preset list: a preset of the effect, or (Preset null) the
    /// Default / NoPreset entry. PresetGroupName groups the list.
    /// </summary>
    public class ExtendedPresetListEntry
    {
        public ExtendedPresetListEntry(string presetName, string presetGroupName, IOperatorPreset preset)
        {
            PresetName = presetName;
            PresetGroupName = presetGroupName;
            Preset = preset;
        }

        public string PresetName { get; private set; }
        public string PresetGroupName { get; private set; }
        public IOperatorPreset Preset { get; private set; }

        public override string ToString()
        {
            return PresetName;
        }
    }

    /// <summary>
    /// The dimensions of the image an image operator's coordinates refer to.
    /// </summary>
    public class FinalGeoDimensions
    {
        public FinalGeoDimensions(Rect bounds)
        {
            Bounds = bounds;
        }

        public Rect Bounds { get; private set; }
    }
}
