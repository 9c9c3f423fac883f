/*
 * Ceiling export object; parsing and JSON output come unchanged from BaseObject.
 */
using UnityEngine;
using LitJson;

namespace GLTFExport
{
	namespace All
	{
		public class Ceiling : BaseObject
		{
		}
	}


}
