using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Dranonor
{
    /// <summary>
    /// Owner of the interface. Under its object it keeps three roots: PanelRoot for the
    /// immediate-mode panels (GUIPanel), UIRoot, the canvas that the uGUI prefabs go under, and
    /// BillboardRoot, the canvas of the labels that follow scene objects. It draws the panels by
    /// depth, tells whether the mouse is over any interface, and reports screen size changes.
    /// </summary>
    public class GUIManager : MonoBehaviour
    {
        public delegate void ScreenChangedHandler(int screenWidth, int screenHeight);

        /// <summary>
        /// Raised with the new size whenever the screen size changes.
        /// </summary>
        public event ScreenChangedHandler OnScreenChanged;

        public static GUIManager Instance { get; private set; }

        public GameObject PanelRoot { get; private set; }
        public GameObject UIRoot { get; private set; }
        public GameObject BillboardRoot { get; private set; }

        List<GUIPanel> panels = new List<GUIPanel>();

        int screenWidth;
        int screenHeight;

        void Awake()
        {
            Instance = this;

            PanelRoot = CreateRoot("PanelRoot", false);
            UIRoot = CreateRoot("UIRoot", true);
            BillboardRoot = CreateRoot("BillboardRoot", true);

            screenWidth = Screen.width;
            screenHeight = Screen.height;
        }

        /// <summary>
        /// Finds the named child or makes it. A canvas root gets a screen-space canvas, a scaler
        /// and a raycaster, as the uGUI prefabs expect of their parent, and the "UI" layer, where
        /// Placemark.getUIRoot stops.
        /// </summary>
        GameObject CreateRoot(string rootName, bool canvas)
        {
            Transform tf = transform.Find(rootName);
            GameObject go = tf != null ? tf.gameObject : new GameObject(rootName);
            go.transform.SetParent(transform, false);
            if (canvas)
            {
                go.layer = LayerMask.NameToLayer("UI");
                if (go.GetComponent<RectTransform>() == null)
                    go.AddComponent<RectTransform>();
                Canvas cv = go.GetComponent<Canvas>();
                if (cv == null)
                    cv = go.AddComponent<Canvas>();
                cv.renderMode = RenderMode.ScreenSpaceOverlay;
                if (go.GetComponent<CanvasScaler>() == null)
                    go.AddComponent<CanvasScaler>();
                if (go.GetComponent<GraphicRaycaster>() == null)
                    go.AddComponent<GraphicRaycaster>();
            }
            return go;
        }

        /// <summary>
        /// The panels that the prefabs held on their root, by prefab name less its language suffix:
        /// the code looks these up (Instance) and never adds them. The other prefabs' panels are
        /// added by their callers.
        /// </summary>
        static readonly Dictionary<string, System.Type> prefabPanels = new Dictionary<string, System.Type>
        {
            { "PlanSettingPanel", typeof(GallaTo.PlanSettingPanel) },
            { "BaseMapPanel", typeof(GallaTo.BaseMapPanel) },
            { "ExportDcvPanel", typeof(GallaTo.ExportDcvPanel) },
            { "AutoSavePanel", typeof(GallaTo.AutoSavePanel) },
            { "PropListPanel", typeof(PropListPanel) },
            { "KeyValuePanel", typeof(KeyValuePanel) },
            { "SearchPanel", typeof(SearchPanel) },
            { "TooltipsCanvas", typeof(Tooltips) },
        };

        /// <summary>
        /// Loads a uGUI prefab through Resources and puts a copy under UIRoot, named after the
        /// prefab. A prefab the project lacks gives an empty object of that name, with the panel
        /// the prefab held (prefabPanels), which makes the controls it reads.
        /// </summary>
        public GameObject AddUI(string path)
        {
            string uiName = path.Substring(path.LastIndexOf('/') + 1);

            GameObject prefab = Resources.Load<GameObject>(path);
            GameObject ui = prefab != null ? (GameObject)Instantiate(prefab) : new GameObject(uiName);
            ui.name = uiName;
            if (ui.GetComponent<RectTransform>() == null)
                ui.AddComponent<RectTransform>();
            ui.transform.SetParent(UIRoot.transform, false);
            System.Type panel;
            if (prefabPanels.TryGetValue(uiName.Replace("_en", string.Empty), out panel) && ui.GetComponent(panel) == null)
                ui.AddComponent(panel);
            return ui;
        }

        /// <summary>
        /// Creates a panel on its own object under PanelRoot and lays it out for the screen.
        /// </summary>
        public T AddPanel<T>() where T : GUIPanel
        {
            GameObject go = new GameObject(typeof(T).Name);
            go.transform.SetParent(PanelRoot.transform, false);
            T panel = go.AddComponent<T>();
            panels.Add(panel);
            panel.CalculateRect();
            return panel;
        }

        /// <summary>
        /// Lays every panel out again, in the order they were added, so a panel can use the size
        /// of one added before it.
        /// </summary>
        public void RecalculateRect()
        {
            panels.RemoveAll(p => p == null);
            for (int i = 0; i < panels.Count; i++)
            {
                panels[i].CalculateRect();
            }
        }

        /// <summary>
        /// True while the mouse is over a visible panel or over a uGUI element.
        /// </summary>
        public bool IsMouseOverAny()
        {
            if (EventSystem.current != null && EventSystem.current.IsPointerOverGameObject())
                return true;

            Vector2 guiPoint = new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y);
            for (int i = 0; i < panels.Count; i++)
            {
                GUIPanel panel = panels[i];
                if (panel != null && panel.enabled && panel.gameObject.activeInHierarchy && panel.IsPointOver(guiPoint))
                    return true;
            }
            return false;
        }

        /// <summary>
        /// True while a text field has the keyboard: an immediate-mode field, or a uGUI input
        /// field that is selected and focused.
        /// </summary>
        public bool IsInputingText()
        {
            if (GUIUtility.keyboardControl != 0)
                return true;

            if (EventSystem.current != null)
            {
                GameObject selected = EventSystem.current.currentSelectedGameObject;
                if (selected != null)
                {
                    InputField input = selected.GetComponent<InputField>();
                    if (input != null && input.isFocused)
                        return true;
                }
            }
            return false;
        }

        void Update()
        {
            if (Screen.width != screenWidth || Screen.height != screenHeight)
            {
                screenWidth = Screen.width;
                screenHeight = Screen.height;

                RecalculateRect();
                if (OnScreenChanged != null)
                    OnScreenChanged(screenWidth, screenHeight);
            }
        }

        /// <summary>
        /// Draws the enabled panels, lowest depth first. The sort is stable, so panels of the same
        /// depth keep the order they were added in.
        /// </summary>
        void OnGUI()
        {
            panels.RemoveAll(p => p == null);

            List<GUIPanel> order = new List<GUIPanel>(panels.Count);
            for (int i = 0; i < panels.Count; i++)
            {
                if (panels[i].enabled && panels[i].gameObject.activeInHierarchy)
                    order.Add(panels[i]);
            }

            for (int i = 1; i < order.Count; i++)
            {
                GUIPanel p = order[i];
                int j = i - 1;
                while (j >= 0 && order[j].Depth > p.Depth)
                {
                    order[j + 1] = order[j];
                    j--;
                }
                order[j + 1] = p;
            }

            for (int i = 0; i < order.Count; i++)
            {
                order[i].DrawPanel();
            }
        }
    }
}
