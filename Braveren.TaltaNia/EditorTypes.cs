/*
 * Enumerates the control kinds a parameter editor can show, and whether a custom editor is absent,
 * modal or modeless.
 */
using System;

namespace Braveren.TaltaNia
{
    public enum ControlType
    {
        Unknown = 0,
        Numeric = 1,
        Boolean = 2,
        EnumList = 3,
        EnumDropDown = 4,
        Color = 5,
        String = 6,
        Font = 7,
        Input = 8
    }

    public enum CustomEditorType
    {
        None = 0,
        Modal = 1,
        Modeless = 2
    }
}
