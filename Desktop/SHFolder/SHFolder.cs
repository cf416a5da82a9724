/*
 * P/Invoke declaration of SHGetFolderPath, which writes a folder path into the caller's
 * StringBuilder.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace SHFolder
{
    internal class SHFolder
    {
        [DllImport("shfolder.dll", CharSet = CharSet.Unicode)]
        public static extern int SHGetFolderPath(nint owner, int folder, nint token, int flags, StringBuilder path);

    }
}
