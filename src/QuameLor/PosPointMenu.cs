/*
 * Context menu for a PosPoint, offering rename and delete. Init picks the Chinese or English
 * rename panel by Language.language and hooks the name field to OnChangeName. Show stores the
 * target point and closes any open rename panel. Rename and delete run as CommandManager commands,
 * with LineTool checking for duplicate names and whether deletion is allowed.
 */
using UnityEngine;
using UnityEngine.UI;
using Dranonor;

namespace QuameLor
{
    public class PosPointMenu : BaseMenu
    {
        public GameObject rename_cn;
        public GameObject rename_en;

        protected PosPoint posPoint;
        public GameObject panelRename;
        public Toggle toggleRename;
        InputField txtName;
        GameObject hints;

        protected override void Init()
        {
            base.Init();
            rename_cn.SetActive(false);
            rename_en.SetActive(false);
            menuTag = "PosPoint";

            // Only the chosen panel is used afterwards; both stay hidden until OnRename opens one.
            if (Language.language == "cn")
            {
                panelRename = rename_cn;
            }
            else
            {
                panelRename = rename_en;
            }

            txtName = panelRename.transform.FindChild("InputField").GetComponent<InputField>();
            hints = panelRename.transform.FindChild("Hints").gameObject;
            hints.SetActive(false);
            // onValueChange fires on every edit, so each keystroke that forms a new, unused name
            // renames the point at once.
            txtName.onValueChange.AddListener(OnChangeName);
        }

        public override bool Show(bool show, BaseObject obj)
        {
            base.Show(show, obj);
            // Closed before the target changes, so a panel left open from the previous point does
            // not stay on screen.
            CloseRenamePanel();
            this.show = show;
            if (show)
            {
                posPoint = obj as PosPoint;
                if (posPoint == null)
                {
                    Debug.LogError("PosPoint == null");
                }
            }
            else
            {
                posPoint = null;
            }
            return show;
        }

        public override Vector3 GetWorldPos()
        {
            if (posPoint == null)
            {
                return base.GetWorldPos();
            }

            // Anchors the menu one unit above the point; with no point, the base position is used.
            return posPoint.transform.position + new Vector3(0, 1, 0);
        }

        private void CloseRenamePanel()
        {
            // Turning the toggle off, rather than hiding the panel directly, goes through the
            // toggle's value-changed listeners.
            if (panelRename && panelRename.activeSelf)
            {
                toggleRename.isOn = false;
            }
        }

        private void AcceptModify()
        {
            if (posPoint == null)
            {
                return;
            }
        }

        public void OnRename(Toggle toggle)
        {
            if (toggle.isOn)
            {
                RectTransform dialog = panelRename.transform as RectTransform;
                dialog.anchoredPosition = GetDialogPos(dialog);
                panelRename.SetActive(true);
                // Setting the text raises onValueChange with the current name, which OnChangeName
                // ignores because it equals posPoint.name.
                txtName.text = posPoint.name;
            }
            else
            {
                AcceptModify();
                // The panel is closed at the end of the frame through MiniMenu's coroutine, not at
                // once.
                StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(panelRename));
            }
        }

        public void OnDelect()
        {
            // The delete command runs only when LineTool accepts the request, and it is given the
            // current floor plan.
            if (LineTool.Instance.RequestDelete(posPoint))
            {
                CommandManager.Instance.Execute(new CmdDeletePosPoint(posPoint, FloorPlan.current));
            }
        }


        public void OnChangeName(string input)
        {
            string newName = input;
            // An empty field is ignored, so clearing the text never renames the point to an empty
            // name.
            if (string.IsNullOrEmpty(newName) || posPoint == null)
            {
                return;
            }
            if (newName != posPoint.name)
            {
                string tips = LineTool.Instance.CheckSameName(posPoint, newName);
                // A result from CheckSameName (the line's id) shows the hint and skips the rename.
                // An empty result renames and hides the hint.
                if (!string.IsNullOrEmpty(tips))
                {
                    hints.SetActive(true);
                }
                else
                {
                    CommandManager.Instance.Execute(new CmdRenamePosPoint(posPoint, newName));
                    hints.SetActive(false);
                }
            }
        }
    }
}
