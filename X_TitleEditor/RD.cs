/*
 * Static, writable unsigned values: one named User and four levels numbered 0 (critical error) to
 * 3 (info).
 */
using System;

namespace TitleEditorNS
{
    static class RD
    {
        public static UInt32 User = 0x324;
        public static UInt32 CriticalError =0; 
        public static UInt32 Error= 1; 
        public static UInt32 Warning= 2; 
        public static UInt32 Info = 3;
    }
}
