namespace Braveren.TaltaNia
{
    /// <summary>
    /// A collection of objects, addressed by index or by collection path.
    /// </summary>
    public interface ISmartCollection : IObjectSnapshot
    {
        uint Count { get; }
        IOperatorProperty ParameterSet { get; }
        OperatorId Theme { get; }
        VideoFormat VideoSettings { get; }

        ID GetObjectID(uint index);       // VERSIONED: used for app clip drag&drop feedback
        IObjectSnapshot GetObject(uint index);
        ID GetObjectID(CollectionIDPath path);     // VERSIONED: used for app clip drag&drop feedback	
        IObjectSnapshot GetObject(CollectionIDPath path);
        /// <summary>
        /// Per-index ids. The index must be below Count.
        /// </summary>
        uint GetObjectCollectionID(uint index);
        uint GetPrimaryDbRecordId(uint index);
        /// <summary>
        /// Path of sub ids leading to the object at the given index.
        /// </summary>
        uint[] GetSubIdPath(uint index);
    }
}
