/*
 * Declares two Cdecl imports from SmartParse.dll: one takes no arguments and returns bool, the
 * other maps a char to a double.
 */
using System.Runtime.InteropServices;


public class SmartParseDll
{
    [DllImport("SmartParse.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern bool GenSmartInfo();

    [DllImport("SmartParse.dll", CallingConvention = CallingConvention.Cdecl)]
    public static extern double GetVideoInfo(char type);
}
