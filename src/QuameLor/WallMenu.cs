/*
 * Context menu for a selected wall: it binds a panel of text fields to the wall's decoration
 * settings and rebuilds the wall as the user types. Show picks the wall to edit, replacing a
 * sub-wall with its parent, and records whether it is a prefab wall. OnParam then fills the panel
 * from the wall's current parameters and shows only the height field for prefab walls. Each
 * field's change handler parses the text, writes one value into the parameter object and passes it
 * to SetWallParam, which applies it and rebuilds doors, windows and the walls at both corners.
 * GetWorldPos records where along the wall the click landed, so GetBuffPos can later rebuild that
 * point.
 */
using UnityEngine;
using System;
using Beebyte.Obfuscator;

using Dranonor;
using UnityEngine.UI;

namespace QuameLor
{
	[Skip]
    public class  WallMenu : BaseMenu
    {
        /// <summary>
        /// Two language variants of the parameter panel; Init copies one of them into panelParam,
        /// replacing any inspector value, and every later lookup goes through panelParam.
        /// </summary>
        public GameObject panelParam_cn;
        public GameObject panelParam_en;
        public GameObject panelParam;
        public Toggle toggleParam;
        public Toggle hideToggle;

        /// <summary>
        /// These fields are looked up again in Init under panelParam, so whatever the inspector
        /// holds is replaced; txtWallT is the thickness field even though its child path is
        /// txt_wallW.
        /// </summary>
        public InputField txtWallT;
        public InputField txtWallH;
        public InputField txtMatW;
        public InputField txtMatH;

        public InputField txtLeanH;
        public InputField txtLeanV;

        /// <summary>
        /// The wall being edited, which is the parent wall when a sub-wall was selected, and null
        /// while the menu is hidden.
        /// </summary>
        Dranonor.Wall wall;
        /// <summary>
        /// Holds the wall's parameters as read when the panel was last opened.
        /// </summary>
        Dranonor.WallDecorateParam oldParam;


		/// <summary>
		/// Rows of the fields that apply only to straight walls; OnParam hides them for prefab
		/// walls and shows them otherwise.
		/// </summary>
		GameObject objMatW;
		GameObject objMatH;
		GameObject objWallT;
		GameObject objLeanH;
		GameObject objLeanV;
		/// <summary>
		/// Set by Show; decides in OnParam whether the straight-wall rows are shown.
		/// </summary>
		bool prefabWall = true;
		Vector3 offsetPos = Vector3.zero;//相对墙的偏移位置，③④ 序号必须与WallMenu.prefab 的对应

        protected override void Init()
        {
            base.Init();
            menuTag = "Wall";
            // The panel must be chosen before any child lookup, since every path below is resolved
            // under panelParam.
            if (Language.language == "cn")
            {
                panelParam = panelParam_cn;
            }
            else
            {
                panelParam = panelParam_en;
            }

            //④-1
            txtWallT = panelParam.transform.FindChild("txt_wallW/input").GetComponent<InputField>();
            //④-2
            txtWallH = panelParam.transform.FindChild("txt_wallH/input").GetComponent<InputField>();
            //④-3
            txtMatW = panelParam.transform.FindChild("txt_matW/input").GetComponent<InputField>();
            //④-4
            txtMatH = panelParam.transform.FindChild("txt_matH/input").GetComponent<InputField>();
            //④-6
            txtLeanH = panelParam.transform.FindChild("txt_HLean/input").GetComponent<InputField>();
            txtLeanV = panelParam.transform.FindChild("txt_VLean/input").GetComponent<InputField>();

            // Setting InputField.text raises this event, so when OnParam fills the fields these
            // handlers also run.
            txtWallH.onValueChange.AddListener(OnWallHeightChange);
            txtWallT.onValueChange.AddListener(OnWallThickChange);
            txtMatH.onValueChange.AddListener(OnMaterialHeightChange);
            txtMatW.onValueChange.AddListener(OnMaterialWidthChange);
            txtLeanH.onValueChange.AddListener(OnLeanHChange);
            txtLeanV.onValueChange.AddListener(OnLeanVChange);

			// These are the parent rows rather than their input children, so OnParam can show or
			// hide each whole row.
			objMatW = panelParam.transform.FindChild ("txt_matW").gameObject;
			objMatH = panelParam.transform.FindChild ("txt_matH").gameObject;
			objWallT = panelParam.transform.FindChild ("txt_wallW").gameObject;
			objLeanH = panelParam.transform.FindChild ("txt_HLean").gameObject;
			objLeanV = panelParam.transform.FindChild ("txt_VLean").gameObject;



        }

		void Start(){
			// The panel starts hidden and is opened only through OnParam.
			panelParam.SetActive(false);
		}

