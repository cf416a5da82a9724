/*
 * Holds a combo box selection, an index and its text, as a bindable value whose setters raise
 * PropertyChanged only when the new value differs. ToString and FromString convert it to and from
 * XML with DataContractSerializer, so the string form carries both [DataMember] fields. Equality
 * and hashing use only the index, so two values with the same index but different text compare
 * equal.
 */
namespace Desktop
{
    using System.ComponentModel;
    using System.IO;
    using System.Runtime.Serialization;

    [DataContract]
    public class ComboBoxValue :  INotifyPropertyChanged, System.IEquatable<ComboBoxValue>
    {
        /// <summary>
        /// Backing field for SelectedIndex. The data contract writes the field name, not the
        /// property name, so renaming this field changes the XML that FromString must read.
        /// </summary>
        [DataMember]
        private int _selectedValue;

        [DataMember]
        private string _text;
        
        public int SelectedIndex
        {
            get
            {
                return _selectedValue;
            }
            set
            {
                if(_selectedValue != value)
                {
                    _selectedValue = value;
                    OnPropertyChanged("SelectedIndex");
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
                DataContractSerializer dcs = new DataContractSerializer(typeof(ComboBoxValue));
                dcs.WriteObject(memoryStream, this);
                // WriteObject leaves the stream at its end. Rewinding here lets ReadToEnd return
                // the XML instead of an empty string.
                memoryStream.Seek(0, SeekOrigin.Begin);
                return new StreamReader(memoryStream).ReadToEnd();
            }
        }

        public static ComboBoxValue FromString(string serializedInfo)
        {
            using(var memoryStream = new MemoryStream())
            using(var writer = new StreamWriter(memoryStream))
            {
                writer.Write(serializedInfo);
                // Flush moves the buffered characters into the stream before the rewind. Without
                // it, ReadObject would see an empty or partial stream.
                writer.Flush();
                memoryStream.Seek(0, SeekOrigin.Begin);
                DataContractSerializer dcs = new DataContractSerializer(typeof(ComboBoxValue));
                return (ComboBoxValue)dcs.ReadObject(memoryStream);
            }
        }

        public bool Equals(ComboBoxValue other)
        {
            if(ReferenceEquals(null, other)) return false;
            if(ReferenceEquals(this, other)) return true;
            // Only the index is compared; Text plays no part in equality.
            return other._selectedValue.Equals(_selectedValue);
        }

        public override bool Equals(object obj)
        {
            if(ReferenceEquals(null, obj)) return false;
            if(ReferenceEquals(this, obj)) return true;
            // The exact type check means an instance of a derived class never equals a
            // ComboBoxValue through this overload.
            if(obj.GetType() != typeof(ComboBoxValue)) return false;
            return Equals((ComboBoxValue)obj);
        }

        public override int GetHashCode()
        {
            return _selectedValue.GetHashCode();
        }
    }
}
