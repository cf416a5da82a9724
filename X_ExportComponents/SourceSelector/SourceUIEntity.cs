/*
 * Describes an export source by display name, GUID and icon geometry. All three are fixed at
 * construction and exposed read-only.
 */
using System;
using System.Windows.Media;

namespace Braveren.NGStudio.EditorComponents.Export.SourceSelector
{
    /// <summary>
    /// Describes a selectable export source
    /// </summary>
    public class SourceUIEntity
    {
        string _name;
        Guid _guid;
        Geometry _iconGeometry;
        /// <summary>
        /// The arguments are stored without checks, so a null name or geometry is kept as given.
        /// </summary>
        public SourceUIEntity(string name, Guid guid, Geometry iconGeometry)
		{
            _name = name;
            _guid = guid;
            _iconGeometry = iconGeometry;
		}

        public string Name
        {
            get { return _name; }
        }

        public Guid Guid
        {
            get { return _guid; }
        }

        public Geometry IconGeometry
        {
            get { return _iconGeometry; }
        }
    }
}
