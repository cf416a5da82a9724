/*
 * Exposes fixed GUIDs for the engine and each export target through read-only static properties,
 * and holds one process-wide transform type.
 */
using System;

namespace Braveren.TaltaNia
{
	public static class ExporterDefines
	{
		//
		//  engine and target GUIDs
		//
		public static Guid EngineGuid
		{get{return _EngineGuid;}}
		public static Guid FileTargetGuid
		{get{return  _FileGuid;}}
		public static Guid DvdTargetGuid
		{get{return  _DvdGuid;}}
		public static Guid MobileDeviceTargetGuid
		{get{return  _MobileGuid;}}
		public static Guid WebTargetGuid
		{get{return  _WebGuid;}}
		public static Guid XMLTargetGuid
		{get{return  _XmlGuid;}}
		public static Guid DeviceTargetGuid
		{get{return _DeviceGuid;}}

		/// <summary>
		/// A public mutable static, so every reader in the process shares one value; it holds the
		/// enum's default until assigned.
		/// </summary>
		public static TransformType TransformType;

		#region == Hidden Private Members ==
		/// <summary>
		/// Each GUID is parsed once during static initialization, and the getters return these same
		/// values.
		/// </summary>
		private static Guid _EngineGuid = new Guid ("BE012069-CEBA-4290-BD43-0E7D3674D9EB");
		private static Guid _FileGuid = new Guid ("F00DD43E-A805-4ce1-8ECA-80FB76742946");
		private static Guid _DvdGuid = new Guid ("AEC15CE7-2813-446d-8F64-665A2BC292B3");
		private static Guid _MobileGuid = new Guid ("17FF33EF-5BEA-45fb-9074-43E8716947CA");
		private static Guid _WebGuid = new Guid ("2E6B14F6-36C1-4dfb-A2BC-F3D71DF420F2");
		private static Guid _XmlGuid = new Guid ("AF3F5E94-999C-486d-BC7C-3B52DA5536BB");
		private static Guid _DeviceGuid = new Guid ("45525898-7EAA-4CF1-B604-4E03F83F8589");
		#endregion
	}
}
