/*
 * Context menu for a Ceiling. Its parameter panel edits block size, block offset, height and block
 * angle, and every edit is applied live to the ceiling. Size and height edits also rebuild the
 * room. The values captured when the panel opens become the undo baseline: closing the panel
 * records a single CmdFloorParam when any of the four values changed. A separate toggle shows or
 * hides the ceiling together with its room's roof.
 */
using UnityEngine;
using Dranonor;
using UnityEngine.UI;

namespace GallaTo {
	public class CeilingMenu : BaseMenu {
		public GameObject panelParam_cn;
		public GameObject panelParam_en;

		public GameObject panelParam;

		public Toggle toggleParam;

		public Toggle hideToggle;
		public InputField txtTexW;
		public InputField txtTexH;
		public InputField txtOffX;
		public InputField txtOffY;
		public InputField txtAbove;
		public InputField txtRot;

		Ceiling ceiling;
		/// <summary>
		/// Snapshot taken in Show and again when the panel opens. These are the old values handed
		/// to CmdFloorParam.
		/// </summary>
		Vector2 oldGridSize;
		Vector2 oldGridOffset;
		float oldAboveHeight;
		float oldRotAngle;
		bool oldShow;
		/// <summary>
		/// True while OnParam writes formatted values into the fields, so the change handlers
		/// ignore those writes instead of re-applying and rebuilding.
		/// </summary>
		bool fillingFields;

		protected override void Init() {
			base.Init ();

			menuTag = "Ceiling";
			if (Language.language == "cn") {
				panelParam = panelParam_cn;
			} else {
				panelParam = panelParam_en;
			}

			GameObject panel = panelParam;
			txtTexW = panel.transform.Find ("txt_texW/input").GetComponent<InputField> ();
			txtTexH = panel.transform.Find ("txt_texH/input").GetComponent<InputField> ();
			txtOffX = panel.transform.Find ("txt_offX/input").GetComponent<InputField> ();
			txtOffY = panel.transform.Find ("txt_offY/input").GetComponent<InputField> ();
			txtAbove = panel.transform.Find ("txt_above/input").GetComponent<InputField> ();
			txtRot = panel.transform.Find ("txt_rot/input").GetComponent<InputField> ();

			txtTexH.onValueChange.AddListener (OnChangeTextureHeight);
			txtTexW.onValueChange.AddListener (OnChangeTextureWidth);
			txtOffX.onValueChange.AddListener (OnChangeOffsetX);
			txtOffY.onValueChange.AddListener (OnChangeOffsetY);
			txtAbove.onValueChange.AddListener (OnChangeAbove);
			txtRot.onValueChange.AddListener (OnChangeRotation);
		}
		void Start() {
			panelParam.SetActive (false);
		}

		public override bool Show(bool show, BaseObject obj) {
			base.Show (show,obj);

			CloseParamPanel ();

			if (show) {
				ceiling = obj as Ceiling;
				if (ceiling == null) {
					Debug.Log ("ceiling == null");
				}
				oldGridSize = ceiling.BlockSize;
				oldGridOffset = ceiling.BlockOffset;
				oldAboveHeight = ceiling.Height;
				oldRotAngle = ceiling.BlockAngle;
				oldShow = ceiling.StateShow;

				hideToggle.isOn = oldShow;
			} else {
				ceiling = null;
			}

			return show;
		}

		public override Vector3 GetWorldPos() {
			if (ceiling == null) {
				return base.GetWorldPos ();
			}
			// Casts the mouse ray onto a horizontal plane at the room centre raised by the ceiling
			// height. If the ray misses that plane, it falls back to that raised centre.
			Vector3 center = ceiling.GetRoom().Center;
			center.y += ceiling.Height;
			Plane xzPlane = new Plane( Vector3.up, center );
			Ray mRay = Camera.main.ScreenPointToRay (Input.mousePosition);
			float dist;
			Vector3 result = center;
			if (xzPlane.Raycast (mRay, out dist)) {
				result = mRay.GetPoint (dist);
			}
			return result;
		}

		void CloseParamPanel() {
			if (panelParam.activeSelf) {
				toggleParam.isOn = false;
			}
		}

