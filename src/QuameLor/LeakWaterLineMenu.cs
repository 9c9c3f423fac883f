/*
 * Context menu for a leak water line, tracking one selected segment. oldSeg holds that segment's
 * index, with -1 meaning none. Update watches the line's selected segment. When it changes, Update
 * reloads the alarm length into the input and asks MiniMenu to move to the new segment's centre.
 * The parameter panel shows that length and the line's pickable and hidden display settings.
 */
using Dranonor;
using UnityEngine;
using UnityEngine.UI;

namespace QuameLor
{
    public class LeakWaterLineMenu : BaseMenu
    {
        public GameObject panelParam_cn;
        public GameObject panelParam_en;
        public GameObject panelParam;
        public Toggle toggleParam;
        private LeakWaterLine waterLine;
        private float oldLen;
        /// <summary>
        /// -1 is the sentinel for "no segment tracked"; Update and GetWorldPos both test for it.
        /// </summary>
        private int oldSeg = -1;
        private InputField txtLen;
        protected Toggle tglViewHidden;
        protected Toggle tglViewPick;

        protected override void Init()
        {
            base.Init();

            menuTag = "LeakWaterLineMenu";

            // Any language other than "cn" gets the English panel. Unlike the floor menu, there is
            // no null check after this choice.
            if (Language.language == "cn")
                panelParam = panelParam_cn;
            else
                panelParam = panelParam_en;

            txtLen = panelParam.transform.Find("txt_warmlen/input").GetComponent<InputField>();
            txtLen.onValueChange.AddListener(OnChangeLen);

            tglViewPick = panelParam.transform.FindChild("tgl_viewPickup").GetComponent<Toggle>();
            tglViewHidden = panelParam.transform.FindChild("tgl_viewVisible").GetComponent<Toggle>();

            tglViewHidden.onValueChanged.AddListener(OnViewHidden);
            tglViewPick.onValueChanged.AddListener(OnViewSelect);
        }

        void Start()
        {
            panelParam.SetActive(false);
        }

        void Update()
        {
            // Runs only while a segment is tracked and the line's selection has moved to another
            // index. It reloads the length for the new segment and re-anchors the menu there.
            if (oldSeg != -1 && oldSeg != waterLine.SegmentSelectedIndex)
            {
                AcceptModify();
                oldSeg = waterLine.SegmentSelectedIndex;

                oldLen = waterLine.GetAlarmLengthBySegIndex(oldSeg);
                txtLen.text = oldLen.ToString("F2");

                MiniMenu.Instance.UpdateWorldPos();
            }
        }

        /// <summary>
        /// Anchors the menu at the tracked segment's centre, or at the base position when no
        /// segment is tracked.
        /// </summary>
        public override Vector3 GetWorldPos()
        {
            if (oldSeg != -1)
            {
                return waterLine.GetSegCenter(oldSeg);
            }
            return base.GetWorldPos();
        }

        /// <summary>
        /// Returns true only when showing and the object is a LeakWaterLine. Hiding resets oldSeg
        /// to -1, which stops Update's segment tracking.
        /// </summary>
        public override bool Show(bool show, BaseObject obj)
        {
            base.Show(show, obj);

            CloseParamPanel();
            if (show)
            {
                waterLine = obj as LeakWaterLine;
            }
            else
            {
                waterLine = null;
                oldSeg = -1;
            }

            if (waterLine != null)
            {
                oldSeg = waterLine.SegmentSelectedIndex;
                return true;
            }
            return false;
        }
        void CloseParamPanel()
        {
            if (panelParam.activeSelf)
                toggleParam.isOn = false;
        }
        void AcceptModify()
        {
            if (waterLine == null)
                return;

            float newlen;
            // Text that does not parse as a float ends the method without further comparison.
            if (!float.TryParse(txtLen.text, out newlen))
                return;
            if (NeedUpdate(newlen, waterLine.GetAlarmLengthBySegIndex(oldSeg)))
            {
            }
        }

        /// <summary>
        /// Exact float inequality: 1.0 and 1.0000001 count as different.
        /// </summary>
        bool NeedUpdate(float v1, float v2)
        {
            if (v1 != v2)
                return true;
            return false;
        }

        /// <summary>
        /// Opening the panel also moves MiniMenu's world position to the segment centre before
        /// placing the dialog, and disables SimpleHandle while the panel is open. Closing the panel
        /// re-enables SimpleHandle.
        /// </summary>
        public void OnParam(Toggle toggle)
        {
            if (toggle.isOn)
            {
                oldSeg = waterLine.SegmentSelectedIndex;
                oldLen = waterLine.GetAlarmLengthBySegIndex(oldSeg);
                txtLen.text = oldLen.ToString("F2");
                tglViewPick.isOn = SceneLoader.Instance.GetDisplaySetting().GetPickable(waterLine.ID);
                tglViewHidden.isOn = SceneLoader.Instance.GetDisplaySetting().GetHidden(waterLine.ID);
                MiniMenu.Instance.WorldPos = waterLine.GetSegCenter(oldSeg);
                RectTransform rt = panelParam.transform as RectTransform;
                rt.anchoredPosition = GetDialogPos(rt);
                panelParam.SetActive(true);
                if (SimpleHandle.Instance) SimpleHandle.Instance.Enabled(false);

            }
            else
            {
                AcceptModify();
                StartCoroutine(MiniMenu.Instance.CloseMenuOnEndFrame(panelParam));
                if (SimpleHandle.Instance) SimpleHandle.Instance.Enabled(true);
            }
        }

        public void OnAdd()
        {
            CloseParamPanel();
            if (waterLine != null)
            {
                Debug.Log("TODO...");
            }

        }
        void OnChangeLen(string input)
        {
            if (string.IsNullOrEmpty(input))
                return;
            float number;
            if (float.TryParse(input, out number))
            {
            }
        }

        /// <summary>
        /// Pickable and hidden flags are stored per object ID in the scene's display settings.
        /// </summary>
        public void OnViewSelect(bool togle)
        {
            SceneLoader.Instance.GetDisplaySetting().SetPickable(waterLine.ID, togle);
        }
        public void OnViewHidden(bool togle)
        {
            SceneLoader.Instance.GetDisplaySetting().SetHidden(waterLine.ID, togle);

        }
    }
}
