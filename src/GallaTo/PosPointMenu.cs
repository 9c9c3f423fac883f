/*
 * Context menu for a position point. Init picks the Chinese or English rename panel and wires its
 * input field. Show remembers the target point and closes any open rename panel. The rename toggle
 * opens the panel filled with the current name. Each change in the input field is checked against
 * other names through LineTool and applied through a CmdRenamePosPoint command. A clash shows the
 * hint instead. Delete asks LineTool first and then executes CmdDeletePosPoint on the current
 * floor plan.
 */
using Dranonor;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace GallaTo
{
    public class PosPointMenu : BaseMenu
    {
        public GameObject rename_cn;
        public GameObject rename_en;
        public GameObject panelRename;
        public Toggle toggleRename;

        protected PosPoint posPoint;
        private InputField txtName;
        private GameObject hints;

        protected override void Init()
        {
            base.Init();
            // Both language variants start hidden; the selected one appears only when the rename
            // toggle is switched on.
            rename_cn.SetActive(false);
            rename_en.SetActive(false);
            menuTag = "PosPoint";
            if (Language.language == "cn")
            {
                panelRename = this.rename_cn;
            }
            else
            {
                panelRename = this.rename_en;
            }
            // The chosen panel must have children named "InputField" and "Hints".
            txtName = panelRename.transform.FindChild("InputField").GetComponent<InputField>();
            hints = panelRename.transform.FindChild("Hints").gameObject;
            hints.SetActive(false);
            // onValueChange fires on every edit, so renaming is attempted while the user types,
            // not only on submit.
            txtName.onValueChange.AddListener(OnChangeName);
        }

        public override bool Show(bool show, BaseObject obj)
        {
            base.Show(show, obj);
            // Any open rename panel is switched off before the target changes, so it never stays
            // open for a different point.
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
            // The menu is anchored one unit above the point.
            return posPoint.transform.position + new Vector3(0, 1, 0);
        }

        void CloseRenamePanel()
        {
            if (panelRename && panelRename.activeSelf)
            {
                toggleRename.isOn = false;
            }
        }

        void AcceptModify()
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
                RectTransform sp = panelRename.transform as RectTransform;
                sp.anchoredPosition = GetDialogPos(sp);
                panelRename.SetActive(true);
                // Setting the text fires OnChangeName, but the name equals the point's own name,
                // so nothing is renamed.
                txtName.text = posPoint.name;
            }
            else
            {
                AcceptModify();
                // The panel is closed through MiniMenu's end-of-frame coroutine rather than being
                // deactivated here.
                StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(panelRename));
            }
        }

        public void OnDelect()
        {
            //This Pos-point point may be referenced by other elements. We should check it first.
            if (LineTool.Instance.RequestDelete(posPoint))
            {
                // Deletion runs as a command object that carries the point and the current floor
                // plan.
                CommandManager.Instance.Execute(new CmdDeletePosPoint(posPoint, FloorPlan.current));
            }
        }

        public void OnChangeName(string input)
        {
            string newName = input;
            // An empty field is ignored, so clearing the text never renames the point.
            if (string.IsNullOrEmpty(newName) || posPoint == null)
            {
                return;
            }
            if (newName != posPoint.name)
            {
                // A result (the line's id) means another point holds the name: the hint shows and
                // nothing is renamed. An empty result applies the typed name.
                string newName1 = LineTool.Instance.CheckSameName(posPoint, newName);
                if (!string.IsNullOrEmpty(newName1))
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
