using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Dranonor
{
    public class AlarmPanel : MonoBehaviour
    {
        public Canvas AlarmPanelCanvas;
        public Text[] Texts;
        public Image logo;
        public Vector3 ParentSize;
        public Placement parentPlacement;
        public RectTransform Root;
        private string UserId = string.Empty;

        public bool IsMouseOverAny()
        {
            if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
                return true;

            return false;
        }

        public void SetTitle(string title)
        {
            UserId = title;
            Texts[0].text = title;
        }

        public void SetInfo(string text)
        {
            Texts[1].text = text;
        }

        private void Update()
        {
            if (this.gameObject.activeSelf)
            {
                Vector3 wpos = parentPlacement.transform.position;
                wpos.y += ParentSize.y + 1.73f;
                Vector3 pos = Camera.main.WorldToScreenPoint(wpos);
                this.transform.position = pos;
            }
        }

        public void MoreClick()
        {
            Selector.Instance.delayUpdateTime = 0.5f;
#if UNITY_WEBPLAYER&&!UNITY_EDITOR
            Application.ExternalCall("uModel.externalInterface", "数据点", UserInfo.sceneID, "告警", UserId);
#endif
        }
    }

    public class DataInfoPanel : MonoBehaviour
    {
        public Text TitleUI;

        public Text[] InfoUIs;

        public static DataInfoPanel Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
        }

        private void Start()
        {
            Show(false);
        }

        public void Show(bool bShow)
        {
            gameObject.SetActive(bShow);
        }

        public void DefaultValues()
        {
            for (int i = 0; i < InfoUIs.Length; i += 2)
            {
                InfoUIs[i + 0].text = string.Empty;
                InfoUIs[i + 1].text = string.Empty;
            }
        }

        public void SetParam(string title, List<string> infos)
        {
            DefaultValues();
            TitleUI.text = title;
            for (int i = 0; i < infos.Count; i += 2)
            {
                if (i < InfoUIs.Length - 1)
                {
                    InfoUIs[i].text = infos[i];
                    InfoUIs[i + 1].text = infos[i + 1];
                }
            }
        }

        public void SetParam(string title, string info)
        {
            DefaultValues();
            TitleUI.text = title;
            InfoUIs[1].text = info;
        }

        public void MoreClick()
        {
            Selector.Instance.delayUpdateTime = 0.5f;
#if UNITY_WEBPLAYER&&!UNITY_EDITOR
            Application.ExternalCall("uModel.externalInterface", "数据点", UserInfo.sceneID, "信息", TitleUI.text);
#endif
        }

        public void CloseClick()
        {
            Show(false);
        }
    }

    public class DataPointPanel : MonoBehaviour
    {
        public Canvas DataPointPanelCanvas;

        public Text[] Texts;
        public Image[] ImagePanels;
        public Sprite[] Sprites;
        public Button[] Buttons;
        public Image logo;

        private string UserId = string.Empty;

        private string UserType = string.Empty;
        public Vector3 ParentSize;
        public Placement parentPlacement;
        public RectTransform Root;

        public bool IsMouseOverAny()
        {
            if (UnityEngine.EventSystems.EventSystem.current.IsPointerOverGameObject())
                return true;

            return false;
        }

        public void SetIcon(string icon)
        {
            int index = int.Parse(icon);
            if (index >= DefaultResources.MonitorIconSprites.Length)
            {
                index = 0;
            }
            logo.sprite = DefaultResources.MonitorIconSprites[index];
        }

        public void SetType(string t)
        {
            UserType = t;
        }

        public void SetTitle(string title)
        {
            UserId = title;
            Texts[0].text = title;
        }

        public void SetID(string uid, string text)
        {
            UserId = uid;
            SetInfo(text);
        }

        public void SetInfo(string text)
        {
            Texts[1].text = text;
        }

        public void MoreClick()
        {
            Selector.Instance.delayUpdateTime = 0.5f;
#if UNITY_WEBPLAYER&&!UNITY_EDITOR
            Application.ExternalCall("uModel.externalInterface", "数据点", UserInfo.sceneID, UserType, UserId);
#endif
        }

        private void Update()
        {
            if (this.gameObject.activeSelf)
            {
                Vector3 wpos = parentPlacement.transform.position;
                wpos.y += ParentSize.y + 1.73f;
                Vector3 pos = Camera.main.WorldToScreenPoint(wpos);
                Root.transform.position = pos;
            }
        }
    }
}
