/*
 * Declares two Cdecl entry points imported from BufferQue.dll, each taking a single boolean
 * argument.
 */
using System.Runtime.InteropServices;

public class BufferQueDll
{
    [DllImport("BufferQue.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetSMT(bool value);

    [DllImport("BufferQue.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetCheckStatus(bool value);
}
