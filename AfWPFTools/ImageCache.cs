/*
 * Maps file names and URIs to paths in a fixed folder under the user's internet cache folder, and
 * creates or deletes that folder. Callers should call CreateCacheFolder before writing to any
 * returned path.
 */
using System;
using System.IO;

namespace Braveren.AppFramework.WPF
{
    public class ImageCache
    {
        private static string _cacheFolderName;

        static ImageCache()
        {
            _cacheFolderName = Environment.GetFolderPath(Environment.SpecialFolder.InternetCache) + "\\nextgen_imagecache";
        }

        public static string GetCacheFileName(string fileName)
        {
            return _cacheFolderName + "\\" + fileName;
        }

        public static string GetCacheFileName(Uri uri)
        {
            FileInfo fi = new FileInfo(uri.AbsolutePath);
            // The name is the URI's hash code plus the extension of its path; for example a path
            // ending in .png gives "<hash>.png". The query string does not affect the extension.
            return _cacheFolderName + "\\" + uri.GetHashCode().ToString() + fi.Extension;
        }

        public static void CreateCacheFolder()
        {
            // Create cache folders if it does not exist
            DirectoryInfo di = new DirectoryInfo(_cacheFolderName);
            if (!di.Exists)
            {
                di.Create();
            }
        }

        public static void ClearCache()
        {
            DirectoryInfo di = new DirectoryInfo(_cacheFolderName);
            if (di.Exists)
            {
                try
                {
                    // Deletes the folder and all its contents; if deletion fails, for example
                    // because a file is in use, the error is ignored and the folder may remain.
                    di.Delete(true);
                }
                catch (Exception)
                {
                }
            }
        }

    }
}
