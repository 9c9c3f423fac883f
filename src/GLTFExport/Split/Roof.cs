/*
 * Roof wrapper that adds nothing to BaseObject; CreateObject builds it for CLSID_ROOF.
 */
using UnityEngine;
using Dranonor;
using LitJson;

namespace GLTFExport.Split
{
	using GLTFExport.All;
	public class Roof : BaseObject
    {
		

		public Roof ()
		{
			
		}

	}

}
