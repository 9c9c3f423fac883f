/*
 * Holds the viewpoint editor's panel objects and switches which of them are active: the outer
 * viewUI, the viewpoint and animation panels, the animation key panel, the preview and the play
 * menu. Start hides them all. The toggle handlers show a panel and recolour the toggle's label.
 * The key panel and the animation panel are kept mutually exclusive.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dranonor
{
    public class ViewPointUI : MonoBehaviour
    {
        public static ViewPointUI Instance { get; private set; }

        public GameObject viewUI;
        public GameObject viewPoint;
        public GameObject viewAnim;
        public GameObject viewKey;
        public GameObject preview;
        public GameObject playMenu;

        RectTransform rectTrans;

        void Awake()
        {
            Instance = this;

            rectTrans = viewUI.GetComponent<RectTransform>();
            // Subscribes to screen changes only when a GUIManager exists.
            if (GUIManager.Instance)
            {
                GUIManager.Instance.OnScreenChanged += ScreenChanged;
            }
        }

        void Start()
        {
            viewUI.SetActive(false);
            viewPoint.SetActive(false);
            viewAnim.SetActive(false);
            viewKey.SetActive(false);
            preview.SetActive(false);
            playMenu.SetActive(false);

            // Called once with the current size, since the event reports only later changes.
            ScreenChanged(Screen.width, Screen.height);
        }

        void ScreenChanged(int screenWidth, int screenHeight)
        {
        }

        #region UI 按钮事件
        public void ShowVeiwPointUI(bool show)
        {
            viewUI.SetActive(show);
            // Closing the key panel here also reactivates the animation panel through
            // ShowViewKeyPanel.
            if (viewKey.activeSelf)
            {
                ShowViewKeyPanel(false);
            }

            // When neither list panel is showing, the viewpoint panel is opened so the editor has
            // content.
            if (!viewPoint.activeSelf && !viewAnim.activeSelf)
            {
                viewPoint.SetActive(true);
            }

            if(show)
            {
                // The play menu is given one position while the editor is open and another when it
                // is closed.
                ViewPointAnimPlayMenu.Instance.SetMenuPos(375);
            }
            else
            {
                ViewPointAnimPlayMenu.Instance.SetMenuPos(35);
            }
        }

        public void ShowViewPointPanel(Toggle toggle)
        {
            // The panel is touched only when its state differs from the toggle.
            if (toggle.isOn != viewPoint.activeSelf)
            {
                viewPoint.SetActive(toggle.isOn);
            }

            if (toggle.isOn)
            {
                // The label takes one colour while the toggle is on and another while it is off.
                Text text = toggle.transform.FindChild("Label").GetComponent<Text>();
                text.color = new Color(0.25f, 0.6f, 0.92f, 1f);
            }
            else
            {
                Text text = toggle.transform.FindChild("Label").GetComponent<Text>();
                text.color = new Color(0.1f, 0.1f, 0.1f, 1f);
            }    
        }

        public void ShowViewAnimPanel(Toggle toggle)
        {
            if (toggle.isOn != viewAnim.activeSelf)
            {
                viewAnim.SetActive(toggle.isOn);
            }

            // Any change of the animation toggle closes the key panel.
            viewKey.SetActive(false);

            if (toggle.isOn)
            {
                Text text = toggle.transform.FindChild("Label").GetComponent<Text>();
                text.color = new Color(0.25f, 0.6f, 0.92f, 1f);
            }
            else
            {
                Text text = toggle.transform.FindChild("Label").GetComponent<Text>();
                text.color = new Color(0.1f, 0.1f, 0.1f, 1f);
            } 
        }

        public void ShowViewKeyPanel(bool show)
        {
            // The key panel and the animation panel take turns: showing one hides the other.
            viewKey.SetActive(show);
            viewAnim.SetActive(!show);
        }

        public void ShowViewPointPreviewPanel(bool show)
        {
            preview.SetActive(show);
        }

        public bool IsShowViewPintUI()
        {
            return viewUI.activeSelf;
        }
        #endregion
    }
}
