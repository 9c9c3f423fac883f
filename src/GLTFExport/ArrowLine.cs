/*
 * Arrow line export object; parsing and JSON output come from BaseObject.
 */
using UnityEngine;
using LitJson;

namespace GLTFExport
{
	namespace All
	{
		public class ArrowLine : BaseObject
		{

		}
	}


}
