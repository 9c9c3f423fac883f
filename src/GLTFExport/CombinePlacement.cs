/*
 * Combined placement export object; all behaviour comes from BaseObject.
 */
using UnityEngine;
using LitJson;

namespace GLTFExport
{
	namespace All
	{
		public class CombinePlacement : BaseObject
		{

		}
	}


}
