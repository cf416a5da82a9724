/*
 * Builds the XML query strings used by the asset database, runs several of them, and turns the
 * resulting ids into records or group names. A static constructor fetches the query service and
 * the asset type registry once, and every query and type lookup goes through those two fields. A
 * query is made of SELECT elements, each naming a field and a condition code, combined inside AND
 * or OR elements. Flag values are written in hexadecimal, user text is wrapped by XmlEscape, and
 * NormalizedPath produces the path form that BuildFileTreeQuery prefix-matches.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.ElromexTools
{
    public static class AssetDbHelper
    {
        private static IAssetDbQuery _dbQuery;
        private static IAssetTypeRegistry _assetTypeRegistry;

        /// <summary>
        /// Runs once, before any member of the class is first used, so both framework services must
        /// be available by then; nothing else assigns these fields.
        /// </summary>
        static AssetDbHelper()
        {
            _dbQuery            = AppFramework.PublicInterface.Get<IAssetDbQuery>();
            _assetTypeRegistry  = AppFramework.PublicInterface.Get<IAssetTypeRegistry>();
        }

        public static uint GetTypeId( string assetTypeName )
        {
            return _assetTypeRegistry.GetTypeIdByName( assetTypeName );
        }

        public static string BuildOfflineRecordQuery()
        {
            StringBuilder sb = new StringBuilder();

            sb.Append( "<SELECT FIELD=\"Status\" CONDITION=\"TST\">" ); // test
            sb.Append( DbRecordStatusFlags.Offline.ToString( "x" ) ); // flags: offline
            sb.Append( "</SELECT>" );

            return sb.ToString();
        }

        /// <summary>
        /// Wraps text in a CDATA section so markup characters pass through literally; an embedded
        /// ']]&gt;' is split across two sections, e.g. 'a]]&gt;b' becomes
        /// '&lt;![CDATA[a]]]]&gt;&lt;![CDATA[&gt;b]]&gt;'. A null argument yields an empty section.
        /// </summary>
        public static string XmlEscape( string text )
        {
            if ( text != null )
                text = text.Replace( "]]>", "]]]]><![CDATA[>" );
            return "<![CDATA[" + text + "]]>";
        }

        /// <summary>
        /// One DataType equality SELECT is built per file asset type id. Two or more are wrapped in
        /// OR and a single one is used bare. With none, the AND below holds only the status clause.
        /// </summary>
        public static string BuildUserFileRecordQuery()
        {
            StringBuilder sb = new StringBuilder();

            int assetTypeCount = 0;
            foreach ( uint assetType in _assetTypeRegistry.FileAssetTypeIds )
            {
                sb.Append( "<SELECT FIELD=\"DataType\" CONDITION=\"EQU\">" ); // equals
                sb.Append( assetType );
                sb.Append( "</SELECT>" );
                ++assetTypeCount;
            }

            string result;

            if ( assetTypeCount > 1 )
            {
                result = "<OR>" + sb.ToString() + "</OR>";
            }
            else
            {
                result = sb.ToString();
            }

            // user files only (not QT intrinsic asset types)
            result = "<AND><SELECT FIELD=\"Status\" CONDITION=\"TNT\">" + DbRecordStatusFlags.Intrinsic.ToString( "x" ) + "</SELECT>" + result + "</AND>";

            return result;
        }

        /// <summary>
        /// Each folder is normalized and given a trailing slash before the prefix match, so
        /// 'C:\\Media' becomes 'c:/media/' and matches files inside it but not 'c:/media2/'.
        /// Elements must not be null. An empty sequence returns an empty string.
        /// </summary>
        public static string BuildFileTreeQuery( IEnumerable<string> topLevelFolders )
        {
            StringBuilder sb = new StringBuilder();

            int folderCount = 0;
            foreach ( string filename in topLevelFolders )
            {
                string normalizedFilename = NormalizedPath( filename );

                if ( !normalizedFilename.EndsWith( "/" ) )
                {
                    normalizedFilename += "/";
                }

                sb.Append( "<SELECT FIELD=\"File.Path\" CONDITION=\"PEQ\">" + XmlEscape( normalizedFilename ) + "</SELECT>" ); // prefix equals
                ++folderCount;
            }

            string result;

            if ( folderCount > 1 )
            {
                result = "<OR>" + sb.ToString() + "</OR>";
            }
            else
            {
                result = sb.ToString();
            }

            return result;
        }

        public static ICollection<string> GetTopLevelFxGroups( DbEffectTypeFlags effectFlags, uint assetType )
        {
            List<uint> fxIdList         = _dbQuery.Query( "<AND><SELECT FIELD=\"DataType\" CONDITION=\"EQU\">" + assetType + "</SELECT><SELECT FIELD=\"FX.TypeFlags\" CONDITION=\"TST\">" + ( (int)effectFlags ).ToString( "x" ) + "</SELECT><SELECT FIELD=\"Status\" CONDITION=\"TNT\">" + ( DbRecordStatusFlags.Preview ).ToString( "x" ) + "</SELECT></AND>",
                                            DbRecordSortKey.DisplayName, DbRecordSortOrder.Ascending, DbRecordSortKey.Unsorted, DbRecordSortOrder.Ascending, -1 );
            HashSet<string> found       = new HashSet<string>();

            foreach ( uint fxId in fxIdList )
            {
                DbFxRecord fxRecord     = _dbQuery.GetDbObject( fxId ).Record as DbFxRecord;
                if ( fxRecord != null )
                {
                    // Keeps the text before the first slash, so 'Color/Warm' gives 'Color' and
                    // 'Blur' stays 'Blur'; the HashSet collapses records that share a top-level
                    // group.
                    int slash           = fxRecord.DisplayGroupName.IndexOf( '/' );
                    string s;

                    if ( slash < 0 )
                        s               = fxRecord.DisplayGroupName;
                    else
                        s               = fxRecord.DisplayGroupName.Substring( 0, slash );

                    found.Add( s );
                }
            }

            return found;
        }

        /// <summary>
        /// A null result list counts as no records.
        /// </summary>
        public static bool AssetTypeExistsInDB( uint assetType )
        {
            List<uint> fxIdList = _dbQuery.Query( "<SELECT FIELD=\"DataType\" CONDITION=\"EQU\">" + assetType + "</SELECT>",
                                                    DbRecordSortKey.Unsorted, DbRecordSortOrder.Ascending, DbRecordSortKey.Unsorted, DbRecordSortOrder.Ascending, -1 );
            if ( fxIdList != null && fxIdList.Count > 0 )
                return true;

            return false;
        }

        public static ICollection<string> GetSubFxGroups( string parentGroup, DbEffectTypeFlags effectFlags, uint assetType )
        {
            List<uint> fxIdList = _dbQuery.Query( "<AND><SELECT FIELD=\"DataType\" CONDITION=\"EQU\">" + assetType + "</SELECT><SELECT FIELD=\"FX.TypeFlags\" CONDITION=\"TST\">" + ( (int)effectFlags ).ToString( "x" ) + "</SELECT><SELECT FIELD=\"FX.Path\" CONDITION=\"PEQ\">" + XmlEscape( parentGroup ) + "/</SELECT></AND>" );
            HashSet<string> found = new HashSet<string>();

            foreach ( uint fxId in fxIdList )
            {
                DbFxRecord fxRecord = _dbQuery.GetDbObject( fxId ).Record as DbFxRecord;
                if ( fxRecord != null )
                {
                    // Takes the segment after 'parentGroup/' up to the next slash. With parent
                    // 'Color', 'Color/Warm/Soft' searches from index 6, finds the slash at 10 and
                    // takes 4 characters, giving 'Warm'. DisplayGroupName must be at least
                    // parentGroup.Length + 1 characters long, or IndexOf and Substring throw
                    // ArgumentOutOfRangeException.
                    int slash = fxRecord.DisplayGroupName.IndexOf( '/', parentGroup.Length + 1 );
                    string s;

                    if ( slash < 0 )
                        s = fxRecord.DisplayGroupName.Substring( parentGroup.Length + 1 );
                    else
                        s = fxRecord.DisplayGroupName.Substring( parentGroup.Length + 1, slash - parentGroup.Length - 1 );

                    // A name that ends right after the parent's slash yields an empty segment,
                    // which is dropped.
                    if ( s.Length > 0 )
                        found.Add( s );
                }
            }

            return found;
        }

        public static List<uint> GetStandardDissolveTransitions()
        {
            Guid guidNeutral        = new Guid( "a9872a92-c2bb-40b9-a130-c8ff9c82ec46" );
            Guid guidColorSafe      = new Guid( "7d2d28a7-51d4-4821-bd4c-6f15feae901c" );

            // Loads every UseAsTransition record sorted by display name, then filters in memory;
            // match keeps that order and holds fxRecord.Id for each record whose EffectGuid equals
            // either fixed value.
            List<uint> transitions  = _dbQuery.Query( "<SELECT FIELD=\"FX.TypeFlags\" CONDITION=\"TST\">" + ( (int)DbEffectTypeFlags.UseAsTransition ).ToString( "x" ) + "</SELECT>",
                                            DbRecordSortKey.DisplayName, DbRecordSortOrder.Ascending, DbRecordSortKey.Unsorted, DbRecordSortOrder.Ascending, -1 );
            List<uint> match        = new List<uint>();

            foreach( uint transitionId in transitions )
            {
                DbFxRecord fxRecord = _dbQuery.GetDbObject( transitionId ).Record as DbFxRecord;
                if ( fxRecord != null )
                {
                    if ( fxRecord.EffectGuid == guidNeutral || fxRecord.EffectGuid == guidColorSafe )
                    {
                        match.Add( fxRecord.Id );
                    }
                }
            }
            return match;
        }

        public static List<uint> GetTopRatedTransitions()
        {
            string sRating      = XmlEscape( "5" );
            List<uint> match    = _dbQuery.Query( "<AND><SELECT FIELD=\"FX.TypeFlags\" CONDITION=\"TST\">" + ( (int)DbEffectTypeFlags.UseAsTransition ).ToString( "x" ) + "</SELECT><SELECT FIELD=\"Rating\" CONDITION=\"EQU\">" + sRating + "</SELECT></AND>",
                                            DbRecordSortKey.DisplayName, DbRecordSortOrder.Ascending, DbRecordSortKey.Unsorted, DbRecordSortOrder.Ascending, -1 );
            return match;
        }

        public static IAssetTypeRegistry AssetTypeRegistry
        {
            get { return _assetTypeRegistry; }
        }

        /// <summary>
        /// Falls back to the SuperRecord of a DbSubRecord; returns null when neither form is a file
        /// record. dbObject must not be null.
        /// </summary>
        public static DbFileRecord GetFileRecord( IDbObject dbObject )
        {
            DbFileRecord fileRecord = dbObject.Record as DbFileRecord;
            if ( fileRecord == null )
            {
                DbSubRecord subRecord = dbObject.Record as DbSubRecord;
                if ( subRecord != null )
                {
                    fileRecord = subRecord.SuperRecord as DbFileRecord;
                }
            }
            return fileRecord;
        }

        public static string NormalizedPath( string path )
        {
            string normalizedPath = path.Replace( '\\', '/' ).TrimEnd( '/' ).ToLowerInvariant();
            string newNormalizedPath = null;

            // Replace only removes non-overlapping pairs, so 'a////b' becomes 'a//b' in one pass.
            // The loop repeats until a pass no longer shortens the string, giving 'a/b'. For
            // example, 'C:\\Foo\\\\Bar\\' ends as 'c:/foo/bar'.
            do
            {
                if ( newNormalizedPath != null )
                {
                    normalizedPath = newNormalizedPath;
                }
                newNormalizedPath = normalizedPath.Replace( "//", "/" );
            } while ( newNormalizedPath.Length < normalizedPath.Length );

            return normalizedPath;
        }
    }
}
