/*
 * Turns a CmdColorFlash highlight on for the object named by id when the component starts, turns
 * it off after time seconds, then removes itself; with an empty id it removes itself without
 * flashing.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
	public class ColorFlash : MonoBehaviour {

		public float time = 3f;
		public string id = string.Empty;
		public Color color = new Color(0.8f,0,0);

		// Use this for initialization
		void Start () {
			if(!string.IsNullOrEmpty(id))
			{
				CmdColorFlash colorFlash = new CmdColorFlash(id,color,true);
				colorFlash.Execute();
				StartCoroutine(EndColorFlash(time));
			}
			else{
				Destroy(this);
			}
			
		}
		
		IEnumerator EndColorFlash(float time)
		{
			yield return new WaitForSeconds(time);
			CmdColorFlash colorFlash = new CmdColorFlash(id,color,false);
			colorFlash.Execute();
			yield return new WaitForEndOfFrame();
			Destroy(this);
		}

	}
}
