using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// Hint strip at the bottom centre of the screen. ShowInfo puts up a line of text, with an
    /// optional second line, for some seconds or until HidePanel; ShowImage shows a picture the
    /// same way. Showing an empty text hides the panel.
    /// </summary>
    public class PromptPanel : GUIPanel
    {
        public static PromptPanel Instance { get; private set; }

        string info = string.Empty;
        string subInfo = string.Empty;
        Texture2D image;

        /// <summary>
        /// Seconds left before the prompt hides itself; 0 or less keeps it up.
        /// </summary>
        float timeLeft;
        bool timed;

        GUIStyle infoStyle;
        GUIStyle subStyle;

        const int stripHeight = 60;
        const int bottomMargin = 20;

        public bool isShow
        {
            get { return !string.IsNullOrEmpty(info) || image != null; }
        }

        void Awake()
        {
            Instance = this;
            panelWidth = 600;
            panelHeight = stripHeight;

            infoStyle = new GUIStyle();
            infoStyle.alignment = TextAnchor.MiddleCenter;
            infoStyle.fontSize = 16;
            infoStyle.normal.textColor = Color.white;

            subStyle = new GUIStyle(infoStyle);
            subStyle.fontSize = 12;
        }

        public override void CalculateRect()
        {
            if (image != null)
            {
                panelWidth = Mathf.Max(image.width, 1);
                panelHeight = Mathf.Max(image.height, 1);
            }
            else
            {
                panelWidth = 600;
                panelHeight = stripHeight;
            }
            int x = (Screen.width - panelWidth) / 2;
            int y = Screen.height - panelHeight - bottomMargin;
            rcPanel = new Rect(x, y, panelWidth, panelHeight);
        }

        /// <summary>
        /// Shows info until HidePanel or the next prompt.
        /// </summary>
        public void ShowInfo(string info)
        {
            ShowInfo(info, string.Empty, 0f);
        }

        /// <summary>
        /// Shows info for time seconds; 0 or less keeps it up.
        /// </summary>
        public void ShowInfo(string info, float time)
        {
            ShowInfo(info, string.Empty, time);
        }

        /// <summary>
        /// Shows info with a second, smaller line under it, for time seconds.
        /// </summary>
        public void ShowInfo(string info, string subInfo, float time)
        {
            this.image = null;
            this.info = info == null ? string.Empty : info;
            this.subInfo = subInfo == null ? string.Empty : subInfo;
            StartTimer(time);
            CalculateRect();
        }

        /// <summary>
        /// Shows the picture of the given type for time seconds instead of text.
        /// </summary>
        public void ShowImage(PromptImageType type, float time)
        {
            info = string.Empty;
            subInfo = string.Empty;
            image = Resources.Load<Texture2D>("GUI/PromptPanel/" + type.ToString());
            StartTimer(time);
            CalculateRect();
        }

        public void HidePanel()
        {
            info = string.Empty;
            subInfo = string.Empty;
            image = null;
            timed = false;
        }

        void StartTimer(float time)
        {
            timed = time > 0f;
            timeLeft = time;
        }

        void Update()
        {
            if (!timed)
                return;
            timeLeft -= Time.deltaTime;
            if (timeLeft <= 0f)
                HidePanel();
        }

        public override bool IsPointOver(Vector2 point)
        {
            return isShow && base.IsPointOver(point);
        }

        public override void DrawGUI()
        {
            if (!isShow)
                return;

            Rect rc = new Rect(0, 0, rcPanel.width, rcPanel.height);
            if (image != null)
            {
                GUI.DrawTexture(rc, image);
                return;
            }

            GUI.Box(rc, string.Empty);
            if (string.IsNullOrEmpty(subInfo))
            {
                GUI.Label(rc, info, infoStyle);
            }
            else
            {
                GUI.Label(new Rect(0, 0, rc.width, rc.height * 0.6f), info, infoStyle);
                GUI.Label(new Rect(0, rc.height * 0.6f, rc.width, rc.height * 0.4f), subInfo, subStyle);
            }
        }
    }
}
