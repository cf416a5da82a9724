/*
 * Event data for asking handlers for the paths of one burn-image type; handlers add their paths to
 * PathsReturn, which starts as an empty list.
 */
using System;
using System.Collections.Generic;
using Braveren.NGStudio.Api.Export;

namespace Braveren.NGStudio.EditorComponents.Export.BurnImage
{
	public class PathRequestEventArgs : EventArgs
	{
        public PathRequestEventArgs(BurnImageType burnImageType)
		{
            BurnImageType = burnImageType;
            PathsReturn = new System.Collections.Generic.List<string>();
		}
        public BurnImageType BurnImageType { get; private set; }
        public List<string> PathsReturn { get; set; }
	}
}
