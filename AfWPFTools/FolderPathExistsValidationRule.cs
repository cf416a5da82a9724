/*
 * Validation rule that accepts only an existing folder path, never a file, optionally after
 * shell-path conversion.
 */
using System.Windows;
using System.Windows.Controls;

namespace Braveren.AppFramework.WPF
{
	public class FolderPathExistsValidationRule : FileFolderPathExistsValidationRule
	{
		public FolderPathExistsValidationRule()
			: base( true )
		{
		}

		public FolderPathExistsValidationRule( bool isAllowShellPath )
			: base( true, isAllowShellPath )
		{
		}
    }
}
