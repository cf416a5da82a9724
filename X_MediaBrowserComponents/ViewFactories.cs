/*
 * Column models for the browser's detail list. Each pairs a fixed column name, a header label
 * looked up through StringTranslator, a sort key, and GetFieldContent, which turns a DbRecord into
 * the value shown in a cell. Most columns return text; the rating column returns the record's
 * Rating value unchanged. Only the name column sets a default width (250) and IsOptional (false)
 * itself.
 */
using System.Windows;
using Braveren.NGStudio.Api;
using Braveren.AppFramework;
using Braveren.AppFramework.WPF;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;



namespace Braveren.NGStudio.EditorComponents.MediaBrowser
{
	#region Name
	/// <summary>
	/// Column model to show the name of the object
	/// </summary>
	/// 
	public class NameColumnModel :  BaseColumnModel, IBrowserColumnModel
	{
		/// <summary>
		/// ColumnName is a constant key, while ColumnLabel calls StringTranslator on each get.
		/// </summary>
		public string ColumnName { get { return "FileName"; } }
		public string ColumnLabel { get { return StringTranslator.GetString("columnLabelNameString"); }}

		public BrowserSortKey SortKey
		{
			get { return BrowserSortKey.FileName; }
		}

		public double DefaultColumnWidth { get { return 250; } }

		public bool IsOptional { get { return false; } }

		public object GetFieldContent(DbRecord record)
		{
			return record.DisplayName;
		}
	}
	#endregion

	#region Filename
	/// <summary>
	/// Column model to show the file extension of the object
	/// </summary>
	/// 
	public class FileExtensionColumnModel : BaseColumnModel, IBrowserColumnModel
	{
		public string ColumnName { get { return "FileExtension"; } }
		public string ColumnLabel { get { return StringTranslator.GetString("columnLabelFileExtensionString"); } }

		public BrowserSortKey SortKey
		{
			get { return BrowserSortKey.FileExtension; }
		}

		public object GetFieldContent(DbRecord record)
		{
			// A file record gives its own extension, and a sub record gives its SuperRecord's if
			// that is a file record. Any other record gives an empty string, so a sub record under
			// a file record shows the parent file's extension.
			DbFileRecord fileRecord = record as DbFileRecord;
			if (fileRecord == null)
			{
				DbSubRecord subRecord = record as DbSubRecord;
				if (subRecord != null)
					fileRecord = subRecord.SuperRecord as DbFileRecord;
			}
			return (fileRecord == null) ? "" : fileRecord.FileExtension;
		}
	}
	#endregion

	#region FileSize
	/// <summary>
	/// Column model to show the file size of the object
	/// </summary>
	/// 
	public class FileSizeColumnModel : BaseColumnModel, IBrowserColumnModel
	{
		public string ColumnName { get { return "FileSize"; } }
		public string ColumnLabel { get { return StringTranslator.GetString("columnLabelFileSizeString"); } }

		public BrowserSortKey SortKey
		{
			get { return BrowserSortKey.FileSize; }
		}


		public object GetFieldContent(DbRecord record)
		{
			// This uses the same file lookup as the extension column, but a record without a file
			// shows "-". The size is plain ToString text with no unit formatting.
			DbFileRecord fileRecord = record as DbFileRecord;
			if (fileRecord == null)
			{
				DbSubRecord subRecord = record as DbSubRecord;
				if (subRecord != null)
					fileRecord = subRecord.SuperRecord as DbFileRecord;
			}
			return (fileRecord == null) ? "-" : fileRecord.FileSize.ToString();
		}
	}
	#endregion

	#region Modification time
	/// <summary>
	/// Column model to show the modification time of the object
	/// </summary>
	/// 
	public class ModificationTimeColumnModel : BaseColumnModel, IBrowserColumnModel
	{
		public string ColumnName { get { return "ModificationTime"; } }
		public string ColumnLabel { get { return StringTranslator.GetString("columnLabelLastChangeString"); } }

		public BrowserSortKey SortKey
		{
			get { return BrowserSortKey.ModifiedDate; }
		}


		public object GetFieldContent(DbRecord record)
		{
			// Only the date part is shown, in the current culture's short date pattern, so two
			// changes on the same day look alike.
			return record.ModificationTime.ToShortDateString();
		}

	}
	#endregion

	#region Creation time
	/// <summary>
	/// Column model to show the creation time of the object
	/// </summary>
	/// 
	public class CreationTimeColumnModel : BaseColumnModel, IBrowserColumnModel
	{
		public string ColumnName { get { return "CreationTime"; } }
		public string ColumnLabel { get { return StringTranslator.GetString("columnLabelCreationTimeString"); } }

		public BrowserSortKey SortKey
		{
			get { return BrowserSortKey.CreationTime; }
		}


		public object GetFieldContent(DbRecord record)
		{
			// As with modification time, only the short date is shown.
			return record.CreationTime.ToShortDateString();
		}


	}
	#endregion

	#region Tags
	/// <summary>
	/// Column model to show the tags of the object
	/// </summary>
	/// 
	public class TagColumnModel : BaseColumnModel, IBrowserColumnModel
	{
		public string ColumnName { get { return "Tags"; } }
		public string ColumnLabel { get { return StringTranslator.GetString("columnLabelTagsString"); } }

		public BrowserSortKey SortKey
		{
			get { return BrowserSortKey.Tags; }
		}


		public object GetFieldContent(DbRecord record)
		{
			// Tags are joined with ';' and no trailing separator; tags a, b, c give "a;b;c", and
			// no tags give an empty string.
			bool first = true;
			string ret = "";
			foreach (string tag in record.Tags)
			{
				if (!first)
				{
					ret += ";";
				}
				ret += tag;
				first = false;
			}
			return ret;
		}
	}

	#endregion

	#region Rating
	/// <summary>
	/// Column model to show the rating of the object
	/// </summary>
	/// 
	public class RatingColumnModel : BaseColumnModel, IBrowserColumnModel
	{
		public string ColumnName { get { return "Rating"; } }
		public string ColumnLabel { get { return StringTranslator.GetString("columnLabelRatingString"); } }

		public BrowserSortKey SortKey
		{
			get { return BrowserSortKey.Rating; }
		}


		public object GetFieldContent(DbRecord record)
		{
			// The rating is returned as a value, not as a string.
			return record.Rating;
		}
	}

	#endregion

	#region Duration

	/// <summary>
	/// Column model to show the duration of the object
	/// </summary>
	/// 
	public class DurationColumnModel : BaseColumnModel, IBrowserColumnModel
	{
		public string ColumnName { get { return "Duration"; } }
		public string ColumnLabel { get { return StringTranslator.GetString("columnLabelDurationString"); } }

		public BrowserSortKey SortKey
		{
			get { return BrowserSortKey.Duration; }
		}

		public object GetFieldContent(DbRecord record)
		{
			// An unassigned or infinite duration leaves the cell empty.
			MTime duration = record.Duration;

			if (duration.IsAssigned && duration.IsInfinity == false)
			{
				MTime frameLength = record.FrameLength;
				if (frameLength.IsAssigned && frameLength.IsInfinity == false)
				{
					// The frame rate is 1.0 divided by the frame length, so a frame length of 0.04
					// gives 25, and the duration is then formatted with frames. Without a usable
					// frame length, the duration is formatted without frames.
					double frameRate = (double)((MTime)1.0 / frameLength);
					return TimeStringFormatter.SecondsToTimeStringWithFrames((double)(MTime)duration, frameRate);
				}
				else
				{
					return TimeStringFormatter.SecondsToTimeString((double)(MTime)duration);
				}
			}
			return "";
		}
	}
	#endregion
}
