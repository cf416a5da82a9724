/*
 * Exposes an operator's menu buttons as an XML document, with ButtonCount and per-button accessors
 * that take a uint index.
 */
using System;
using System.Xml;

namespace Braveren.TaltaNia
{
    public interface IOperatorButtons
    {
        XmlDocument XML { get; }
        uint ButtonCount { get; }
        string Name(uint index);
        string ThumbnailId(uint index);
        int Id(uint index);
        eMenuButtonType Type(uint index);
        bool IsDefault(uint index);
        bool IsAutoPlay(uint index);
    }
}
