/*
 * Resolves its targets through the ObjectCommand lookup rules and destroys each one through
 * ObjectManager; UnExecute does nothing.
 */
using Dranonor;
using UnityEngine;

using LitJson;

namespace QuameLor {
	public class CmdDestroy : ObjectCommand {

		public CmdDestroy() { }
		public override void Execute() {
			var toDestroy = FindObjects();
			for(int i=0; i < toDestroy.Count; ++i) {
				var p = toDestroy[i];
				ObjectManager.Instance.DestroyObject(p);
			}
		}

		public override void UnExecute() {
		}
	}
}
