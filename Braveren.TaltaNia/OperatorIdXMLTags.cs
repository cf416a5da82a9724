/*
 * Names the element and attributes OperatorId writes and reads; renaming one makes XML written
 * with the old names read back as Empty.
 */
namespace Braveren.TaltaNia
{
	public static class OperatorIdXMLTags
	{
		public static string ID_NodeName
		    {get {return  "ID";}}

 		public static string ID_EngineGuid
            {get {return  "engineGUID";}}

		public static string ID_EffectGuid
            {get {return  "effectGUID";}}

		public static string ID_UIGuid
            {get {return  "uiGUID";}}
	}
}
