/*
 * A snapshot of an export collection that holds an ordered set of objects. The objects are reached
 * by index, where Count bounds the index, or by a CollectionIDPath. Each index also gives the
 * object's collection ID. The export settings sit beside the objects: the parameter set,
 * transformer, preset, source document ID and mark in and out times.
 */
using Braveren.AppFramework;

namespace Braveren.TaltaNia
{
	public interface IExportCollection : IObjectSnapshot
    {
	    #region Content related

	    uint			Count { get; }

		ID				GetObjectID(uint index);

		IObjectSnapshot	GetObject(uint index);

		ID				GetObjectID(CollectionIDPath path);

		IObjectSnapshot	GetObject(CollectionIDPath path);

		uint			GetObjectCollectionID(uint index);

		#endregion // Content related

		#region Export settings related

		IOperatorProperty	ParameterSet { get; }

		OperatorId			Transformer { get; }

		IOperatorPreset		Preset { get; }

		uint				SourceDocumentId { get; }

		MTime				MarkIn { get; }

		MTime				MarkOut { get; }

		// GetDefaultParameterSet is not a constant function!
		IOperatorProperty	GetDefaultParameterSet(OperatorId transformer);

		#endregion // Export settings related
	}
}
