/*
 * Turns file system paths into display paths by replacing a known folder prefix with the names the
 * Windows shell shows for that folder. A lazily built shared list maps each lowercased special or
 * known folder path to its shell display path, ordered longest path first. GetDisplayPath scans
 * that list and rewrites the first prefix that matches. The public methods return the rewritten
 * path, a caller default, or just the file name. GetDisplayPathName first checks that the path is
 * rooted and is not only a root.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Windows;
using Braveren.AppFramework.WPF.Shell;
using System.IO;

namespace Braveren.NGStudio.ElromexTools
{
    public static class FilePathHelper
    {
        /// <summary>
        /// Null until SpecialFolders first builds it; nothing here resets it afterwards.
        /// </summary>
        private static List<PathMapping> _specialFolders = null;

        /// <summary>
        /// Pairs a lowercased folder path with its shell display path; CompareTo orders instances
        /// by the lowered path and places any instance after null.
        /// </summary>
        private class PathMapping : IComparable<PathMapping>
        {
            public PathMapping( string path, string displayPath )
            {
                LoweredPath = path;
                DisplayPath = displayPath;
            }

            public int CompareTo( PathMapping other )
            {
                if ( other == null )
                    return 1;
                else
                    return LoweredPath.CompareTo( other.LoweredPath );
            }

            public string LoweredPath;
            public string DisplayPath;
        }

        private static Environment.SpecialFolder[] SPECIAL_FOLDERS_LIST = new Environment.SpecialFolder[]
			{
				Environment.SpecialFolder.CommonMusic,
				Environment.SpecialFolder.CommonPictures,
				Environment.SpecialFolder.CommonVideos,
				Environment.SpecialFolder.CommonDocuments,
				Environment.SpecialFolder.MyMusic,
				Environment.SpecialFolder.MyPictures,
				Environment.SpecialFolder.MyVideos,
				Environment.SpecialFolder.Personal,
				Environment.SpecialFolder.LocalApplicationData,
				Environment.SpecialFolder.CommonPrograms,
				Environment.SpecialFolder.CommonTemplates,
				Environment.SpecialFolder.CommonDesktopDirectory,
				Environment.SpecialFolder.DesktopDirectory,
				Environment.SpecialFolder.Desktop,
				Environment.SpecialFolder.UserProfile
			};

        /// <summary>
        /// Known folder identifiers resolved through ShellAPI.GetKnownFolderPath; they are added
        /// after the special folders and the profile parent.
        /// </summary>
        private static Guid[] KNOWN_FOLDERS_LIST = new Guid[]
			{
				new Guid( "859EAD94-2E85-48AD-A71A-0969CB56A6CD" ),
				new Guid( "C4900540-2379-4C75-844B-64E6FAF8716B" ),
				new Guid( "B250C668-F57D-4EE1-A63C-290EE7D1AA1F" ),
				new Guid( "E555AB60-153B-4D17-9F04-A5FE99FC15EC" ),
				new Guid( "48DAF80B-E6CF-4F4E-B800-0E69D84EE384" ),
				new Guid( "3D644C9B-1FB8-4f30-9B45-F670235F79C0" ),
				new Guid( "A990AE9F-A03B-4E80-94BC-9912D7504104" ),
				new Guid( "69D2CF90-FC33-4FB7-9A0C-EBB0F0FCB43C" ),
				new Guid( "2C36C0AA-5812-4b87-BFD0-4CD0DFB19B39" ),
				new Guid( "2112AB0A-C86A-4FFE-A368-0DE96E47012E" ),
				new Guid( "1B3EA5DC-B587-4786-B4EF-BD1DC332AEAE" ),
				new Guid( "374DE290-123F-4565-9164-39C4925E467B" ),
				new Guid( "7B0DB17D-9CD2-4A93-9733-46CC89022E7C" ),
				new Guid( "491E922F-5643-4AF4-A7EB-4E7A138D8174" )
			};

        //returns file path with original shell folder names instead of user redirected ones
        private static string GetPathMapping( string path )
        {
            if ( string.IsNullOrEmpty( path ) ) return null;

            // The loop walks from the full path up to this root, asks the shell for each
            // component's display name, and prepends it. Example: for C:\A\B it queries C:\A\B and
            // gets B', then C:\A and gets A' to form A'\B', then stops at C:\ and returns
            // C:\A'\B'.
            string root = Path.GetPathRoot( path );
            string displayPath = string.Empty;

            ShellAPI.SHFILEINFO shFileInfo = new ShellAPI.SHFILEINFO();

            // The loop stops when GetDirectoryName has stripped the path down to exactly the root
            // string taken above.
            while ( path != root )
            {
                ShellAPI.SHGetFileInfo( path, 0, ref shFileInfo, Marshal.SizeOf( shFileInfo ), ShellAPI.SHGFI.SHGFI_DISPLAYNAME );
                displayPath = Path.Combine( shFileInfo.szDisplayName, displayPath );
                path = Path.GetDirectoryName( path );
            }

            displayPath = Path.Combine( root, displayPath ); //add the drive letter back on there

            return displayPath;
        }

        private static List<PathMapping> SpecialFolders
        {
            get
            {
                // Built once, in this order: the special folders, the parent of the user profile,
                // then the known folders. The list is then sorted longest path first, so
                // GetDisplayPath matches the most specific folder; for example, Documents inside
                // the profile wins over the profile itself.
                if ( _specialFolders == null )
                {
                    _specialFolders = new List<PathMapping>( SPECIAL_FOLDERS_LIST.Length );

                    foreach ( Environment.SpecialFolder spFolder in SPECIAL_FOLDERS_LIST )
                    {
                        //get regular path
                        string folderPath = Environment.GetFolderPath( spFolder );
                        //check for user redirections
                        string displayPath = GetPathMapping( folderPath );
                        // Lowercasing here matches the lowercase prefix test in GetDisplayPath, so
                        // letter case does not matter; folders that resolve to an empty path are
                        // not added.
                        PathMapping pathMapping = new PathMapping( folderPath.ToLower(), displayPath );
                        if ( pathMapping != null && !string.IsNullOrEmpty( pathMapping.LoweredPath ) )
                        {
                            _specialFolders.Add( pathMapping );
                        }
                    }

                    //add the parent folder of the user profile
                    string libPath = Path.GetDirectoryName( Environment.GetFolderPath( Environment.SpecialFolder.UserProfile ) );
                    // The folder that contains the user profile is added as well, so paths under
                    // sibling profiles also get display names.
                    string profileParentDisplayPath = GetPathMapping( libPath );
                    PathMapping profileParentMapping = new PathMapping( libPath.ToLower(), profileParentDisplayPath );
                    if ( profileParentMapping != null && !string.IsNullOrEmpty( profileParentMapping.LoweredPath ) )
                        _specialFolders.Add( profileParentMapping );

                    //add even more folders
                    foreach ( Guid knownFolderGuid in KNOWN_FOLDERS_LIST )
                    {
                        string knownFolder = ShellAPI.GetKnownFolderPath( knownFolderGuid );

                        string knownDisplayPath = GetPathMapping( knownFolder );
                        PathMapping knownPathMapping = new PathMapping( knownFolder.ToLower(), knownDisplayPath );
                        if ( knownPathMapping != null && !string.IsNullOrEmpty( knownPathMapping.LoweredPath ) )
                            _specialFolders.Add( knownPathMapping );
                    }


                    //Important - sort the list by longest lowered path first
                    _specialFolders.Sort( ( PathMapping first, PathMapping second ) => Math.Sign( second.LoweredPath.Length - first.LoweredPath.Length ) );
                }

                return _specialFolders;
            }
        }

        private static string GetDisplayPath( string path, string defaultDisplayPath )
        {
            if ( string.IsNullOrEmpty( path ) )
                return path; //cant display what we dont have

            string loweredPath = path.ToLower();
            foreach ( PathMapping pathMapping in SpecialFolders )
            {
                // Prefix test on the lowercased text. Example: with the mapping c:\x\docs to
                // display path D, the path C:\X\Docs\f.txt yields D plus \f.txt, and the remainder
                // keeps its original case.
                if ( loweredPath.IndexOf( pathMapping.LoweredPath ) == 0 )
                    return pathMapping.DisplayPath + path.Substring( pathMapping.LoweredPath.Length );
            }

            // No folder prefix matched, so the caller's default is returned, not the input path.
            return defaultDisplayPath;
        }

        /// <summary>
        /// Skips the validity check and returns only the last component of the display path, or of
        /// the default when nothing matches.
        /// </summary>
        public static string GetDisplayName( string path, string defaultName )
        {
            return Path.GetFileName( GetDisplayPath( path, defaultName ) );
        }

        //get display path
        public static string GetDisplayPathName( string path, string defaultDisplayPath )
        {
            if ( IsPathValid( path ) == false )
                return defaultDisplayPath;
            else
            {
                return GetDisplayPath( path, defaultDisplayPath );
            }
        }

        //get display path
        public static string GetDisplayPathName( string path )
        {
            // With the path itself as the default, an unmatched or invalid path comes back exactly
            // as given.
            return GetDisplayPathName( path, path );
        }

        private static bool IsPathValid( string path )
        {
            try
            {
                // A valid path is non-empty, rooted, not a bare separator root such as \, and does
                // not resolve to its own root; C:\ and C:\.. are rejected while C:\a passes.
                if ( !string.IsNullOrEmpty( path ) && Path.IsPathRooted( path ) && Path.GetPathRoot( path ) != Path.DirectorySeparatorChar.ToString() && Path.GetFullPath( path ) != Path.GetPathRoot( path ) )
                    return true;
                else
                    return false;
            }
            catch ( Exception )
            {
                // Path methods throw on malformed input such as illegal characters, and any such
                // exception counts as an invalid path.
                return false;
            }
        }
    }
}
