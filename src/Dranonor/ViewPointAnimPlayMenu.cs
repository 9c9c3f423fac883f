using UnityEngine;
using UnityEngine.UI;

namespace Dranonor
{
    /// <summary>
    /// The small bar that is up while a viewpoint animation plays, with pause, continue and stop
    /// buttons (children "btn_pause", "btn_continue", "btn_stop", made when the prefab lacks
    /// them). It hides itself when the animation ends. CanShow, set by the page, keeps it away
    /// altogether; SetMenuPos moves it sideways, clear of the viewpoint panel when that is open.
    /// </summary>
    public class ViewPointAnimPlayMenu : MonoBehaviour
    {
        public static ViewPointAnimPlayMenu Instance { get; private set; }

        bool canShow = true;
        bool paused;

        GameObject pauseObj;
        GameObject continueObj;

        public bool CanShow
        {
            get { return canShow; }
            set
            {
                canShow = value;
                if (!canShow)
                    gameObject.SetActive(false);
            }
        }

        void Awake()
        {
            Instance = this;
            Button pause = GUIPanel.FindOrMake<Button>(transform, "btn_pause");
            Button cont = GUIPanel.FindOrMake<Button>(transform, "btn_continue");
            Button stop = GUIPanel.FindOrMake<Button>(transform, "btn_stop");
            pauseObj = pause.gameObject;
            continueObj = cont.gameObject;
            pause.onClick.AddListener(OnClickPause);
            cont.onClick.AddListener(OnClickContinue);
            stop.onClick.AddListener(OnClickStop);
        }

        /// <summary>
        /// Shows the bar for a starting animation, unless CanShow is off; false hides it.
        /// </summary>
        public void ShowPlayMenu(bool show)
        {
            paused = false;
            pauseObj.SetActive(true);
            continueObj.SetActive(false);
            gameObject.SetActive(show && canShow);
        }

        /// <summary>
        /// Puts the bar x pixels from the left edge.
        /// </summary>
        public void SetMenuPos(float x)
        {
            RectTransform rt = transform as RectTransform;
            if (rt != null)
            {
                Vector2 pos = rt.anchoredPosition;
                pos.x = x;
                rt.anchoredPosition = pos;
            }
        }

        void OnClickPause()
        {
            SnapshotAnimTools.Instance.PauseOp();
            paused = true;
            pauseObj.SetActive(false);
            continueObj.SetActive(true);
        }

        void OnClickContinue()
        {
            SnapshotAnimTools.Instance.ContinueOp();
            paused = false;
            pauseObj.SetActive(true);
            continueObj.SetActive(false);
        }

        void OnClickStop()
        {
            SnapshotAnimTools.Instance.Stop();
            ShowPlayMenu(false);
        }

        void Update()
        {
            // A finished animation takes the bar away; a paused one keeps it.
            if (!paused && SnapshotAnimTools.Instance != null && SnapshotAnimTools.Instance.IsPlayOk())
            {
                ShowPlayMenu(false);
            }
        }
    }
}
