/*
 * Holds the alpha and scaler modes for a set-formatter edit action, together with the track and
 * clip index lists kept by the base class. All values are fixed at construction and exposed
 * read-only.
 */
using System.Collections.Generic;
using Braveren.TaltaNia;

namespace Braveren.NGStudio.EditorComponents.MovieEditorComponents
{
	/// <summary>
	/// Parameter for EditAction SetFormatter
	/// </summary>
	public class EditActionParameterClipSetFormatter : EditActionParameterTrackClipIndexList
	{
		private FormatterAlphaModes _alphamodes;
		private FormatterScalerModes _scaleModes;

		public EditActionParameterClipSetFormatter(FormatterAlphaModes alphamodes, FormatterScalerModes scaleModes, IList<uint> trackIndices, IList<uint> clipIndices)
			: base(trackIndices, clipIndices)
		{
			_alphamodes = alphamodes;
			_scaleModes = scaleModes;
		}


		public FormatterAlphaModes AlphaModes
		{
			get { return _alphamodes;  }
		}

		public FormatterScalerModes ScaleModes
		{
			get { return _scaleModes; }
		}
	}
}
