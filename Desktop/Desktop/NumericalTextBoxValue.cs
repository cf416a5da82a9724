/*
 * Holds the value of a numeric text box as a bindable object: free text together with a duration
 * and a frame rate. It is serialized to XML with DataContractSerializer in the same way as the
 * sibling value classes. Duration is exposed as MTime but kept in a double field, and that double
 * is what the data contract writes. New instances start with a duration of 3.0 and a frame rate
 * chosen from the default video standard. FromString falls back to a newly constructed instance
 * when the serializer cannot read the string. Equality and hashing use the duration and frame
 * rate, not Text.
 */
namespace Desktop
{
    using System;

    using Braveren.NGStudio.ElromexTools;
    using VideoStandard = Braveren.NGStudio.ElromexTools.VideoStandard;
    using Braveren.TaltaNia;

    using System.ComponentModel;
    using System.IO;
    using System.Runtime.Serialization;

    [DataContract]
    public class NumericalTextBoxValue :  INotifyPropertyChanged, System.IEquatable<NumericalTextBoxValue>
    {
        [DataMember]
        private string _text;

        [DataMember]
        private double _duration = 3;

        [DataMember]
        private double _frameRate = 25;

        /// <summary>
        /// The constructor overrides the field initializers: the frame rate becomes 30 when the
        /// default video standard is NTSC and 25 for any other standard. Deserialization skips this
        /// constructor, so values returned by FromString come from the XML alone.
        /// </summary>
        public NumericalTextBoxValue()
        {
            Duration = (MTime)3.0;
            if(VideoStandard.Default == VideoStandard.NTSC)
            {
                FrameRate = 30;
            }
            else
            {
                FrameRate = 25;
            }
        }

        public MTime Duration
        {
            get
            {
                return (MTime)_duration;
            }
            set
            {
                // The stored double is converted to MTime before the comparison, so the change
                // test uses MTime's inequality operator rather than a raw double comparison.
                if((MTime)_duration != value)
                {
                    _duration = (double)value;
                    OnPropertyChanged("Duration");
                }
            }
        }

        public double FrameRate
        {
            get
            {
                return _frameRate;
            }
            set
            {
                if(_frameRate != value)
                {
                    _frameRate = value;
                    OnPropertyChanged("FrameRate");
                }
            }
        }

        public string Text
        {
            get
            {
                return _text;
            }
            set
            {
                if(_text != value)
                {
                    _text = value;
                    OnPropertyChanged("Text");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            if(PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        public override string ToString()
        {
            using(var memoryStream = new MemoryStream())
            {
                DataContractSerializer dcs = new DataContractSerializer(typeof(NumericalTextBoxValue));
                dcs.WriteObject(memoryStream, this);
                memoryStream.Seek(0, SeekOrigin.Begin);
                return new StreamReader(memoryStream).ReadToEnd();
            }
        }

        public static NumericalTextBoxValue FromString(string serializedInfo)
        {
            using(var memoryStream = new MemoryStream())
            using(var writer = new StreamWriter(memoryStream))
            {
                writer.Write(serializedInfo);
                writer.Flush();
                // The stream must be rewound after writing so that ReadObject starts at the
                // beginning of the XML.
                memoryStream.Seek(0, SeekOrigin.Begin);

                NumericalTextBoxValue result = null;
                try
                {
                    DataContractSerializer dcs = new DataContractSerializer(typeof(NumericalTextBoxValue));
                    result = (NumericalTextBoxValue)dcs.ReadObject(memoryStream);
                }
                catch(Exception)
                {
                    // Any exception from reading falls back to a default instance. Example: an
                    // empty string leaves the stream empty, ReadObject throws, and the result has
                    // a duration of 3 and a frame rate of 25 or 30.
                    result = new NumericalTextBoxValue();
                }

                return result;
            }
        }

        public bool Equals(NumericalTextBoxValue other)
        {
            if(ReferenceEquals(null, other)) 
                return false;
            if(ReferenceEquals(this, other)) 
                return true;
            // Text is left out, so two values that differ only in their text are equal.
            // GetHashCode below uses the same two fields.
            return other._duration.Equals(_duration) && other._frameRate.Equals(_frameRate);
        }

        public override bool Equals(object obj)
        {

            if(ReferenceEquals(null, obj)) 
                return false;
            if(ReferenceEquals(this, obj)) 
                return true;
            if(obj.GetType() != typeof(NumericalTextBoxValue)) 
                return false;
            return Equals((NumericalTextBoxValue)obj);
        }

        public override int GetHashCode()
        {
            // The 397 multiply-and-xor combines the duration and frame-rate hashes, matching the
            // fields that Equals compares.
            int result = _duration.GetHashCode();
            result = (result * 397) ^ _frameRate.GetHashCode();
            return result;
        }
    }
}
