using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;

namespace Braveren.AppFramework
{
    /// <summary>
    /// A named group of value properties, which may hold further bags. GetProperty finds a
    /// property by id in the bag or in the bags below it. The values of the whole tree are saved
    /// as XML (XMLValueTree) and read back with XMLMerge, which sets the properties it finds by
    /// id and leaves the others alone. A change of any property below is raised again by the bag.
    /// A bag is a list of its properties: a view can show them as items (the crop's inspector).
    /// </summary>
    [Serializable]
    public class ValuePropertyBag : ValuePropertyBase, IEnumerable
    {
        private const string BagElement = "Bag";
        private const string ValueElement = "Value";
        private const string IdAttribute = "ID";

        private readonly ObservableCollection<ValuePropertyBase> _properties = new ObservableCollection<ValuePropertyBase>();

        public ValuePropertyBag()
            : this(null, null)
        {
        }

        public ValuePropertyBag(string name)
            : this(name, null)
        {
        }

        public ValuePropertyBag(string name, ChangeEventHandler change)
        {
            InitBase(name, null, true, true, false, null, change);
        }

        private bool _isExpanded = true;

        /// <summary>
        /// Whether the inspector shows the bag opened.
        /// </summary>
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                if (_isExpanded != value)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                    OnChange("IsExpanded");
                }
            }
        }

        /// <summary>
        /// Marks a bag whose controls are disabled when its owner is the first entry of the list
        /// it is in.
        /// </summary>
        public bool DisableWhenFirst { get; set; }

        public ObservableCollection<ValuePropertyBase> ValuePropertyList
        {
            get { return _properties; }
        }

        public int Count
        {
            get { return _properties.Count; }
        }

        public bool IsEmpty
        {
            get { return _properties.Count == 0; }
        }

        /// <summary>
        /// The bag's property at the position.
        /// </summary>
        public ValuePropertyBase this[int index]
        {
            get { return _properties[index]; }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return _properties.GetEnumerator();
        }

        /// <summary>
        /// The bag's own properties in order, so that callers can walk a bag with foreach.
        /// </summary>
        public IEnumerator<ValuePropertyBase> GetEnumerator()
        {
            return _properties.GetEnumerator();
        }

        /// <summary>
        /// Whether the user may close the bag in the inspector.
        /// </summary>
        public bool CanCollapse { get; set; }

        /// <summary>
        /// Set by the owner when a property in the bag is in use, to show the bag as active.
        /// </summary>
        public bool HasActiveChildren { get; set; }

        public void RemoveAtProperty(int index)
        {
            RemoveProperty(_properties[index]);
        }

        /// <summary>
        /// Gives the properties of the bag that share a lock id one PropertyLocking, locked.
        /// </summary>
        public void CreateLocks()
        {
            foreach (var group in System.Linq.Enumerable.GroupBy(_properties, property => property.LockID))
            {
                if (group.Key == 0)
                {
                    continue;
                }
                ValuePropertyBase[] locked = System.Linq.Enumerable.ToArray(group);
                PropertyLocking locking = new PropertyLocking(locked);
                foreach (ValuePropertyBase property in locked)
                {
                    property.PropertyLocking = locking;
                }
            }
        }

        /// <summary>
        /// Takes the properties that are no longer visible out of their locks; a lock keeps its
        /// state.
        /// </summary>
        public void UpdateLocks()
        {
            foreach (ValuePropertyBase property in _properties)
            {
                PropertyLocking locking = property.PropertyLocking;
                if (locking != null)
                {
                    locking.LockedProperties = System.Array.FindAll(locking.LockedProperties,
                        locked => locked.Visible && _properties.Contains(locked));
                }
            }
        }

        public void AddProperty(ValuePropertyBase property)
        {
            InsertProperty(_properties.Count, property);
        }

        public void Add(ValuePropertyBase property)
        {
            AddProperty(property);
        }

        public void InsertProperty(int index, ValuePropertyBase property)
        {
            _properties.Insert(index, property);
            property.Parent = this;
            property.ChangeEvent += OnPropertyChange;
        }

        public bool RemoveProperty(ValuePropertyBase property)
        {
            if (!_properties.Remove(property))
            {
                return false;
            }
            property.Parent = null;
            property.ChangeEvent -= OnPropertyChange;
            return true;
        }

        /// <summary>
        /// The property with the id in this bag, else the first one found in the bags below it
        /// (in the order they were added), else null.
        /// </summary>
        public ValuePropertyBase GetProperty(string id)
        {
            foreach (ValuePropertyBase property in _properties)
            {
                if (property.ID == id)
                {
                    return property;
                }
            }
            foreach (ValuePropertyBase property in _properties)
            {
                ValuePropertyBag bag = property as ValuePropertyBag;
                if (bag != null)
                {
                    ValuePropertyBase found = bag.GetProperty(id);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        public T GetProperty<T>(string id) where T : ValuePropertyBase
        {
            return GetProperty(id) as T;
        }

        /// <summary>
        /// The values of the bag and all bags below it as XML.
        /// </summary>
        public string XMLValueTree
        {
            get
            {
                using (StringWriter text = new StringWriter(System.Globalization.CultureInfo.InvariantCulture))
                {
                    using (XmlWriter writer = XmlWriter.Create(text, new XmlWriterSettings { OmitXmlDeclaration = true }))
                    {
                        Write(writer);
                    }
                    return text.ToString();
                }
            }
        }

        /// <summary>
        /// Sets the properties named in the XML (as written by XMLValueTree) to its values.
        /// Properties it does not name keep their values; ids the bag does not have are skipped.
        /// </summary>
        public void XMLMerge(string xml)
        {
            XmlDocument document = new XmlDocument();
            document.LoadXml(xml);
            Merge(document.DocumentElement);
        }

        /// <summary>
        /// Takes over the values of the other bag's properties that this bag has (bags below
        /// merged the same way); with addMissing the properties it lacks are added as they are.
        /// </summary>
        public void Merge(ValuePropertyBag other, bool addMissing)
        {
            if (other == null || other == this)
                return;

            foreach (ValuePropertyBase otherProperty in other._properties.ToArray())
            {
                ValuePropertyBase property = GetProperty(otherProperty.ID);
                if (property == null)
                {
                    if (addMissing)
                        AddProperty(otherProperty);
                    continue;
                }

                ValuePropertyBag bag = property as ValuePropertyBag;
                ValuePropertyBag otherBag = otherProperty as ValuePropertyBag;
                if (bag != null && otherBag != null)
                    bag.Merge(otherBag, addMissing);
                else if (bag == null && otherBag == null)
                    property.TextToValue(otherProperty.ValueToText());
            }
        }

        public override string ValueToText()
        {
            return XMLValueTree;
        }

        public override void TextToValue(string text)
        {
            XMLMerge(text);
        }

        public override void ResetValueToDefault()
        {
            foreach (ValuePropertyBase property in _properties)
            {
                property.ResetValueToDefault();
            }
        }

        private void Write(XmlWriter writer)
        {
            writer.WriteStartElement(BagElement);
            writer.WriteAttributeString(IdAttribute, ID ?? string.Empty);
            foreach (ValuePropertyBase property in _properties)
            {
                ValuePropertyBag bag = property as ValuePropertyBag;
                if (bag != null)
                {
                    bag.Write(writer);
                }
                else
                {
                    writer.WriteStartElement(ValueElement);
                    writer.WriteAttributeString(IdAttribute, property.ID ?? string.Empty);
                    writer.WriteString(property.ValueToText());
                    writer.WriteEndElement();
                }
            }
            writer.WriteEndElement();
        }

        private void Merge(XmlElement element)
        {
            foreach (XmlNode node in element.ChildNodes)
            {
                XmlElement child = node as XmlElement;
                if (child == null)
                {
                    continue;
                }

                string id = child.GetAttribute(IdAttribute);
                ValuePropertyBase property = null;
                foreach (ValuePropertyBase candidate in _properties)
                {
                    if (candidate.ID == id)
                    {
                        property = candidate;
                        break;
                    }
                }
                if (property == null)
                {
                    continue;
                }

                ValuePropertyBag bag = property as ValuePropertyBag;
                if (child.Name == BagElement && bag != null)
                {
                    bag.Merge(child);
                }
                else if (child.Name == ValueElement && bag == null)
                {
                    property.TextToValue(child.InnerText);
                }
            }
        }

        private void OnPropertyChange(ValuePropertyBase sender, string propertyName)
        {
            RaiseChangeEvent(sender, propertyName);
        }
    }

    /// <summary>
    /// A value property kept within a range.
    /// </summary>
    public interface ValuePropertyRange<TValue, TRange>
    {
        TValue Value { get; set; }
        TRange MinRange { get; }
        TRange MaxRange { get; }
    }
}
