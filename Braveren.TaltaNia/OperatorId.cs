/*
 * Identifies an operator by three GUIDs (engine, operator, UI) in a value type that compares by
 * content and round-trips through a small XML element. The XML property writes an element named by
 * OperatorIdXMLTags with each GUID as an attribute, and the XmlElement constructor reads that
 * shape back. Empty stands in for null, since a struct cannot be null.
 */
using System;
using System.Xml;

namespace Braveren.TaltaNia
{
    [Serializable]
    public struct OperatorId
    {
        private Guid _Engine;
        private Guid _Operator;
        private Guid _UI;

        public OperatorId(Guid Engine, Guid Operator, Guid UI)
        {
            _Engine = Engine;
            _Operator = Operator;
            _UI = UI;
        }

        /// <summary>
        /// A wrong element name or any missing attribute yields all-empty GUIDs instead of an
        /// error; a present but malformed attribute still makes new Guid throw FormatException.
        /// </summary>
        public OperatorId(XmlElement value)
        {
            //check XML's validity
            if ( value.Name          != OperatorIdXMLTags.ID_NodeName   ||
                !value.HasAttribute (OperatorIdXMLTags.ID_EngineGuid)   ||
                !value.HasAttribute (OperatorIdXMLTags.ID_EffectGuid)   ||
                !value.HasAttribute (OperatorIdXMLTags.ID_UIGuid)
               )
            {
                _Engine = Guid.Empty;
                _Operator = Guid.Empty;
                _UI = Guid.Empty;
                return;
            }

            //initialize from XML
            _Engine = new Guid(value.GetAttribute (OperatorIdXMLTags.ID_EngineGuid));
            _Operator = new Guid(value.GetAttribute(OperatorIdXMLTags.ID_EffectGuid));
            _UI = new Guid(value.GetAttribute(OperatorIdXMLTags.ID_UIGuid));
        }

        public Guid Engine
        {
            get { return _Engine; }
        }

        public Guid Operator
        {
            get { return _Operator; }
        }

        public Guid UI
        {
            get { return _UI; }
        }

        #region == API ==
        public override bool Equals(Object obj)
        {
            // Any object that is not an OperatorId, including null, is unequal; otherwise the
            // three GUIDs are compared through the == operator.
            return obj is OperatorId && this == (OperatorId)obj;
        }

        public override int GetHashCode()
        {
            // XOR of the three hashes keeps equal IDs hashing alike.
            return _Engine.GetHashCode() ^ _Operator.GetHashCode() ^ _UI.GetHashCode();
        }

        public static bool operator ==(OperatorId x,
                                       OperatorId y)
        {
            return x._Engine == y._Engine &&
                   x._Operator == y._Operator &&
                   x._UI == y._UI;
        }
        public static bool operator !=(OperatorId x,
                                       OperatorId y)
        {
            return !(x == y);
        }

        #region == Is Empty ==
        //
        //  sometime useful to have a concept of empty rather than
        //  null because it is a struct
        //
        [NonSerialized]
        private static OperatorId _empty = new OperatorId (Guid.Empty, Guid.Empty, Guid.Empty);
        public static OperatorId Empty
        { get { return _empty; } }

        /// <summary>
        /// Also true for default(OperatorId), since all its GUIDs are Guid.Empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return _Engine == Guid.Empty &&
                         _Operator == Guid.Empty &&
                         _UI == Guid.Empty;}
        }
        #endregion
        #region == get/set XML ==
        /// <summary>
        /// Builds a new document on each read, so edits to it leave this ID unchanged; its
        /// DocumentElement can be passed to the XmlElement constructor to get an equal ID back.
        /// </summary>
        public XmlDocument XML
        {
            get {
                //create a new XMLdoc with mapping from ExportOperator Members to XMLRepresentation
                XmlDocument doc = new XmlDocument();
                XmlElement docId = doc.CreateElement(OperatorIdXMLTags.ID_NodeName);
                docId.SetAttribute(OperatorIdXMLTags.ID_EngineGuid, _Engine.ToString());
                docId.SetAttribute(OperatorIdXMLTags.ID_EffectGuid, _Operator.ToString());
                docId.SetAttribute(OperatorIdXMLTags.ID_UIGuid, _UI.ToString());
                doc.AppendChild(docId);
                return doc;
            }
        }
        #endregion
        #endregion
    }
}
