/*
 * Declares one cdecl native import that passes a character array to unmanaged code.
 */
using System.Runtime.InteropServices;

public class CallCppDll
{
    [DllImport("vfng.dll", EntryPoint = "SetFilePath", CallingConvention = CallingConvention.Cdecl)]
    public static extern void SetFilePath(char[] filePathGuid);
}
