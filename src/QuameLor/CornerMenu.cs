/*
 * Right-click menu for a wall corner. Show binds the picked WallCorner, and the parameter toggle
 * either opens a language-specific panel near the menu or closes it at the end of the frame. Both
 * remove actions close the panel and switch to "SelectState" before they look at the corner.
 */
using UnityEngine;
using UnityEngine.UI;
using Dranonor;
using QuameLor;

namespace QuameLor
{
    /// <summary>
    /// 墙角右键菜单
    /// </summary>
    public class CornerMenu : BaseMenu
    {
        public GameObject panelParam_cn;
        public GameObject panelParam_en;
        public GameObject panelParam;
        public Toggle toggleParam;

        private WallCorner corner;

        protected override void Init()
        {
            base.Init();
            menuTag = "WallCorner";

            // Any language value other than "cn" gets the English panel.
            if (Language.language == "cn")
            {
                panelParam = panelParam_cn;
            }
            else
            {
                panelParam = panelParam_en;
            }
        }

        void Start()
        {
            panelParam.SetActive(false);
        }

        public override bool Show(bool show, BaseObject obj)
        {
            base.Show(show, obj);

            // This runs before corner is replaced, so anything triggered by clearing the toggle
            // still sees the previous corner.
            CloseParamPanel();

            if (show)
            {
                corner = obj as WallCorner;
                if (corner == null)
                {
                    Debug.Log("corner == null");
                }
            }
            else
            {
                corner = null;
            }
            return show;
        }

        /// <summary>
        /// 关闭参数面板
        /// </summary>
        void CloseParamPanel()
        {
            // Clears the toggle rather than deactivating the panel, so closing goes through the
            // toggle.
            if (panelParam.activeSelf)
            {
                toggleParam.isOn = false;
            }
        }

        void AcceptModify()
        {
            if (corner == null)
            {
                return;
            }

        }

        public void OnParam(Toggle toggle)
        {
            if (toggle.isOn)
            {
                RectTransform rt = panelParam.transform as RectTransform;
                // The panel is placed with GetDialogPos before it becomes visible.
                rt.anchoredPosition = GetDialogPos(rt);

                panelParam.SetActive(true);
            }
            else
            {
                AcceptModify();
                StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(panelParam));
            }
        }

        public void OnRemove()
        {
            CloseParamPanel();

            // The state switch happens whether or not a corner is bound.
            StateManager.Instance.ChangeState("SelectState");

            if (corner != null)
            {
                // A corner joined to exactly two walls is left alone; any other wall count,
                // including zero or one, goes on to OnDelete.
                if (corner.Walls.Count != 2)
                {
                    OnDelete();
                }
            }
        }

        public void OnDelete()
        {
            CloseParamPanel();

            StateManager.Instance.ChangeState("SelectState");
            if (corner != null)
            {
            }
        }
    }
}
