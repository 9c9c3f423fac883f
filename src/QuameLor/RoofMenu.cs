/*
 * Drives the context menu for a roof. Init binds six numeric input fields on a language-specific
 * parameter panel. Show snapshots the selected roof's block size, offset, height, angle and
 * visibility. Each field's change handler writes the parsed value straight into the roof as the
 * user types. When the parameter toggle is switched off, AcceptModify compares the live values
 * with the snapshot and, if any differ, records a CmdFloorParam carrying the old values through
 * CommandManager. All handlers share the roof field, which is set only while the menu is shown.
 */
using Dranonor;
using UnityEngine;
using System;
using UnityEngine.UI;
namespace QuameLor
{
	public class RoofMenu : BaseMenu
    {
		public GameObject panelParam_cn;
		public GameObject panelParam_en;
		/// <summary>
		/// Set in Init to either the cn or the en panel, depending on Language.language; every
		/// lookup and show/hide below goes through this field.
		/// </summary>
		public GameObject panelParam;
		public Toggle toggleParam;
        public Toggle hideToggle;

        /// <summary>
        /// Reassigned in Init by a path lookup under panelParam, so any value set in the inspector
        /// is replaced by the field of whichever language panel is active.
        /// </summary>
        public InputField txtTexW;
        public InputField txtTexH;
        public InputField txtOffX;
        public InputField txtOffY;
        public InputField txtAbove;
        public InputField txtRot;

        private Roof roof = null;

        /// <summary>
        /// Snapshot of the roof's values, taken in Show and again when the parameter panel opens;
        /// AcceptModify compares against it and hands it to the command.
        /// </summary>
        private Vector2 oldGridSize = Vector2.zero;
        private Vector2 oldGridOffset = Vector2.zero;
        private float oldAboveHeight;
        private float oldRotAngle;
        private Boolean oldShow;
        /// <summary>
        /// True only while OnParam fills the input fields, so the change handlers ignore the text
        /// it assigns.
        /// </summary>
        private bool fillingParamText;
		// Use this for initialization
		protected override void Init()
        {
			base.Init ();
			menuTag = "Roof";

			if (Language.language == "cn") {
				panelParam = panelParam_cn;
			}
			else {
				panelParam = panelParam_en;
			}

            txtTexW = panelParam.transform.Find("txt_texW/input").GetComponent<InputField>();
            txtTexH = panelParam.transform.Find("txt_texH/input").GetComponent<InputField>();
            txtOffX = panelParam.transform.Find("txt_offX/input").GetComponent<InputField>();
            txtOffY = panelParam.transform.Find("txt_offY/input").GetComponent<InputField>();
            txtAbove = panelParam.transform.Find("txt_above/input").GetComponent<InputField>();
            txtRot = panelParam.transform.Find("txt_rot/input").GetComponent<InputField>();

			// onValueChange fires on every keystroke, so edits reach the roof immediately rather
			// than when editing ends.
			txtTexH.onValueChange.AddListener(OnChangeTextureHeight);
			txtTexW.onValueChange.AddListener(OnChangeTextureWidth);
			txtOffX.onValueChange.AddListener(OnChangeOffsetX);
			txtOffY.onValueChange.AddListener(OnChangeOffsetY);
			txtAbove.onValueChange.AddListener(OnChangeAbove);
			txtRot.onValueChange.AddListener(OnChangeRotation);
		}

		// Use this for initialization
		void Start()
        {
			// The panel starts hidden; OnParam activates it when toggleParam is checked.
			panelParam.SetActive(false);
		}

		public override Boolean Show(Boolean show,BaseObject obj)
        {
			base.Show (show,obj);

			// An open parameter panel is closed by unchecking toggleParam rather than by
			// deactivating the GameObject directly.
			CloseParamPanel ();

			if (show)
            {
                roof = obj as Roof;

				if (roof == null)
                {
					Debug.Log ("roof == null");
				}

                // Captures the starting values, so a later AcceptModify can tell whether anything
                // changed and the hide toggle reflects the roof's current StateShow.
                oldGridSize = roof.BlockSize;
                oldGridOffset = roof.BlockOffset;
                oldAboveHeight = roof.Height;
                oldRotAngle = roof.BlockAngle;
                oldShow = roof.StateShow;

                hideToggle.isOn = oldShow;

            }
            else
            {
				roof = null;
			}

			return show;
		}

		public override Vector3 GetWorldPos()
        {
			if (roof == null)
				return base.GetWorldPos ();

			// Anchors the menu where the mouse ray meets a horizontal plane at the roof's height
			// above the room center; a center at y = 0 with a Height of 3 gives the plane y = 3.
			Vector3 p = roof.GetRoom().Center;
			p.y += roof.Height;

			Plane panel = new Plane(Vector3.up,p);
			Camera cam = Camera.main;

			Ray ray = cam.ScreenPointToRay(Input.mousePosition);

			float enter;
			Vector3 v = p;
			// Plane.Raycast returns false when the ray is parallel to the plane or points away
			// from it, and the menu then falls back to the raised center point p.
			if (panel.Raycast(ray,out enter))
            {
				v = ray.GetPoint(enter);
			}

			return v;
		}

