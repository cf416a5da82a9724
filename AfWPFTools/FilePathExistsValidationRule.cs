/*
 * Validation rule that accepts only an existing file path, never a folder, optionally after
 * shell-path conversion.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
    public class FilePathExistsValidationRule : FileFolderPathExistsValidationRule
	{
		public FilePathExistsValidationRule()
			: base( false )
		{
		}

		public FilePathExistsValidationRule( bool isAllowShellPath )
			: base( false, isAllowShellPath )
		{
		}
    }
}
