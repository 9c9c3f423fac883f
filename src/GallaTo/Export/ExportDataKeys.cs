/*
 * Defines the string keys and a few naming constants used to label exported shape, room, floor,
 * decal and material data. The struct holds no instance state, so every member is reached through
 * the type name.
 */
namespace GallaTo.Export
{
	public struct ExportDataKeys
	{
		public const string ISCLOSESHOWINLINE = "close";


		/// <summary>
		/// ID, NAME, SHAPETYPE, SHAPECLASS and BELONGTO are plain static fields, not consts, so
		/// code may reassign them at run time and readers get the current value. Each const below
		/// is instead copied into its callers when they are compiled, and changing one needs a
		/// rebuild of those callers.
		/// </summary>
		public static string ID = "_ID_";

		public static string NAME = "_NAME_";

		public static string SHAPETYPE = "_PRODUCT_";

		public static string SHAPECLASS = "CLSID";

		public static string BELONGTO = "_PARENT_";

		public const string SECTION_NAME = "name";

		public const string SECTIONMARK = "section";

		public const string PARENTNAME = "parentName";

		public const string PICKENABLE = "pickEnabled";

		public const string NONAME = "未命名";

		public const string PLSCALE = "scaleList";

		public const string ANGLE = "_ANGLE_";

		public const string EXTEND = "_EXTEND_";

		public const string POINTLIST = "pointList";

		public const string MANULA = "_MANUAL_";

		public const string QUATERNION = "_QUAT_";

		public const string OFFSET = "_OFFSET_";

		public const string SCENEOBJS = "_SCENEOBJS_";

		public const string DEFAULTSHOW = "defaultShow";

		/// <summary>
		/// AUTONAMESEPARATOR, AUTONAMENUMPREFIX and ADDAUTONAMENUMPREFIX hold text pieces and a
		/// flag rather than data keys.
		/// </summary>
		public const string AUTONAMESEPARATOR = "-";

		public const string AUTONAMENUMPREFIX = "0";

		public const bool ADDAUTONAMENUMPREFIX = true;

		public const string COLORPOLYGONPOINTLIST = "COLORPOLYGONPOINTLIST";

		public const string COLORPOLYGONCHILDREN = "COLORPOLYGONCHILDREN";

		public const string COLORPOLYGONTEXTPOS = "COLORPOLYGONTEXTPOS";

		public const string POLYGONCOLOR = "POLYGONCOLOR";

		public const string CUSTOMROOMPOINTLIST = "_ROOMPOINTLIST_";

		public const string CUSTOMROOMCEILINGPOINTLIST = "_ROOMCEILINGPOINTLIST_";

		/// <summary>
		/// Key spellings mix styles, such as roofPointList beside _ROOMPOINTLIST_, so writers and
		/// readers should use the constant rather than retype the text.
		/// </summary>
		public const string CUSTOMROOMROOFPOINTLIST = "roofPointList";

		public const string CUSTOMFLOORPOINTLIST = "_FLOORPOINTLIST_";

		public const string ROOMCENTERPOINT = "_CUSTOMROOMCENTER_";

		public const string FLOORCENTERPOINT = "FLOORCENTERPOINT";

		public const string ROOMCEILINGCENTEROFFSETROOMCENTER = "_ROOMCEILINGCENTEROFFSETROOMCENTER_";

		public const string EMBEDTHICKNESS = "_EMBEDTHICKNESS_";

		public const string PLANEPIC = "PLANEPIC";

		public const string PLANESIZE = "PLANESIZE";

		public const string DECALTYPE = "DECALTYPE";

		public const string ORIENTATAION = "ORIENTATAION";

		public const string DECALPICPATH = "DECALPICPATH";

		public const string FLOORLIGHTIMG = "FLOORLIGHTIMG";

		public const string CEILINGLIGHTIMG = "CEILINGLIGHTIMG";

		public const string LIGHTPIC = "LIGHTPIC";

		public const string CUSTOMROOMFLOORIMAGE = "CUSTOMROOMFLOORIMAGE";

		public const string CUSTOMROOMCEILINGIMAGE = "CUSTOMROOMCEILINGIMAGE";

		public const string CUSTOMROOMROOFIMAGE = "roofImage";

		public const string CUSTOMFLOORIMAGE = "CUSTOMFLOORIMAGE";

		public const string CUSTOMROOMFLOORIMAGESIZE = "CUSTOMROOMFLOORIMAGESIZE";

		public const string CUSTOMROOMCEILINGIMAGESIZE = "CUSTOMROOMCEILINGIMAGESIZE";

		public const string CUSTOMFLOORIMAGESIZE = "CUSTOMFLOORIMAGESIZE";

		/// <summary>
		/// COLOR's value is diffuse, not its own name, so the key that gets written is decided by
		/// the value alone; the same holds for MAT_IMAGE and MAT_SCENE_BLEND.
		/// </summary>
		public const string COLOR = "diffuse";

		public const string MAT_IMAGE = "image";

		public const string MAT_SCENE_BLEND = "sceneBlend";

		public const string MATERIAL = "MATERIAL_JSON";

		public const string VERSIONINFO = "VERSIONINFO";

		public const string LOACTION_ROOM = "locationRoom";
	}
}
