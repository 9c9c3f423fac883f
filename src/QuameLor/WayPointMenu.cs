/*
 * Context menu for a selected way point, offering rename and delete. Show stores the way point and
 * closes any open rename panel, and OnRename positions the language-specific rename panel and
 * fills it with the current name. Every edit of the name field goes through OnChangeName, which
 * renames the way point at once unless WayPointManager reports the name as already used, in which
 * case a hint is shown instead.
 */
using UnityEngine;
using Dranonor;
using UnityEngine.UI;
using Beebyte.Obfuscator;

namespace QuameLor
{
    public class WayPointMenu : BaseMenu
    {
        public GameObject rename_cn;
        public GameObject rename_en;
        public GameObject panelRename;
        public Toggle toggleRename;

        /// <summary>
        /// Null while the menu is hidden.
        /// </summary>
        protected WayPoint wayPoint;
        private InputField txtName;
        private GameObject hints;
        protected override void Init()
        {
            base.Init();
            // Both language panels are hidden first, then one is chosen and its InputField and
            // Hints children are looked up, so the language must be set before Init runs.
            rename_cn.SetActive(false);
            rename_en.SetActive(false);
            menuTag = "WayPoint";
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
            txtName.onValueChange.AddListener(OnChangeName);
        }
        public override bool Show(bool show, Dranonor.BaseObject obj)
        {
            base.Show(show, obj);
            CloseRenamePanel();
            this.show = show;
            if (show)
            {
                wayPoint = obj as WayPoint;
                if (wayPoint == null)
                    Debug.LogError("WayPoint == null");
            }
            else
                wayPoint = null;

            return show;
        }
        public override Vector3 GetWorldPos()
        {
            if (wayPoint == null)
                return base.GetWorldPos();

            // The menu is anchored one unit above the way point.
            return wayPoint.transform.position + new Vector3(0, 1f, 0);
        }

        private void CloseRenamePanel()
        {
            // Checking panelRename first lets this run even when no panel has been chosen.
            if (panelRename && panelRename.activeSelf)
            {
                toggleRename.isOn = false;
            }
        }


        private void AcceptModify()
        {

            if (wayPoint == null) return;
        }
        
        public void OnRename(Toggle toggle)
        {
            if (toggle.isOn)
            {
                RectTransform rtPanelCmd = panelRename.transform as RectTransform;
                rtPanelCmd.anchoredPosition = GetDialogPos(rtPanelCmd);
                panelRename.SetActive(true);
                // Filling the field raises OnChangeName, which changes nothing because the text
                // equals the current name.
                txtName.text = wayPoint.name;
            }
            else
            {
                AcceptModify();
                StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(panelRename));
            }
        }
        public void OnDelect()
        {
            // Deletion is run as a command on the current floor plan through CommandManager.
            CommandManager.Instance.Execute(new CmdDeleteWayPoint(wayPoint, FloorPlan.current));
        }

        public void OnChangeName(string input)
        {
            string name = input;
            // Runs on every keystroke; an empty field or a missing way point leaves the name as it
            // is.
            if (string.IsNullOrEmpty(name) || wayPoint == null)
                return;
            if (name != wayPoint.name)
            {
                // A name already in use is not applied, and the hint stays visible until a unique
                // name is typed.
                if (WayPointManager.Instance.CheckSameName(name))
                {
                    hints.SetActive(true);
                }
                else
                {
                    wayPoint.SetName(name);
                    hints.SetActive(false);
                }
            }
        }
    }
}