		private void CloseParamPanel()
        {
			if (panelParam.activeSelf)
            {
				toggleParam.isOn = false;
			}
		}

		private void AcceptModify()
        {
			// The roof already holds the edited values, because each change handler writes into it
			// directly; the command is built from the snapshot taken before editing, wrapped in
			// one Begin/Push/Commit group named floorParam.
			if (roof == null)
				return ;

			if (NeedUpdate())
            {
                CommandManager.Instance.Begin("floorParam");
                CommandManager.Instance.Push(new CmdFloorParam(roof, oldGridSize, oldGridOffset, oldAboveHeight, oldRotAngle, oldShow));
                CommandManager.Instance.Commit();
			}
		}

		private Boolean NeedUpdate()
        {
			// Compares block size, offset, height and angle with the snapshot using exact
			// equality; the stored show flag is passed to the command but is not part of this
			// test.
			Boolean needUpate = !(oldGridSize == roof.BlockSize && oldGridOffset == roof.BlockOffset
								  && oldAboveHeight == roof.Height && oldRotAngle == roof.BlockAngle);
			return needUpate;
		}

		/// <summary>
		/// 调整屋
		/// </summary>
		public void OnParam(Toggle toggle)
        {
            if (toggle.isOn)
            {
				RectTransform panelParamRect = panelParam.transform as RectTransform;
				
				panelParamRect.anchoredPosition = GetDialogPos(panelParamRect);
				panelParam.SetActive (true);
                

                // Set before the fields are filled, because each text assignment fires
                // onValueChange; without it the F2-formatted text would be written back, so a
                // BlockSize.x of 1.2345 would become 1.23.
                fillingParamText = true;
                oldGridSize = roof.BlockSize;

				txtTexW.text = oldGridSize.x.ToString("F2");
                txtTexH.text = oldGridSize.y.ToString("F2");

                oldGridOffset = roof.BlockOffset;

                txtOffX.text = oldGridOffset.x.ToString("F2");
                txtOffY.text = oldGridOffset.y.ToString("F2");

                oldAboveHeight = roof.Height;

                txtAbove.text = oldAboveHeight.ToString("F2");

                oldRotAngle = roof.BlockAngle;

                txtRot.text = oldRotAngle.ToString("F2");
                fillingParamText = false;
            }
            else
            {
				// Switching the toggle off commits any changes first, then closes the panel at the
				// end of the frame through MiniMenu.
				AcceptModify ();
				StartCoroutine (MiniMenu.Instance.CloseMenuOnEndFrame (panelParam));
			}
		}

        public void OnHide(Toggle toggle)
        {
            CloseParamPanel();

            // Flips only when the toggle disagrees with the roof, and gives the room's ceiling the
            // same StateShow so both show or hide together.
            if (toggle.isOn != roof.StateShow)
            {
                roof.StateShow = !roof.StateShow;
                roof.GetRoom().GetCeiling().StateShow = roof.StateShow;
            }
        }

		private void OnChangeTextureWidth(string input)
        {
            // Empty text and unparsable text such as a lone minus sign are ignored, leaving the
            // roof unchanged; typing -2 therefore applies only at the second keystroke.
            if (fillingParamText || string.IsNullOrEmpty(input)) return;

            float width;

			if (float.TryParse(input,out width))
            {
                Vector2 size = roof.BlockSize;

				size.x = width;
                roof.BlockSize = size;

				// Size and height changes rebuild the whole room; the offset and rotation handlers
				// below set their property without calling Build.
				roof.GetRoom().Build();
			}
		}

		private void OnChangeTextureHeight(string input)
        {
            if (fillingParamText || string.IsNullOrEmpty(input)) return;

            float height;

			if (float.TryParse(input,out height))
            {
                Vector2 size = roof.BlockSize;

                size.y = height;
                roof.BlockSize = size;
                
				roof.GetRoom().Build();
			}
		}

		private void OnChangeOffsetX(string input)
        {
            if (fillingParamText || string.IsNullOrEmpty(input)) return;

            float x;

			if (float.TryParse(input,out x))
            {
                Vector2 of = roof.BlockOffset;

				of.x = x;
                roof.BlockOffset = of;
			}
		}

		private void OnChangeOffsetY(string input)
        {
            if (fillingParamText || string.IsNullOrEmpty(input)) return;

            float y;

			if (float.TryParse(input,out y))
            {
                Vector2 of = roof.BlockOffset;
				of.y = y;
                roof.BlockOffset = of;
			}
		}

		private void OnChangeAbove(string input)
        {
            if (fillingParamText || string.IsNullOrEmpty(input)) return;

            float h;

			if (float.TryParse(input,out h))
            {
				// Height also moves the plane that GetWorldPos uses to place the menu.
				roof.Height = h;

				roof.GetRoom().Build();
			}
		}

		private void OnChangeRotation(string input)
        {
            if (fillingParamText || string.IsNullOrEmpty(input)) return;

            float a;

			if (float.TryParse(input,out a))
            {
                roof.BlockAngle = a;
			}
		}

    }
}
