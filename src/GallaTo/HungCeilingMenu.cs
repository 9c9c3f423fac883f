/*
 * Ceiling menu variant that keeps CeilingMenu's behaviour and registers under the HungCeiling tag.
 */
using UnityEngine;
using Dranonor;

namespace GallaTo {
	public class HungCeilingMenu : CeilingMenu {
        public HungCeilingMenu() : base() { }

        protected override void Init() {
            base.Init();
            this.menuTag = "HungCeiling";
        }
	}
}
