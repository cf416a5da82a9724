/*
 * Holds a codec choice for binding: use the first clip's settings, or else a custom codec or the
 * project default, plus a selected video format preset. It round-trips through an XML string with
 * DataContractSerializer. Setting SelectedPresetNumber copies that preset's format into private
 * fields, so the serialized text carries the format itself as well as the index. FromString reads
 * those fields back, rebuilds the preset list for the stored standard, and points the index at the
 * preset whose format matches. Equality and hashing use only the two flags and the preset index.
 */
using System;
using System.Runtime.Serialization;
using System.ComponentModel;
using System.IO;
using Braveren.NGStudio.ElromexTools;
using VideoStandard = Braveren.NGStudio.ElromexTools.VideoStandard;
using Braveren.TaltaNia;

namespace Desktop
{
    #region UseCodecValue

    [DataContract]
    public class UseCodecValue : INotifyPropertyChanged, IEquatable<UseCodecValue>
    {
        /// <summary>
        /// DataContractSerializer skips constructors and field initializers, so this default of
        /// true applies only to objects created in code.
        /// </summary>
        [DataMember]
        private bool _useFirstClipSettings = true;
        /// <remarks>
        /// If _useFirstClipSettings == false, _useCustomCodec determines if the custom codec values where chosen (true), 
        /// or the Project default values (false). This flag has no meaning if _useFirstClipSettings == true.
        /// </remarks>
        [DataMember]
        private bool _useCustomCodec;

        [DataMember]
        private int _selectedPresetNumber;

        /// <summary>
        /// These format fields mirror the selected preset. No public property exposes them; they
        /// exist so FromString can find the same preset again after the list is rebuilt.
        /// </summary>
        [DataMember]
        private uint _pixelX;
        [DataMember]
        private uint _pixelY;
        [DataMember]
        private Double _pixelAspect;
        [DataMember]
        private uint _interlacedType;
        [DataMember]
        private uint _stereoscopicType;
        [DataMember]
        private double _frameLength;
        [DataMember]
        private int _standard;

        public bool UseFirstClipSettings
        {
            get { return _useFirstClipSettings; }
            set
            {
                if (_useFirstClipSettings != value)
                {
                    _useFirstClipSettings = value;
                    OnPropertyChanged("UseFirstClipSettings");
                }
            }
        }

        public bool UseCustomCodec
        {
            get { return _useCustomCodec; }
            set
            {
                if (_useCustomCodec != value)
                {
                    _useCustomCodec = value;
                    OnPropertyChanged("UseCustomCodec");
                }
            }
        }

        public int SelectedPresetNumber
        {
            get { return _selectedPresetNumber; }
            set
            {
                if (_selectedPresetNumber != value)
                {
                    // The format fields are copied only when the index actually changes, before
                    // the notification is raised. The value indexes Presets directly, so a number
                    // outside the list throws.
                    _selectedPresetNumber = value;

                    // pass the presetdata back to the "normal" variables 
                    // so we can re-use them in other places.
                    _pixelX = VideoFormatPresets.Presets[value].VideoSourceInfo.VideoFormat.PixelX.Value;
                    _pixelY = VideoFormatPresets.Presets[value].VideoSourceInfo.VideoFormat.PixelY.Value;
                    _pixelAspect = VideoFormatPresets.Presets[value].VideoSourceInfo.VideoFormat.PixelAspect.Value;
                    _interlacedType = (uint)VideoFormatPresets.Presets[value].VideoSourceInfo.VideoFormat.InterlacedType.Value;
                    _stereoscopicType = (uint)VideoFormatPresets.Presets[value].VideoSourceInfo.VideoFormat.StereoscopicType.Value;
                    _frameLength = VideoFormatPresets.Presets[value].VideoSourceInfo.VideoFormat.FrameLength.Seconds;
                    // The standard is stored as an int so that FromString can cast it back and
                    // rebuild the matching preset list.
                    _standard = (int)VideoFormatPresets.Presets[value].Standard;

                    OnPropertyChanged("SelectedPresetNumber");
                }
            }
        }

