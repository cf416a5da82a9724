/*
 * Holds three editing-style settings as a bindable value: a smart-editing flag, a manual-style
 * flag and a style number. Each setter compares before assigning, so PropertyChanged fires only on
 * a real change. ToString writes the three [DataMember] fields as XML with DataContractSerializer,
 * and FromString reads them back. Equality and the hash code both cover all three fields, so they
 * stay consistent with each other.
 */
namespace Desktop
{
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.Serialization;

    [DataContract]
    public class EditingStyleValue :  INotifyPropertyChanged, System.IEquatable<EditingStyleValue>
    {
        /// <summary>
        /// The initializer turns smart editing on for instances created with new.
        /// DataContractSerializer does not run field initializers when it reads, so a deserialized
        /// instance gets this flag only from the XML.
        /// </summary>
        [DataMember]
        private bool _useSmartEditing = true;

        [DataMember]
        private bool _useManuallySetStyle;

        [DataMember]
        private int _selectedStyleNumber;

        public bool UseSmartEditing
        {
            get
            {
                return _useSmartEditing;
            }
            set
            {
                if(_useSmartEditing != value)
                {
                    _useSmartEditing = value;
                    OnPropertyChanged("UseSmartEditing");
                }
            }
        }

        public bool UseManuallySetStyle
        {
            get
            {
                return _useManuallySetStyle;
            }
            set
            {
                if(_useManuallySetStyle != value)
                {
                    _useManuallySetStyle = value;
                    OnPropertyChanged("UseManuallySetStyle");
                }
            }
        }

        public int SelectedStyleNumber
        {
            get
            {
                return _selectedStyleNumber;
            }
            set
            {
                if(_selectedStyleNumber != value)
                {
                    _selectedStyleNumber = value;
                    OnPropertyChanged("SelectedStyleNumber");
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
                DataContractSerializer dcs = new DataContractSerializer(typeof(EditingStyleValue));
                dcs.WriteObject(memoryStream, this);
                // The stream is rewound after writing; otherwise ReadToEnd would start at the end
                // and return an empty string.
                memoryStream.Seek(0, SeekOrigin.Begin);
                return new StreamReader(memoryStream).ReadToEnd();
            }
        }

        public static EditingStyleValue FromString(string serializedInfo)
        {
            using(var memoryStream = new MemoryStream())
            using(var writer = new StreamWriter(memoryStream))
            {
                writer.Write(serializedInfo);
                // Flush is needed before the rewind so that the whole string is in the stream when
                // ReadObject runs.
                writer.Flush();
                memoryStream.Seek(0, SeekOrigin.Begin);
                DataContractSerializer dcs = new DataContractSerializer(typeof(EditingStyleValue));
                return (EditingStyleValue)dcs.ReadObject(memoryStream);
            }
        }

        public bool Equals(EditingStyleValue other)
        {
            if(ReferenceEquals(null, other)) return false;
            if(ReferenceEquals(this, other)) return true;
            // Any difference in either flag or in the style number makes the two values unequal.
            return other._useSmartEditing.Equals(_useSmartEditing) && other._useManuallySetStyle.Equals(_useManuallySetStyle) && other._selectedStyleNumber == _selectedStyleNumber;
        }

        public override bool Equals(object obj)
        {
            if(ReferenceEquals(null, obj)) return false;
            if(ReferenceEquals(this, obj)) return true;
            // The exact type check keeps derived instances from comparing equal through this
            // overload.
            if(obj.GetType() != typeof(EditingStyleValue)) return false;
            return Equals((EditingStyleValue)obj);
        }

        public override int GetHashCode()
        {
            // The hash mixes the fields with the factor 397 in unchecked arithmetic, using the
            // same fields that Equals compares. Example: smart editing true (hash 1), manual style
            // false (hash 0) and style 2 give 1, then 1*397 ^ 0 = 397, then 397*397 ^ 2 = 157609 ^
            // 2 = 157611.
            int result = _useSmartEditing.GetHashCode();
            result = (result * 397) ^ _useManuallySetStyle.GetHashCode();
            result = (result * 397) ^ _selectedStyleNumber;
            return result;
        }
    }
}