        public override bool Show(bool show,Dranonor.BaseObject obj)
        {
        	base.Show(show,obj);
    		// Any open parameter panel is closed first, whether the menu is being shown or hidden,
    		// so a panel for the previous wall does not stay open.
    		CloseParamPanel();
            if (show)
            {
                wall = obj as Dranonor.Wall;
				if (wall == null) {
					Debug.Log ("wall == null");
				} else {
					// Sub-walls are replaced by their parent so that edits apply to the whole
					// wall.
					if (wall.ClsID == ObjectFactory.CLSID_SUBPREFABWALL || wall.ClsID == ObjectFactory.CLSID_SUBSTRAIGHTMANUALWALL)
						wall = wall.ParentObject as Wall;

					// The hide toggle mirrors the wall's current ShowStatus.
					hideToggle.isOn = wall.GetDecorateParam ().ShowStatus;
				}
				// A null wall counts as a straight wall here, because the is-test fails on null.
				if (wall is PrefabWall) {
					prefabWall = true;
				} else {
					prefabWall = false;
				}
            }
            else
                wall = null;

            return show ;
        }
        public override Vector3 GetWorldPos()
        {
            if (wall == null)
                return base.GetWorldPos();

            // The click point is found from the wall center and then reduced to a position along
            // the wall.
            Vector3 mousePos = GetClickPos(wall.GetCenter());

            Vector3 start = wall.StartCorner.transform.position;
            Vector3 end = wall.EndCorner.transform.position;
            // tt is the distance along the wall from the start corner to the click, divided by the
            // wall length. For example, 1 unit along a 4-unit wall gives 0.25. The click height
            // does not count in that distance.
            float tt = Vector3.Dot(mousePos - start, (end - start).normalized) / wall.Length;
			// offsetPos keeps that fraction in x and the click's world height in y; z stays 0.
			offsetPos = new Vector3(tt,mousePos.y, 0.0f);
            return mousePos;
        }

		/// <summary>
		/// Rebuilds a world point from offsetPos using the wall's current corners, so the point
		/// follows the wall if it was moved or resized. Example: a wall from (0,0,0) to (4,0,0)
		/// clicked at (1,2,0.3) stores (0.25,2,0), and this returns (1,2,0), dropping the sideways
		/// 0.3. It needs a current wall and an earlier GetWorldPos call.
		/// </summary>
		public Vector3 GetBuffPos(){
			Vector3 start = wall.StartCorner.transform.position;
			Vector3 end = wall.EndCorner.transform.position;
			Vector3 dir = (end - start).normalized;
			Vector3 p = start + dir * offsetPos.x * wall.Length;
			p.y = offsetPos.y;
			return p;
		}




        /// <summary>
        /// Unchecks the toggle instead of hiding the panel, leaving the close to whatever listens
        /// on the toggle; nothing happens if the panel is already hidden.
        /// </summary>
        private void CloseParamPanel()
        {
            if (panelParam.activeSelf)
            {
                 toggleParam.isOn = false;
            }
        }


        private void AcceptModify()
        {

            if (wall == null) return;

        }
		
		bool NeedUpdate(PrefabWallDecorateParam w1,PrefabWallDecorateParam w2)
		{
			return (w1.ShowStatus!=w2.ShowStatus||w1.Height!=w2.Height||w1.Thick!=w2.Thick||w1.Type!=w2.Type||w1.PrefabBundleID != w2.PrefabBundleID);
		}
		bool NeedUpdate(StraightWallDecorateParam w1,StraightWallDecorateParam w2)
		{
			return (w1.ShowStatus!=w2.ShowStatus||w1.Height!=w2.Height||w1.Thick!=w2.Thick||w1.Type!=w2.Type||w1.UseShadow!=w2.UseShadow||w1.EnableLeftShadow!=w2.EnableLeftShadow||w1.EnableRightShadow!=w2.EnableRightShadow||w1.RightTexBundleID!=w2.RightTexBundleID||w1.LeftTexBundleID != w2.LeftTexBundleID ||w1.UVMultiple[0]!=w2.UVMultiple[0]||w1.UVMultiple[1]!=w2.UVMultiple[1]||w1.LocalTopOffSet.x!=w2.LocalTopOffSet.x||w1.LocalTopOffSet.z!=w2.LocalTopOffSet.z);
		}



        public void OnParam(Toggle toggle)
        {
            if (toggle.isOn)
            {
                // The panel is moved to the position from GetDialogPos before it becomes visible.
                RectTransform rtPanelCmd = panelParam.transform as RectTransform;
                rtPanelCmd.anchoredPosition = GetDialogPos(rtPanelCmd);
                panelParam.SetActive(true);


				// Prefab walls expose only height, so their other rows are hidden and only
				// txtWallH is filled.
				if (prefabWall == true) {
					objMatW.SetActive (false);
					objMatH.SetActive (false);
					objWallT.SetActive (false);
					objLeanH.SetActive (false);
					objLeanV.SetActive (false);
					oldParam = wall.GetDecorateParam ();
					txtWallH.text = oldParam.Height.ToString ("F2");
				} else {
					oldParam = wall.GetDecorateParam ();
					// For non-prefab walls the parameters are taken as StraightWallDecorateParam.
					StraightWallDecorateParam decrateParam = oldParam as StraightWallDecorateParam;
					
					
					// Values are written with two decimals and each assignment fires its change
					// handler; the thickness and material handlers always rebuild the wall, while
					// the height and lean ones do so only if the rounded value differs, e.g. a
					// height of 2.756 shown as 2.76 is written back as 2.76.
					txtWallT.text = decrateParam.Thick.ToString ("F2");
					txtWallH.text = decrateParam.Height.ToString ("F2");

					
					
					txtMatW.text = decrateParam.UVMultiple [0].ToString ("F2");
					txtMatH.text = decrateParam.UVMultiple [1].ToString ("F2");
					txtLeanH.text = decrateParam.LocalTopOffSet.x.ToString ("F2");
					txtLeanV.text = decrateParam.LocalTopOffSet.z.ToString ("F2");
					
					
					objMatW.SetActive (true);
					objMatH.SetActive (true);
					objWallT.SetActive (true);
					objLeanH.SetActive (true);
					objLeanV.SetActive (true);

				}
            }
            else
            {
                AcceptModify();
                // Hiding is deferred to the end of the frame through the MiniMenu coroutine.
                StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(panelParam));
            }
        }



