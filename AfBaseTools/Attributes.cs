/*
 * Declares attribute types with no behaviour of their own: some take a key, name or guid string in
 * the constructor and expose it as a read-only property, some carry a settable bool flag, and the
 * rest are bare markers. None restricts its targets with AttributeUsage, so the compiler accepts
 * each of them on any element.
 */
using System;

namespace Braveren.AppFramework
{
	// Markers on the engine's interfaces for the framework's proxy and cache generator; they carry
	// the generator's settings and change nothing at run time.

	public class FactoryObjectKeyAttribute : Attribute
	{
		public FactoryObjectKeyAttribute(string key) { Key = key; }
		public string Key { get; private set; }
	}

	public class TransactionMethodAttribute : Attribute
	{
	}

	public class TransverseInputOutputMethodAttribute : Attribute
	{
		public bool ReportChangesOnSuccess { get; set; }
	}

	public class TransverseInputParameterAttribute : Attribute
	{
		public bool NonTransform { get; set; }
	}

	public class GenerateFrameworkCacheAttribute : Attribute
	{
	}

	public class CachedDataAttribute : Attribute
	{
	}

	public class CacheDataAttribute : Attribute
	{
		public bool NoCaching { get; set; }
	}

	public class MapGenericObjectNameAttribute : Attribute
	{
		public MapGenericObjectNameAttribute(string name) { Name = name; }
		public string Name { get; private set; }
	}
}

namespace CSharpGenerator
{
	/// <summary>
	/// The guid-carrying attributes live in a separate namespace, so code using them must import
	/// CSharpGenerator as well; the guid string is stored as given, without parsing.
	/// </summary>
	public class ExportedInterfaceAttribute : Attribute
	{
		public ExportedInterfaceAttribute(string guid) { Guid = guid; }
		public string Guid { get; private set; }
	}

	public class TransactableInterfaceAttribute : Attribute
	{
		public TransactableInterfaceAttribute(string guid) { Guid = guid; }
		public string Guid { get; private set; }
	}
}
