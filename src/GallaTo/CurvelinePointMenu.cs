/*
 * Context menu for a single point of a curve line. Show stores the point, and the parameter panel
 * shows and edits its user ID. Delete removes the point, or the whole line when that line has only
 * two vertices. A trimmed empty ID clears the point's ID, and a free ID is set by command. An ID
 * owned by another object is refused: the field is reverted, a message is shown and the owner
 * flashes.
 */
using Dranonor;
using UnityEngine;
using UnityEngine.UI;

namespace GallaTo
{
    public class CurvelinePointMenu : BaseMenu
    {
        public GameObject panelParam_cn = null;
        public GameObject panelParam_en = null;
        /// <summary>
        /// Chosen in Init from the two language variants.
        /// </summary>
        public GameObject panelParam = null;
        public Toggle toggleParam = null;

        public InputField txtUserID = null;
        public InputField txtName = null;
        /// <summary>
        /// Set by Show when the shown object is a CurveLinePoint, otherwise null.
        /// </summary>
        protected CurveLinePoint clPoint;

        protected override void Init()
        {
            base.Init();
            this.menuTag = "CurveLinePoint";

            if (Language.language == "cn")
            {
                this.panelParam = this.panelParam_cn;
            }
            else {
                this.panelParam = this.panelParam_en;
            }

            // Child paths here are txt_UserID and txt_Name under the chosen panel.
            txtUserID = panelParam.transform.FindChild("txt_UserID/input").GetComponent<InputField>();
            txtName = panelParam.transform.FindChild("txt_Name/input").GetComponent<InputField>();

            // Both fields react only at end of edit and not on every keystroke.
            this.txtUserID.onEndEdit.AddListener(this.OnUserIDChange);
            this.txtName.onEndEdit.AddListener(this.OnNameChange);
        }

        public override bool CheckType(BaseObject bo)
        {
            return bo.TagString == "CurveLinePoint";
        }

        public override bool Show(bool show, BaseObject obj) {
            base.Show(show, obj);

            CloseParamPanel();
            // Also records the show flag in the inherited field.
            this.show = show;
            if (show)
            {
                clPoint = obj as CurveLinePoint;
                if (clPoint == null) {
                    Debug.LogError("curvelinePoint == null");
                }
            }
            else
            {
                clPoint = null;
            }
            return show;
        }

        public override Vector3 GetWorldPos()
        {
            if (clPoint == null) {
                return base.GetWorldPos();
            }
            // The menu follows the point's own position.
            return clPoint.GetPosition();
        }

        private void CloseParamPanel() {
            if (panelParam.activeSelf)
            {
                toggleParam.isOn = false;
            }
        }

        private void AcceptModify() {
            if (clPoint == null) {
                return;
            }
        }

        public void OnParam(Toggle toggle)
        {

            if (toggle.isOn)
            {
                RectTransform rt = this.panelParam.transform as RectTransform;
                rt.anchoredPosition = this.GetDialogPos(rt);
                this.panelParam.SetActive(true);
                // Only the user ID is loaded into the panel; the name field is not filled.
                if (clPoint)
                {
                    // UserID is assigned as it is, without the empty-string fallback used when
                    // reverting.
                    txtUserID.text = clPoint.UserID;
                }

                if (SimpleHandle.Instance)
                {
                    //启动与关闭分枝的焦点操作柄
                    SimpleHandle.Instance.Enabled(false);
                }
            }
            else
            {
                this.AcceptModify();

                StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(this.panelParam));
                if (SimpleHandle.Instance)
                {
                    SimpleHandle.Instance.Enabled(true);
                }
            }
        }
        public void OnDelete() {
            if (clPoint != null) {
                // The point's parent is cast to CurveLine, and the selection is cleared before any
                // command runs.
                CurveLine line = clPoint.ParentObject as CurveLine;
                Selector.Instance.ClearSelection();
                // Two vertices is the smallest line kept. Removing one more would leave a single
                // vertex, so the line itself is destroyed. With three or more vertices only this
                // point is deleted.
                if (line.Vertices.Count == 2)
                {
                    CommandManager.Instance.Execute(new CmdDestoryCurveLine(line));
                }
                else {
                    CommandManager.Instance.Execute(new CmdDelCurveLinePoint(clPoint));
                }               
            }
        }

        public void OnUserIDChange(string newID)
        {
            string str = newID.Trim();
            if (string.IsNullOrEmpty(str))
            {
                // Clearing runs a command only when the stored ID differs from empty.
                if (this.clPoint.UserID != str)
                {
                    CommandManager.Instance.Execute(new CmdChangeUserID(this.clPoint, string.Empty));
                }
                return;
            }

            // If the lookup finds this point itself, its ID is unchanged and nothing is done.
            BaseObject bo = UserObjectManager.Instance.FindObject(str);
            if (bo == null)
            {
                if (this.clPoint.UserID != str)
                {
                    CommandManager.Instance.Execute(new CmdChangeUserID(this.clPoint, str));
                }
            }
            else
            {
                if (bo != this.clPoint)//ID重复
                {
                    //撤回,还原为UserID旧值
                    this.txtUserID.text = string.IsNullOrEmpty(this.clPoint.UserID) ? string.Empty : this.clPoint.UserID;
                    if (InfoPushPanel.Instance != null)
                    {
                        InfoPushPanel.Instance.ShowInfo(Language.get("存在同名的自定义ID : ") + str, 3f);
                    }
                    else
                    {
                        Debug.Log("存在同名的UserID : " + str);
                    }

                    // Flashes the object that holds the duplicate ID so it can be found.
                    ColorFlash cf = bo.gameObject.AddComponent<ColorFlash>();
                    cf.id = bo.ID;
                }
            }
        }

        public void OnNameChange(string input)
        { }
    }
}
