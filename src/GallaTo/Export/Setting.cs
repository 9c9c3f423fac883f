/*
 * Holds export switches, file-name and scheme defaults, and default config file contents as public
 * static fields that any code can change at run time. Fields with no initialiser start as false or
 * null.
 */
using UnityEngine;

namespace GallaTo.Export
{
	public class Setting
	{
		public static bool IGNORE_REPEET_IN_SHAPEDATA = true;

		public static bool IGNORE_MISSINNERTYPE_IN_SHAPEDATA = true;

		public static bool EXPORTCUSTOMROOMANDFLOOR;

		public static bool ADDZEROTOAUTONAMEFROMGROUP = true;

		public static bool COMPATOLDFORMAT;

		public static bool CHECK;

		public static bool ROOMNOTONLYINONEPAGE = true;

		public static bool AUTONAMESTARTFROMONE = true;

		public static bool JUDGEBYGROUPSCOPE;

		/// <summary>
		/// Stays null until some code assigns it.
		/// </summary>
		public static string DEFAULTEXPORTSCHEME;

		public static string DECALPICPATH_KEY = "decalPicPath";

		public static string DEFAULTWALLPICSCHEME_KEY = "defaultWallPicScheme";

		public static string DEFAULTWALLPICSCHEMENAME = "默认方案";

		public static char SEPARATOR = '\\';

		public static string DEFAULTSCHEME_KEY = "defaultScheme";

		public static string DEFAULTSCHEMENAME = "默认方案";

		public static string DEFAULTWALLSIDEPIC = "WallEdge";

		public static string DEFAULTWALLSHADOWEPIC = "默认墙阴影图片.tga";

		public static string DEFAULTWALLTOPPIC = "默认墙顶图片.bmp";

		public static string DEFAULTWALLRIGHTSIDEPIC = "默认左墙面图片.bmp";

		public static string DEFAULTWALLLEFTSIDEPIC = "默认右墙面图片.bmp";

		public static float DEFAULTWALLHEIGHT = 3f;

		public static float DEFAULTWALLTHICKNESS = 0.1f;

		/// <summary>
		/// Its two keys equal DEFAULTSCHEME_KEY and DEFAULTWALLPICSCHEME_KEY, and both values equal
		/// the scheme names above, so changing those fields alone leaves this text out of step.
		/// </summary>
		public static string DEFAULTCONFIGFILECONTENT = "{\"defaultScheme\":\"默认方案\",\"defaultWallPicScheme\":\"默认方案\"}";

		/// <summary>
		/// The wall height here is the quoted text 3000, unlike the float DEFAULTWALLHEIGHT of 3.
		/// </summary>
		public static string DEFAULTWALLSCHEMEFILECONTENT = "{\"墙体图片\":\"默认墙体图片.bmp\",\"墙阴影图片\":\"默认墙阴影图片.tga\",\"墙顶图片\":\"默认墙顶图片.bmp\",\"左边墙面图片\":\"默认左墙面图片.bmp\",\"右边墙面图片\":\"默认右墙面图片.bmp\",\"墙高\":\"3000\"}";

		public static string DEFAULTEXPORTSCHEMEFILECONTENT = "{\"编号\":\"编号\",\"所属\":\"所属\",\"产品库\":\"产品库\",\"_内部类型_\":\"_内部类型_\"}";
	}
}
