/*
 * Names project file types and extensions and splits project file names, where a project file's
 * extension may have two parts, such as .Movie.axp. IsProjectFileType decides which paths the two
 * splitting helpers treat this way.
 */
using System;

namespace Braveren.NGStudio.Api
{
    public static class ProjectFileTypes
    {
        public static readonly string ProjectBundleAssetName = "MovieProjectBundle";

        public static readonly string SequenceProjectFileType = "CNGSequence";

        public static readonly string DVDProjectFileType = "CDVDProject";

        public static readonly string ProjectExtPrefix = ".Movie";

        public static readonly string DVDFileExtPrefix = ".Disc";

        public static readonly string ProjectExt = ".axp";

        public static readonly string ProjectBundleExt = ".axx";

        public static readonly string MobileAppProjectExt = ".axmp";

        /// <summary>
        /// Built on each read by joining prefix and extension, for example ".Movie.axp".
        /// </summary>
        public static string ProjectFileTypeExtended
        {
            get { return ProjectExtPrefix + ProjectExt; }
        }

        public static string ProjectBundleTypeExtended
        {
            get { return ProjectExtPrefix + ProjectBundleExt; }
        }

        public static string DVDFileTypeExtended
        {
            get { return DVDFileExtPrefix + ProjectExt; }
        }

        public static string DVDBundleFileTypeExtended
        {
            get { return DVDFileExtPrefix + ProjectBundleExt; }
        }

        public static bool IsProjectFileType(string path)
        {
            // Case-insensitive suffix test, so "clip.AXP" matches; a null path throws.
            return path.EndsWith(ProjectBundleExt, StringComparison.InvariantCultureIgnoreCase) ||
                    path.EndsWith(ProjectExt, StringComparison.InvariantCultureIgnoreCase) ||
                    path.EndsWith(MobileAppProjectExt, StringComparison.InvariantCultureIgnoreCase);
        }

        public static string GetProjectExtension(string path)
        {
            if (!IsProjectFileType(path))
            {
                // Other files fall back to the single final extension, such as ".mp4".
                return System.IO.Path.GetExtension(path);
            }

            // For "Trip.Movie.axp", fileNoExt is "Trip.Movie", ext becomes ".Movie", and then
            // ".axp" is appended, giving ".Movie.axp". "Trip.axp" gives just ".axp".
            var fileNoExt = System.IO.Path.GetFileNameWithoutExtension(path);
            var ext = System.IO.Path.GetExtension(fileNoExt);
            var file = System.IO.Path.GetFileName(path);
            ext += System.IO.Path.GetExtension(file);

            return ext;
        }

        public static string GetFileNameWithoutProjectExtension(string path)
        {
            if (!IsProjectFileType(path))
            {
                return System.IO.Path.GetFileNameWithoutExtension(path);
            }

            var file = System.IO.Path.GetFileName(path);
            var ext = GetProjectExtension(file);

            // Strips the combined extension from the end: "Trip.Movie.axp" minus ".Movie.axp"
            // leaves "Trip".
            file = file.Remove(file.Length - ext.Length);

            return file;
        }
    }
}
