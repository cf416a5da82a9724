using System.Collections.Generic;
using System.Linq;
using System.Windows;
using Braveren.AppFramework;

namespace Braveren.NGStudio.EditorComponents.Export.Settings
{
    /// <summary>
    /// A value property with named presets, as the export's size and frame rate settings offer
    /// them: a preset has a value, or only a name (a choice the engine resolves). Fixed presets
    /// come from the format; the others are added from the format's presets.
    /// </summary>
    public class ValuePropertyPreset<T>
    {
        public ValuePropertyPreset(string name, bool hasValue, T value, bool isFixed)
        {
            Name = name;
            HasValue = hasValue;
            Value = value;
            IsFixed = isFixed;
        }

        public string Name { get; private set; }
        public bool HasValue { get; private set; }
        public T Value { get; private set; }
        public bool IsFixed { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// A frame size (width x height) within a range, with size presets.
    /// </summary>
    public class ValuePropertySize : ValueProperty<Size>
    {
        private readonly List<ValuePropertyPreset<Size>> _presets = new List<ValuePropertyPreset<Size>>();

        public ValuePropertySize(string id, string name, string hint, bool visible, bool enabled, bool selected)
        {
            ID = id;
            Init(name, hint, new Size(), visible, enabled, selected, null, null);
        }

        public Size MinRange { get; set; }
        public Size MaxRange { get; set; }

        public IList<ValuePropertyPreset<Size>> Presets
        {
            get { return _presets; }
        }

        public void AddPreset(string name, Size size, bool isFixed)
        {
            _presets.Add(new ValuePropertyPreset<Size>(name, true, size, isFixed));
        }

        public void AddPreset(string name, bool isFixed)
        {
            _presets.Add(new ValuePropertyPreset<Size>(name, false, new Size(), isFixed));
        }

        public bool IsPresetExist(Size size)
        {
            return _presets.Any(p => p.HasValue && p.Value == size);
        }
    }

    /// <summary>
    /// A frame rate (frames per second) within a range, with rate presets.
    /// </summary>
    public class ValuePropertyFramerate : ValueProperty<double>
    {
        private readonly List<ValuePropertyPreset<double>> _presets = new List<ValuePropertyPreset<double>>();

        public ValuePropertyFramerate(string id, string name, string hint, bool visible, bool enabled, bool selected)
        {
            ID = id;
            Init(name, hint, 0.0, visible, enabled, selected, null, null);
        }

        public double MinRange { get; set; }
        public double MaxRange { get; set; }

        public IList<ValuePropertyPreset<double>> Presets
        {
            get { return _presets; }
        }

        public void AddPreset(string name, double framerate, bool isFixed)
        {
            _presets.Add(new ValuePropertyPreset<double>(name, true, framerate, isFixed));
        }

        public void AddPreset(string name, bool isFixed)
        {
            _presets.Add(new ValuePropertyPreset<double>(name, false, 0.0, isFixed));
        }

        public bool IsPresetExist(double framerate)
        {
            return _presets.Any(p => p.HasValue && p.Value == framerate);
        }
    }
}