        public void OnAdd()
        {
            CloseParamPanel();

            if(wall!=null)
            {

            }
        }


        public void OnHide(Toggle toggle)
        {
            CloseParamPanel();
        }





        public void OnDelete()
        {
            CloseParamPanel();
        }



        void OnWallThickChange(string input)
        {
            // Empty or unparsable text, such as a lone minus sign while typing, is ignored and the
            // wall keeps its old value; parsing follows the current culture's number format.
            if (string.IsNullOrEmpty(input))
				return;
			float w;
			if (!float.TryParse (input, out w))
				return;

			// The cast to StraightManualWall matches OnParam showing this field only for
			// non-prefab walls; unlike height, the value is applied even when unchanged.
			StraightWallDecorateParam param = (wall as StraightManualWall).GetDecorateParam() as StraightWallDecorateParam;

			param.Thick = w;
			SetWallParam (param);
        }
        void OnWallHeightChange(string input)
        {
            if (string.IsNullOrEmpty(input))
                return;
            float h;
            if (float.TryParse(input, out h))
            {
                WallDecorateParam param = wall.GetDecorateParam();
                // Skipping an unchanged height avoids rebuilding the wall and the walls at its
                // corners when the field is refilled with the same value.
                if (param.Height != h)
                {
                    param.Height = h;
                    SetWallParam(param);
                }
            }
        }
        void OnMaterialWidthChange(string input)
        {
            if (string.IsNullOrEmpty(input))
                return;
			float w;
			if (!float.TryParse (input, out w))
				return;
			StraightWallDecorateParam param = (wall as StraightManualWall).GetDecorateParam() as StraightWallDecorateParam;

			// UVMultiple index 0 belongs to the material width field and index 1 to the material
			// height field.
			param.UVMultiple [0] = w;
			SetWallParam (param);
        }
        void OnMaterialHeightChange(string input)
        {
            if (string.IsNullOrEmpty(input))
                return;
			float h;
			if (!float.TryParse (input, out h))
				return;
			StraightWallDecorateParam param = (wall as StraightManualWall).GetDecorateParam() as StraightWallDecorateParam;
			param.UVMultiple [1] = h;
			SetWallParam (param);
        }

        Vector3 GetLocalOffSet(Wall wall, Vector3 topOffSet)
        {
            Vector3 right = Vector3.Cross(Vector3.up, wall.GetDirection());
            right.Normalize();

            Vector3 offSet = Vector3.zero;
            offSet.x = Vector3.Project(topOffSet, wall.GetDirection()).magnitude;
            offSet.z = Vector3.Project(topOffSet, right).magnitude;

            return offSet;
        }

        void OnLeanHChange(string input)
        {
            if (string.IsNullOrEmpty(input))
                return;

            float h;
            if (float.TryParse(input, out h))
            {
                StraightWallDecorateParam param = wall.GetDecorateParam() as StraightWallDecorateParam;
                // Horizontal lean is stored in LocalTopOffSet.x and vertical lean in
                // LocalTopOffSet.z; y is not edited here.
                if (param.LocalTopOffSet.x != h)
                {
                    param.LocalTopOffSet.x = h;
                    SetWallParam(param);
                }
            }
        }
        void OnLeanVChange(string input)
        {
            if (string.IsNullOrEmpty(input))
                return;
            float v;
            if (float.TryParse(input, out v))
            {
                StraightWallDecorateParam param = wall.GetDecorateParam() as StraightWallDecorateParam;
                if (param.LocalTopOffSet.z != v)
                {
                    param.LocalTopOffSet.z = v;
                    SetWallParam(param);
                }
            }
        }

        /// <summary>
        /// The order matters: the new parameters are applied first, then door and window
        /// information is rebuilt and their positions refreshed against the changed wall, and only
        /// then do both corners rebuild their walls.
        /// </summary>
        void SetWallParam(WallDecorateParam param)
        {
            wall.SetWallDecorateParam(param);
            wall.BuildAboutDoorOrWinsInfo();
            wall.RefreshDoorOrWinPos();
            wall.StartCorner.ReBuildAllWalls();
            wall.EndCorner.ReBuildAllWalls();
        }
    }
}
