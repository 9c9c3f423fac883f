/*
 * Context menu for a WallCorner. It shows an empty parameter panel, and can remove the corner or
 * delete it. Both actions first close the panel and switch to SelectState, then run their commands
 * inside a named Begin/Commit group so each can be undone in one step.
 */
using UnityEngine;
using Dranonor;
using UnityEngine.UI;

namespace GallaTo {
	public class CornerMenu : BaseMenu {
		public GameObject panelParam_cn;
		public GameObject panelParam_en;

		public GameObject panelParam;

		public Toggle toggleParam;

		WallCorner corner;

		protected override void Init() {
			base.Init ();

			menuTag = "WallCorner";
			if (Language.language == "cn") {
				panelParam = panelParam_cn;
			} else {
				panelParam = panelParam_en;
			}
		}
		void Start() {
			panelParam.SetActive (false);
		}
		public override bool Show(bool show, BaseObject obj) {
			base.Show (show,obj);

			CloseParamPanel ();

			if (show) {
				corner = obj as WallCorner;
				if (corner == null) {
					Debug.Log ("corner == null");
				}
			} else {
				corner = null;
			}

			return show;
		}

		void CloseParamPanel() {
			if (panelParam.activeSelf) {
				toggleParam.isOn = false;
			}
		}

		void AcceptModify() {
			if (corner == null) {
				return;
			}
		}

		public void OnParam(Toggle toggle) {
			if (toggle.isOn) {
				RectTransform rt = panelParam.transform as RectTransform;
				rt.anchoredPosition = GetDialogPos (rt);
				panelParam.SetActive (true);
			} else {
				AcceptModify ();
				StartCoroutine (MiniMenu.Instance.CloseMenuOnEndFrame (panelParam));
			}
		}

		public void OnRemove() {
			CloseParamPanel ();

			StateManager.Instance.ChangeState ("SelectState");

			if (corner != null) {
				// A corner joining exactly two walls is undocked and the current floor's rooms are
				// regenerated in one group. Any other wall count falls back to destroying the
				// corner.
				if (corner.Walls.Count == 2) {
					CommandManager.Instance.Begin ("RemoveCorner");
					CommandManager.Instance.Execute (new CmdUnDockWallCorner (corner));
					CommandManager.Instance.Execute (new CmdGenerateAllRooms(FloorPlan.current));
					CommandManager.Instance.Commit ();
				} else {
					OnDelete ();
				}

			}
		}
		public void OnDelete() {
			CloseParamPanel ();

			StateManager.Instance.ChangeState ("SelectState");

			if (corner != null) {
				CommandManager.Instance.Begin ("DelCorner");
				CommandManager.Instance.Execute ( new CmdDestroyWallCorner(corner) );
				CommandManager.Instance.Commit ();
			}
		}
	}
}
