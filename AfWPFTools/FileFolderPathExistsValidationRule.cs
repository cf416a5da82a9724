using System.Globalization;
using System.IO;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
	/// <summary>
	/// ValidationRule ensuring the input field contains valid path to existing file
	/// </summary>
	public class FileFolderPathExistsValidationRule : ValidationRule
	{
		public FileFolderPathExistsValidationRule( bool isValidateFolderPath )
			: this( isValidateFolderPath, false )
		{
		}

		/// <summary>
		/// A bool parameter cannot be null, so only the property can switch to accepting either
		/// kind.
		/// </summary>
		public FileFolderPathExistsValidationRule( bool isValidateFolderPath, bool isAllowShellPath )
		{
			IsValidateFolderPath = isValidateFolderPath;
			IsAllowShellPath = isAllowShellPath;
		}

		/// <summary>
		/// Ensures it to be either folder or file, if set to null, may be either
		/// </summary>
		public bool? IsValidateFolderPath
		{
			get;
			set;
		}

		/// <summary>
		/// Allows to find any file or folder that is supported by shell, such as “C:\My Documents\Invoice.doc”, http://www.google.com, etc
		/// but doesn't support masks
		/// </summary>
		public bool IsAllowShellPath
		{
			get;
			set;
		}

		/// <summary>
		/// IsValidateFolderPath null accepts an existing folder or file, true only folders, false
		/// only files. value must be a string or null; a null or nonexistent path fails.
		/// </summary>
		public override ValidationResult Validate( object value, CultureInfo cultureInfo )
		{
			string filePath = (string)value;

			if (IsAllowShellPath)
			{
				filePath = FilePathDisplayNameConverter.ConvertBack( filePath );
			}

			bool isFolder = !IsValidateFolderPath.HasValue || IsValidateFolderPath.Value;

			bool isFile = !IsValidateFolderPath.HasValue || !IsValidateFolderPath.Value;

			if( isFolder && Directory.Exists( filePath ) )
			{
				return new ValidationResult( true, null );
			}

			if( isFile && File.Exists( filePath ) )
			{
				return new ValidationResult( true, null );
			}

			return new ValidationResult( false, "File or Folder path is invalid !" );
		}
	}
}
