using System;

namespace Braveren.NGStudio.ElromexTools
{
    /// <summary>
    /// The buttons of a ViewDlgWindow; Apply is its OK button.
    /// </summary>
    [Flags]
    public enum ViewDlgWindowButtons
    {
        Ok = 1,
        Cancel = 2,
        OkCancel = Ok | Cancel,
        OK = Ok,
        Apply = Ok
    }

    /// <summary>
    /// The button a ViewDlgWindow makes its default; Default leaves the window's own.
    /// </summary>
    public enum ViewDlgWindowDefaultButton
    {
        Default,
        Ok,
        Cancel,
        OkButton = Ok
    }
}
