/*
 * Lists parameter value types; Unknown is the zero default.
 */
using System;
using System.Xml.XPath;

namespace Braveren.TaltaNia
{
    [Serializable]
    public enum ParameterType
    {
        Unknown,
        Boolean,
        Byte,
        Int32,
        Double,
        Enumeration,
        String,
        Binary,
    }
}
