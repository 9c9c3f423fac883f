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
            infoText = FindText("Info");
        }

        void OnDestroy()
        {
            if (Instance == this)
                Instance = null;
        }

        Text FindText(string childName)
        {
            Transform tf = transform.Find(childName);
            if (tf == null)
            {
                GameObject go = new GameObject(childName);
                go.AddComponent<RectTransform>();
                go.transform.SetParent(transform, false);
                tf = go.transform;
            }
            Text text = tf.GetComponent<Text>();
            if (text == null)
                text = tf.gameObject.AddComponent<Text>();
            return text;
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
