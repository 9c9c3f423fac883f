/*
 * Shows a one-line alert with one of three icons and hides it again after a set time. Awake
 * publishes the component as the static Instance. Init looks up the canvas, the first child as
 * root, the Info text and the three icons lazily, the first time show or showInfo runs. showInfo
 * shows the root, picks the icon, sets the text and starts the timer, and Update counts that timer
 * down and then clears and hides the panel.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dranonor
{
    public class AlertPanel : MonoBehaviour
    {
        /// <summary>
        /// Slots are indexed by icon type: 0 info, 1 warning, 2 error, as filled in Init.
        /// </summary>
        private Image[] Icons = new Image[3];

        private Canvas AlertPanelCanvas;
        private RectTransform root;
        private Text infoText;

        public static AlertPanel Instance { get; private set; }

        private void Start()
        {
            // show(false) runs Init first, so Icons is filled before setType touches it.
            show(false);
            setType(0);
        }

        private void Awake()
        {
            Instance = this;
        }

        private void Init()
        {
            // A blank prefab (one the project lacks) gets the canvas, root, text and icons the panel looks for.
            if (transform.childCount == 0)
            {
                gameObject.AddComponent<Canvas>();
                Transform r = new GameObject("Root", typeof(RectTransform)).transform;
                r.SetParent(transform, false);
                new GameObject("Info").AddComponent<Text>().transform.SetParent(r, false);
                Transform icons = new GameObject("Icons", typeof(RectTransform)).transform;
                icons.SetParent(r, false);
                foreach (string icon in new string[] { "info", "warning", "error" })
                    new GameObject(icon).AddComponent<Image>().transform.SetParent(icons, false);
            }
            AlertPanelCanvas = GetComponent<Canvas>();
            root = transform.GetChild(0).GetComponent<RectTransform>();
            infoText = transform.GetChild(0).FindChild("Info").GetComponent<Text>();

            Icons[0] = transform.Find("Root/Icons/info").GetComponent<Image>();
            Icons[1] = transform.Find("Root/Icons/warning").GetComponent<Image>();
            Icons[2] = transform.Find("Root/Icons/error").GetComponent<Image>();
        }
        //是否显示
        public void show(bool isShow)
        {
            if (AlertPanelCanvas == null)
            {
                Init();
            }

            // Only the root child is toggled; this object stays active, so Update keeps running
            // while the alert is hidden.
            root.gameObject.SetActive(isShow);
        }

        public void setPos(float x, float y)
        {
            root.anchoredPosition = new Vector3(x, y, 0);
        }
        //ICONS
        public void setType(int type)
        {
            // Exactly one icon is enabled for types 0 to 2; any other value, e.g. 5, disables all
            // three.
            for (int i = 0; i < Icons.Length; i++)
            {
                if (type == i)
                    Icons[i].enabled = true;
                else
                    Icons[i].enabled = false;
            }
        }
        //Text
        public void setInfo(string info)
        {
            infoText.text = info;
        }

        public void showInfo(int type, string text,float time)
        {
            if (AlertPanelCanvas == null)
            {
                Init();
            }

            show(true);
            setType(type);
            setInfo(text);
            StartTimer(time);
        }

        /// <summary>
        /// An endTime of 0 means no timer is running, so showInfo with time 0 leaves the alert up
        /// until show(false) is called.
        /// </summary>
        private float endTime = 0;
        private float deltaTime = 0;

        private void StartTimer(float time)
        {
            endTime = time;
            deltaTime = 0;
        }

        private void Update()
        {
            if(endTime != 0)
            {
                // Example: with time 3, frame deltas accumulate until deltaTime passes 3, and the
                // next frame clears the text and hides the panel.
                if(deltaTime < endTime)
                {
                    deltaTime += Time.deltaTime;
                }else if (deltaTime > endTime)
                {
                    endTime = 0;
                    deltaTime = 0;
                    setInfo(string.Empty);
                    show(false);
                }
            }
        }

    }
}
