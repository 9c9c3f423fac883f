/*
 * Context menu for LoftPoint objects: CheckType accepts any object tagged LoftPoint, and Show
 * keeps the shown object as a LoftPoint while visible and clears it on hide.
 */
using Dranonor;
using UnityEngine;
using System;
using UnityEngine.UI;
using Beebyte.Obfuscator;

namespace QuameLor
{
	public class RoutePointMenu : BaseMenu
    {
        protected LoftPoint loftPoint;
		// Use this for initialization
		protected override void Init()
        {
			base.Init();
			menuTag = "LoftPoint";
		}

        public override Boolean CheckType(BaseObject bo)
        {
			return bo.TagString == "LoftPoint";
		}
		
		public override Boolean Show(Boolean show, BaseObject obj)
        {
			base.Show(show, obj);
			
			this.show = show;
			
			if (show) {
				loftPoint = obj as LoftPoint;
				
				if (loftPoint == null) {
					// A failed cast is only logged, and loftPoint stays null.
					Debug.LogError("routePoint == null");
				}
			} else {
				loftPoint = null;
			}
			
			return show;
		}

		public void OnDelete ()
        {
			if (loftPoint != null) {
                Loft loft = loftPoint.ParentObject as Loft;

			}
		}

	}
}
