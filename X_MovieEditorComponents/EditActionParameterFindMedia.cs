/*
 * Holds the database object and the optional media range used to open the find-media dialog. The
 * one-argument constructor leaves MediaStart and MediaEnd at their field defaults, and the
 * three-argument constructor chains to it before storing the range.
 */
using Braveren.NGStudio.Api;
using Braveren.TaltaNia;
using Braveren.TaltaNia.AssetDb;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Parameters used to launch the find media modal dialog.
	/// </summary>
	public class EditActionParameterFindMedia : EditActionParameterBase
	{
		public EditActionParameterFindMedia(IDbObject dbObject)
		{
			_dbObject = dbObject;
		}
		
		public EditActionParameterFindMedia(IDbObject dbObject, MTime mediaStart, MTime mediaEnd)
	: this(dbObject)
		{
			_mediaStart = mediaStart;
			_mediaEnd = mediaEnd;
		}

		public IDbObject DbObject
		{
			get { return _dbObject; }
		}

		public MTime MediaStart
		{
			get { return _mediaStart; }
		}

		public MTime MediaEnd
		{
			get { return _mediaEnd; }
		}

		private IDbObject _dbObject;
		private MTime _mediaStart;
		private MTime _mediaEnd;
	}
}
