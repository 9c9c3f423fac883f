/*
 * Creates, tracks and removes named UI widgets described by JSON. CreateWidget builds a root
 * object with its own overlay Canvas, has JsonToUGUI build the widget chosen by "type" under it,
 * records the widget in the dictionary for its kind and parents the root under GUIManager's UI
 * root. SetProperty finds a widget by name and writes a JSON value to a property path through
 * Util. DestroyWidget destroys the root and drops the name from every dictionary, and a name
 * already in WidgetDict is refused on create.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;
namespace Dranonor
{

    public class WidgetManager : MonoBehaviour
    {
        /// <summary>
        /// Set by Awake, so it is null until this component has woken; a later instance replaces
        /// it.
        /// </summary>
        public static WidgetManager Instance { get; private set; }
        /// <summary>
        /// Root objects by widget name; each typed dictionary below holds the widget component
        /// under the same name.
        /// </summary>
        Dictionary<string, GameObject> WidgetDict = new Dictionary<string, GameObject>();
        Dictionary<string, WidgetText> WidgetTextDict = new Dictionary<string, WidgetText>();
        Dictionary<string, WidgetButton> WidgetButtonDict = new Dictionary<string, WidgetButton>();
        Dictionary<string, WidgetToggle> WidgetToggleDict = new Dictionary<string, WidgetToggle>();
        Dictionary<string, WidgetImage> WidgetImageDict = new Dictionary<string, WidgetImage>();
        Dictionary<string, WidgetProgress> WidgetProgressDict = new Dictionary<string, WidgetProgress>();
        private Sprite spriteLine;
        public Sprite DefaultSpriteLine
        {
            get { return spriteLine; }
        }
        void Awake()
        {
            Instance = this;
            // Loaded once and exposed through DefaultSpriteLine.
            spriteLine = Resources.Load<Sprite>("uGUI/PropListPanel/横线");
        }

        public void CreateWidget(string name, JsonData jsonData)
        {
            if (WidgetDict.ContainsKey(name))
            {
                //对应名称的GameObject实例已经存在
                InfoPushPanel.Instance.ShowInfo("[" + name + "]已经存在不", 5);
                return;
            }

            GameObject root = new GameObject(name);
            // Each widget gets its own screen-space overlay canvas; the GraphicRaycaster lets its
            // buttons and toggles receive pointer input.
            Canvas canvas = root.AddComponent<Canvas>();
            canvas.pixelPerfect = true;
            GraphicRaycaster rc = root.AddComponent<GraphicRaycaster>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            string content = string.Empty;
            if (jsonData.ContainsKey("caption"))
            {
                content = jsonData["caption"].ToString();
            }
            // A missing or empty caption falls back to the widget name; for example, name "title"
            // with no caption shows "title".
            if (string.IsNullOrEmpty(content))
            {
                content = name;
            }
            string type = string.Empty;
            if (jsonData.ContainsKey("type"))
            {
                type = jsonData["type"].ToString();
            }
            if (type == "text")
            {
                WidgetText text = JsonToUGUI.CreateText(content, jsonData, root.transform);
                text.text = content;
                WidgetTextDict.Add(name, text);

            }
            else if (type == "image")
            {
                // The coroutine body runs up to its first yield inside StartCoroutine, so the
                // image exists and is registered before CreateWidget returns. jsonData needs an
                // "image" key holding a Resources path.
                StartCoroutine(IECreateImage(content, jsonData, root.transform));
            }
            else if (type == "button")
            {
                WidgetButton button = JsonToUGUI.CreateButton(content, jsonData, root.transform);
                WidgetButtonDict.Add(name, button);
            }
            else if (type == "progressBar")
            {
                WidgetProgress progress = JsonToUGUI.CreateProgress(content, null, jsonData, root.transform);

                WidgetProgressDict.Add(name, progress);
            }
            else if (type == "toggle")
            {
                WidgetToggle toggle = JsonToUGUI.CreateToggle(content, null, jsonData, root.transform);
                WidgetToggleDict.Add(name, toggle);

            }
            // Any non-empty type, even one that no branch above handles, registers the root and
            // parents it under the UI root. Such a root has no typed entry, so SetProperty reports
            // it as not found.
            if (!string.IsNullOrEmpty(type))
            {
                GameObject uiRoot = GUIManager.Instance.UIRoot;
                root.transform.SetParent(uiRoot.transform);
                WidgetDict.Add(name, root);
            }

        }

        private IEnumerator IECreateImage(string name, JsonData jsonData, Transform parent)
        {

            Sprite sprite = Resources.Load<Sprite>(jsonData["image"].ToString());
            WidgetImage image = JsonToUGUI.CreateImage(name, sprite, jsonData, parent);
            // Keyed by the parent's name, which is the root created with the widget name.
            WidgetImageDict.Add(parent.name, image);
            yield return null;
        }
        /// <summary>
        /// Destroying the root also destroys the widget under it; an unknown name does nothing.
        /// </summary>
        public void DestroyWidget(string name)
        {
            if (WidgetDict.ContainsKey(name))
            {
                Destroy(WidgetDict[name]);
                WidgetDict.Remove(name);
            }
            if (WidgetTextDict.ContainsKey(name))
            {
                WidgetTextDict.Remove(name);
            }
            if (WidgetButtonDict.ContainsKey(name))
            {
                WidgetButtonDict.Remove(name);
            }
            if (WidgetImageDict.ContainsKey(name))
            {
                WidgetImageDict.Remove(name);
            }
            if (WidgetProgressDict.ContainsKey(name))
            {
                WidgetProgressDict.Remove(name);
            }
            if (WidgetToggleDict.ContainsKey(name))
            {
                WidgetToggleDict.Remove(name);
            }
        }

        public void SetProperty(string name, string property, JsonData value)
        {
            UnityEngine.Object widget = null;
            // Each typed dictionary is checked in turn; a name can sit in at most one of them
            // because CreateWidget refuses a name that is already taken.
            if (WidgetTextDict.ContainsKey(name))
            {
                widget = WidgetTextDict[name];

            }
            if (WidgetButtonDict.ContainsKey(name))
            {
                widget = WidgetButtonDict[name];
            }
            if (WidgetImageDict.ContainsKey(name))
            {

                widget = WidgetImageDict[name];
            }
            if (WidgetProgressDict.ContainsKey(name))
            {
                widget = WidgetProgressDict[name];
            }
            if (WidgetToggleDict.ContainsKey(name))
            {
                widget = WidgetToggleDict[name];
            }

            if (widget != null)
            {

                // Util turns the JSON value into a plain object before it is written to the
                // property path on the widget component.
                System.Object val = Util.GetValueByJsonData(value);
                Util.SetPropertyByPath(widget, property, val);
            }
            else
            {
                Debug.LogError(" Widget [" + name + "] Not found");
            }
        }


    }

}
