/*
 * Turns a CustomFilterDescription into the asset database's XML-like query strings and runs them.
 * It also checks single records against the same filter in memory. The asset-type and status query
 * is the base part. The group-tree query wraps that base in a further AND with a condition for one
 * group node. QueryAssetsGrouped runs the base query sorted by the group key. The query and
 * type-registry services are fetched once in the static constructor and shared by all calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Text;

using Braveren.AppFramework;
using AssetDb = Braveren.TaltaNia.AssetDb;

using Braveren.NGStudio.Api;

namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	public static class GroupDbHelper
	{
		static AssetDb.IAssetDbQuery _dbQuery;
		static AssetDb.IAssetTypeRegistry _assetTypeRegistry;

		static GroupDbHelper()
		{
			_dbQuery = PublicInterface.Get<AssetDb.IAssetDbQuery>();
			_assetTypeRegistry = PublicInterface.Get<AssetDb.IAssetTypeRegistry>();
		}

		/// <summary>
		/// A record passes only if its asset type is listed, every required flag is set, and none
		/// of the excluded flags is set. For example, required flags 0x3 against status 0x1 fail,
		/// because 0x3 &amp; 0x1 = 0x1, which is not 0x3. Unlike the query builder, this check does
		/// not add Hidden to the excluded set.
		/// </summary>
		public static bool IsRecordMatchingFilter( AssetDb.DbRecord record, CustomFilterDescription filter )
		{
			// check asset type
			if ( !filter.AssetTypes.Contains( record.AssetType ) )
			{
				return false;
			}

			// check flags
			if ( ( filter.RecordFlags & record.StatusFlags ) != filter.RecordFlags )
			{
				return false;
			}

			// check excluded flags
			if ( ( filter.ExcludedRecordFlags & record.StatusFlags ) != AssetDb.DbRecordStatusFlags.None )
			{
				return false;
			}

			return true;
		}

		public static string BuildAssetTypeSetQuery( CustomFilterDescription filter )
		{
			StringBuilder sb = new StringBuilder();
			sb.Append( "<AND>" );
			// The OR wrapper is written only for two or more types. A single type's SELECT sits
			// directly inside the outer AND, and with no types no type SELECT is written at all.
			if ( filter.AssetTypes.Count > 1 )
			{
				sb.Append( "<OR>" );
			}
			foreach ( uint assetType in filter.AssetTypes )
			{
				sb.Append( "<SELECT FIELD=\"DataType\" CONDITION=\"EQU\">" );
				sb.Append( assetType );
				sb.Append( "</SELECT>" );
			}
			if ( filter.AssetTypes.Count > 1 )
			{
				sb.Append( "</OR>" );
			}

			// always exclude virtual major groups
			AssetDb.DbRecordStatusFlags excludedFlags = filter.ExcludedRecordFlags | AssetDb.DbRecordStatusFlags.Hidden;

			// status flags tests
			if ( excludedFlags != AssetDb.DbRecordStatusFlags.None ) sb.Append( "<AND>" );
			// Flags are written in hexadecimal through the enum's "x" format, which pads with
			// zeros to the width of the enum's underlying type. TST carries the required flags and
			// TNT carries the excluded set.
			sb.Append( "<SELECT FIELD=\"Status\" CONDITION=\"TST\">" );
			sb.Append( filter.RecordFlags.ToString( "x" ) );
			sb.Append( "</SELECT>" );
			if ( excludedFlags != AssetDb.DbRecordStatusFlags.None )
			{
				sb.Append( "<SELECT FIELD=\"Status\" CONDITION=\"TNT\">" );
				sb.Append( excludedFlags.ToString( "x" ) );
				sb.Append( "</SELECT>" );
				sb.Append( "</AND>" );
			}
			sb.Append( "</AND>" );

			return sb.ToString();
		}

		public static List<uint> QueryAssetsGrouped( CustomFilterDescription filter, BrowserSortKey groupKey )
		{
			// only assets for now
			String queryStr = BuildAssetTypeSetQuery( filter );

			// The group key becomes the primary sort, ascending, with no secondary sort.
			return _dbQuery.Query(
				queryStr,
				MediaBrowserBackEnd.ToDbSortKey( groupKey ),
				AssetDb.DbRecordSortOrder.Ascending,
				AssetDb.DbRecordSortKey.Unsorted,
				AssetDb.DbRecordSortOrder.Ascending,
				-1 );
		}

		public static String BuildGroupTreeQuery(
			GroupTreeNode groupNode,
			CustomFilterDescription filter,
			BrowserSortKey groupKey )
		{
			String queryStr = BuildAssetTypeSetQuery( filter );

			// The outer AND combines the type/status base with the group condition. For any group
			// key other than DirectoryName the group part is empty, so the result is just the base
			// query wrapped once more.
			queryStr = "<AND>" + queryStr + BuildGroupValRangeQuery( groupNode, groupKey ) + "</AND>";

			return queryStr;
		}

		private static string BuildGroupValRangeQuery( GroupTreeNode groupNode, BrowserSortKey groupKey )
		{
			string queryStr = "";

			switch ( groupKey )
			{
				case BrowserSortKey.DirectoryName:
					// Only DirectoryName produces a condition, and the node's ValueRange is cast
					// to a string range for it.
					queryStr = BuildFolderQuery( groupNode.ValueRange as AssetDb.GroupStringValueRange );
					break;
			}

			return queryStr;
		}

		private static string BuildFolderQuery( AssetDb.GroupStringValueRange range )
		{
			// The folder path is XML-escaped so that characters such as & or < in a path don't
			// break the query markup. Only RangeStart is used from the range.
			return "<SELECT FIELD=\"File.Path\" CONDITION=\"PEQ\">" +
					SecurityElement.Escape( range.RangeStart ) +
					"</SELECT>";
		}

		/// <summary>
		/// Resets the library's view filter to match this description. Group filters are cleared,
		/// five named patterns are enabled, and the type mask and flag sets are copied across. The
		/// copy includes the asset-type flag pairs, which the query builder does not use.
		/// </summary>
		public static void InitFilterFromDescription( IMediaLibraryModel libModel, CustomFilterDescription filter )
		{
			libModel.CurrentViewFilter.ClearGroupFilters();
			libModel.CurrentViewFilter.SetNamedPatternEnabled( "folder:", true );
			libModel.CurrentViewFilter.SetNamedPatternEnabled( "ext:", true );
			libModel.CurrentViewFilter.SetNamedPatternEnabled( "effectgroup:", true );
			libModel.CurrentViewFilter.SetNamedPatternEnabled( "collections:", true );
			libModel.CurrentViewFilter.SetNamedPatternEnabled( "systemcollections:", true );
			libModel.CurrentViewFilter.MediaTypeMask = filter.AssetTypes;
			libModel.CurrentViewFilter.RequiredStatusFlags = filter.RecordFlags;
			libModel.CurrentViewFilter.ExcludedStatusFlags = filter.ExcludedRecordFlags;
			libModel.CurrentViewFilter.AssetTypeRequiredStatusFlags = filter.AssetTypeRequiredStatusFlags;
			libModel.CurrentViewFilter.AssetTypeExcludedStatusFlags = filter.AssetTypeExcludedStatusFlags;
		}
	}
}
