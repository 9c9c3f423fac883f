using UnityEngine;
using UnityEngine.UI;

namespace Dranonor
{
    /// <summary>
    /// The notice strip of the uGUI prefab "InfoPushPanel": ShowInfo puts a message up for some
    /// seconds, after which the panel hides itself. The message goes into the Text under the
    /// child "Info", made when the prefab lacks it.
    /// </summary>
    public class InfoPushPanel : MonoBehaviour
    {
        public static InfoPushPanel Instance { get; private set; }

        Text infoText;

        /// <summary>
        /// Seconds the current message stays up; 0 while none is timed.
        /// </summary>
        float showTime;
        float shownFor;

        void Awake()
        {
            Instance = this;
            infoText = GUIPanel.FindOrMake<Text>(transform, "Info");
        }

        void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        /// <summary>
        /// Shows info for the given seconds; a time of 0 or less keeps it up until Show(false).
        /// </summary>
        public void ShowInfo(string info, float time)
        {
            infoText.text = info;
            showTime = time > 0f ? time : 0f;
            shownFor = 0f;
            gameObject.SetActive(true);
        }

        public void Show(bool show)
        {
            if (!show)
            {
                showTime = 0f;
                shownFor = 0f;
            }
            gameObject.SetActive(show);
        }

        void Update()
        {
            if (showTime <= 0f)
                return;

            shownFor += Time.deltaTime;
            if (shownFor >= showTime)
            {
                Show(false);
            }
        }
    }
}
