/*
 * Reports a file name and percentage to handlers as a cancelable event argument whose Cancel flag
 * starts false through base(false).
 */
using System.ComponentModel;

namespace Braveren.TaltaNia
{
	public class ArchiverProgressEventArgs : CancelEventArgs
	{
		private string	_fileName;
		private double 	_percent;

		public ArchiverProgressEventArgs(string fileName, double percent) :
			base (false)
		{
			_fileName = fileName;
			_percent = percent;
		}

		public string FileName
		{
			get
			{
				return _fileName;
			}
		}

		public double Percent
		{
			get
			{
				return _percent;
			}
		}
	}
}