        #region INotifyPropertyChanged Components

        public event PropertyChangedEventHandler PropertyChanged;
        private void OnPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
        #region ToString methods

        public override string ToString()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                var serializer = new DataContractSerializer(typeof(UseCodecValue));
                serializer.WriteObject(stream, this);
                // WriteObject leaves the stream positioned at its end, so without this rewind
                // ReadToEnd would return an empty string.
                stream.Seek(0, SeekOrigin.Begin);
                return new StreamReader(stream).ReadToEnd();
            }
        }

        public static UseCodecValue FromString(string serializedInfo)
        {
            using (var stream = new MemoryStream())
            {
                using (var m_Writer = new StreamWriter(stream))
                {
                    // The text must be flushed into the MemoryStream and the stream rewound before
                    // the serializer can read it from the start.
                    m_Writer.Write(serializedInfo);
                    m_Writer.Flush();
                    stream.Seek(0, System.IO.SeekOrigin.Begin);

                    var serializer = new DataContractSerializer(typeof(UseCodecValue));
                    var readValue = (UseCodecValue)serializer.ReadObject(stream);

                    // The list is rebuilt before the search below, so any index found refers to
                    // this refreshed list.
                    VideoFormatPresets.FillVideoFormatPresetList((VideoStandard)readValue._standard);

                    // first, initialize to which preset we are pointing.

                    VideoFormat selectedVF = new VideoFormat();
                    selectedVF.PixelX = readValue._pixelX;
                    selectedVF.PixelY = readValue._pixelY;
                    selectedVF.PixelAspect = readValue._pixelAspect;
                    selectedVF.InterlacedType = (InterlacedType)readValue._interlacedType;
                    selectedVF.StereoscopicType = (StereoscopicType)readValue._stereoscopicType;
                    selectedVF.FrameLength = readValue._frameLength;

                    // The preset is matched by format rather than by the stored index. If the
                    // stored index is 3 but the matching format now sits at 5, the setter is
                    // called with 5.
                    int selectedPresetNumber = VideoFormatPresets.Presets.FindIndex(preset => preset.IsVideoFormat(selectedVF));

                    // With no match, the first preset of the Default standard is chosen. Its
                    // setter call overwrites the stored format fields with that preset's values.
                    if (selectedPresetNumber == -1)
                    {
                        // select the project default
                        readValue.SelectedPresetNumber = VideoFormatPresets.Presets.FindIndex(preset => preset.Standard == VideoStandard.Default);
                    }
                    else
                    {
                        // The setter is used here rather than the field, so the format fields are
                        // reloaded from the preset and a change is raised.
                        if (selectedPresetNumber != readValue._selectedPresetNumber)
                        {
                            readValue.SelectedPresetNumber = selectedPresetNumber;
                        }
                    }

                    return readValue;
                }
            }
        }
        #endregion

        #region IEquatable<UseCodecValue> Members

        public bool Equals(UseCodecValue other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Two values with the same flags and index compare equal even if their stored format
            // fields differ.
            return other._useFirstClipSettings.Equals(_useFirstClipSettings) && other._useCustomCodec.Equals(_useCustomCodec) && other._selectedPresetNumber == _selectedPresetNumber;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The exact type check means an instance of a subclass never equals a UseCodecValue.
            if (obj.GetType() != typeof(UseCodecValue))
            {
                return false;
            }

            return Equals((UseCodecValue)obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplication by 397 wrap on overflow instead of throwing. It
            // hashes the same three fields Equals compares, so equal objects hash alike.
            unchecked
            {
                int result = _useFirstClipSettings.GetHashCode();
                result = (result * 397) ^ _useCustomCodec.GetHashCode();
                result = (result * 397) ^ _selectedPresetNumber;
                return result;
            }
        }
        #endregion
    }
    #endregion
}