		void AcceptModify() {
			if (ceiling == null) {
				return;
			}
			if (NeedUpdate ()) {
				CommandManager.Instance.Begin ("floorParam");
				// The edits are already on the ceiling, so the command with the old values is
				// pushed rather than executed, in its own undo group.
				CommandManager.Instance.Push (new CmdFloorParam (ceiling, oldGridSize, oldGridOffset, oldAboveHeight, oldRotAngle, oldShow));
				CommandManager.Instance.Commit ();
			}
		}

		bool NeedUpdate() {
			// Compares the four edited values with exact equality. Any difference, however small,
			// records a command.
			return !(oldGridSize == ceiling.BlockSize && oldGridOffset == ceiling.BlockOffset
				&& oldAboveHeight == ceiling.Height && oldRotAngle == ceiling.BlockAngle);
		}

		public void OnParam(Toggle toggle) {
			if (toggle.isOn) {

				RectTransform rt = panelParam.transform as RectTransform;
				rt.anchoredPosition = GetDialogPos (rt);
				panelParam.SetActive (true);

				fillingFields = true;
				oldGridSize = ceiling.BlockSize;
				// "F2" writes two decimals, so 1.5 shows as "1.50".
				txtTexW.text = oldGridSize.x.ToString ("F2");
				txtTexH.text = oldGridSize.y.ToString ("F2");
				oldGridOffset = ceiling.BlockOffset;
				txtOffX.text = oldGridOffset.x.ToString ("F2");
				txtOffY.text = oldGridOffset.y.ToString ("F2");
				oldAboveHeight = ceiling.Height;
				txtAbove.text = oldAboveHeight.ToString ("F2");
				oldRotAngle = ceiling.BlockAngle;
				txtRot.text = oldRotAngle.ToString ("F2");
				fillingFields = false;
			} else {
				AcceptModify ();
				StartCoroutine (MiniMenu.Instance.CloseMenuOnEndFrame (panelParam));
			}
		}
		public void OnHide( Toggle toggle ) {
			CloseParamPanel ();
			if (toggle.isOn != ceiling.StateShow) {
				// set the roof's StateShow also
				ceiling.StateShow = toggle.isOn;

				// The room's roof is kept in step with the ceiling's visibility.
				ceiling.GetRoom ().GetRoof ().StateShow = ceiling.StateShow;
			}
		}

		void OnChangeTextureWidth(string input) {
			if (fillingFields || string.IsNullOrEmpty (input)) {
				return;
			}
			float width;
			if (float.TryParse (input, out width)) {
				Vector2 size = ceiling.BlockSize;
				size.x = width;
				ceiling.BlockSize = size;
				// Size and height changes rebuild the whole room. Offset and angle changes below
				// only set the property.
				ceiling.GetRoom().Build ();
			}
		}
		void OnChangeTextureHeight(string input) {
			if (fillingFields || string.IsNullOrEmpty (input)) {
				return;
			}
			float height;
			if (float.TryParse (input, out height)) {
				Vector2 size = ceiling.BlockSize;
				size.y = height;
				ceiling.BlockSize = size;
				ceiling.GetRoom().Build ();
			}
		}
		void OnChangeOffsetX(string input) {
			if (fillingFields || string.IsNullOrEmpty (input)) {
				return;
			}
			float v;
			if (float.TryParse (input, out v)) {
				Vector2 offset = ceiling.BlockOffset;
				offset.x = v;
				ceiling.BlockOffset = offset;
			}
		}
		void OnChangeOffsetY(string input) {
			if (fillingFields || string.IsNullOrEmpty (input)) {
				return;
			}
			float v;
			if (float.TryParse (input, out v)) {
				Vector2 offset = ceiling.BlockOffset;
				offset.y = v;
				ceiling.BlockOffset = offset;
			}
		}
		void OnChangeAbove(string input) {
			if (fillingFields || string.IsNullOrEmpty (input)) {
				return;
			}
			float v;
			if (float.TryParse (input, out v)) {
				ceiling.Height = v;
				ceiling.GetRoom().Build ();
			}
		}
		void OnChangeRotation(string input) {
			if (fillingFields || string.IsNullOrEmpty (input)) {
				return;
			}
			float v;
			if (float.TryParse (input, out v)) {
				ceiling.BlockAngle = v;
			}
		}
	}
}
