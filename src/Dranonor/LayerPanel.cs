/*
 * Builds a layer panel from JSON: a title band, a content band and columns of toggles, with each
 * toggle running command JSON through CommandManager when it is checked or unchecked. Build stores
 * the JSON and starts IECreateLayer. That coroutine reads sizes, position, pivot and colours,
 * instantiates the LayerPanel prefab, and adds the backgrounds, group titles and toggles. It
 * records each toggle under its item name in toggleDic, then positions the panel and parents it to
 * the GUIManager UI root. Update re-runs SetPos whenever the screen size changes, and ChangeItem
 * lets other code flip a toggle by name.
 */
using LitJson;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Dranonor
{
    public class LayerPanel : MonoBehaviour
    {
        /// <summary>
        /// When true, SetPos measures negative pos values back from the right or bottom screen
        /// edge; it is set from the JSON key turnWhenNegative.
        /// </summary>
        private bool turnWhenNegative;
        public JsonData jsonDataRoot;
        private GameObject layerPanelObject;
        private Canvas layerObject;

        private GameObject layerRoot;
        private RectTransform layerRRT;
        /// <summary>
        /// Maps an item name to its toggle; IECreateLayer fills it once per item and
        /// DestroyLayerPanel clears it.
        /// </summary>
        private Dictionary<string, Toggle> toggleDic = new Dictionary<string, Toggle>();

        public Dictionary<string, Toggle> ToggleDic
        {
            get { return toggleDic; }
        }

        /// <summary>
        /// Replaced by the JSON width and height during the build; its x is split evenly between
        /// the groups.
        /// </summary>
        private Vector3 layerSize = new Vector3(200, 300);

        // 按钮初始化
        private Vector3 panelPos = Vector3.zero;
        /// <summary>
        /// Configured panel position from pos or presetPos: values up to 1 are screen fractions and
        /// larger ones are pixels (see SetPos).
        /// </summary>
        private Vector3 initPos = Vector3.zero;

        //屏幕分辨率
        private Vector2 laseScreen = Vector2.zero;
        //屏幕分辨率
        private Vector2 nowScreen = Vector2.zero;

        private void Update ()
        {
            // The comparison runs before the size is read, so a resolution change is read in one
            // frame and the panel moves in the next; on the first frame both sizes are zero. If
            // this happens before Build, SetPos returns early and the build's own SetPos call
            // places the panel.
            if (nowScreen != laseScreen)
            {
                SetPos();
                laseScreen = nowScreen;
            }

            nowScreen.x = Screen.width;
            nowScreen.y = Screen.height;
        }

        public void ShowPanel(bool bl)
        {
            // Valid only after Build has created layerPanelObject.
            layerPanelObject.SetActive(bl);
        }

        public bool ActiveSelf()
        {
            return layerPanelObject.activeSelf;
        }

        public void ChangeItem(string key, bool state)
        {
            // Unknown keys are ignored. Setting isOn to a new value fires the toggle's
            // onValueChanged, so the item's checkCmds or unCheckCmds run just as on a click.
            if (toggleDic.ContainsKey(key))
            {
                toggleDic[key].isOn = state;
            }
        }

        private void SetPos()
        {
            // Nothing is configured before Build, so there is no position to apply.
            if (null == jsonDataRoot)
                return;

            float width = Screen.width;
            float height = Screen.height;
            float x = 0;
            float y = 0;
            // Values of 1 or less are screen fractions: x 0.5 on a 1920-wide screen gives 960.
            // Anything above 1 is used as a pixel offset unchanged.
            if (initPos.x <= 1)
            {
                x = width * initPos.x;
            }
            else
            {
                x = initPos.x;
            }

            if (initPos.y <= 1)
            {
                y = height * initPos.y;
            }
            else
            {
                y = initPos.y;
            }

            // Overrides the fraction rule for negative values: with width 1920 and pos x -250, x
            // becomes 1920 - 250 = 1670, an offset from the right edge.
            if (turnWhenNegative)
            {
                if (initPos.x < 0)
                {
                    x = width + initPos.x;
                }
                if (initPos.y < 0)
                {
                    y = height + initPos.y;
                }
            }

            panelPos.x = x;
            // The root is anchored to the top-left corner, so y is negated to move the panel down
            // from the top.
            panelPos.y = -y;

            if (layerRRT)
            {
                layerRRT.anchoredPosition = panelPos;
            }
        }

        public void DestroyLayerPanel()
        {
            // Removes the built panel and forgets all toggles, then destroys the LayerPanel
            // component on the GUIManager UI root object.
            if (layerPanelObject)
            {
                Destroy(layerPanelObject);
            }
            toggleDic.Clear();
            GameObject uGUI = GUIManager.Instance.UIRoot;

            LayerPanel lp = uGUI.GetComponent<LayerPanel>();
            Destroy(lp);
        }

        public void Build(JsonData json)
        {
            this.jsonDataRoot = json;
            // Unity runs a coroutine up to its first yield inside StartCoroutine, and the whole
            // build comes before the single yield. The panel therefore exists once this call
            // returns.
            StartCoroutine(IECreateLayer());
        }

        private IEnumerator IECreateLayer()
        {
            string panelName = "图层面板";
            // Size defaults to 100 by 100. The keys Width and Height are read second, so they take
            // precedence over bgWidth and bgHeight. titleHeight defaults to 45.
            float bgWidth = jsonDataRoot.ContainsKey("bgWidth") ? float.Parse(jsonDataRoot["bgWidth"].ToString()) : 100;
            float bgHeight = jsonDataRoot.ContainsKey("bgHeight") ? float.Parse(jsonDataRoot["bgHeight"].ToString()) : 100;
            bgWidth = jsonDataRoot.ContainsKey("Width") ? float.Parse(jsonDataRoot["Width"].ToString()) : bgWidth;
            bgHeight = jsonDataRoot.ContainsKey("Height") ? float.Parse(jsonDataRoot["Height"].ToString()) : bgHeight;
            float titleHeight = jsonDataRoot.ContainsKey("titleHeight") ? float.Parse(jsonDataRoot["titleHeight"].ToString()) : 45;
            Vector2 drawPos = Vector2.zero;
            // Both keys hold an [x, y] array; presetPos is read after pos and wins when both are
            // present.
            if (jsonDataRoot.ContainsKey("pos"))
            {
                JsonData drawPosArray = jsonDataRoot["pos"];
                initPos = new Vector2(float.Parse(drawPosArray[0].ToString()), float.Parse(drawPosArray[1].ToString()));
            }
            if (jsonDataRoot.ContainsKey("presetPos"))
            {
                JsonData drawPosArray = jsonDataRoot["presetPos"];
                initPos = new Vector2(float.Parse(drawPosArray[0].ToString()), float.Parse(drawPosArray[1].ToString()));
            }
            if (jsonDataRoot.ContainsKey("turnWhenNegative"))
            {
                bool.TryParse(jsonDataRoot["turnWhenNegative"].ToString(), out turnWhenNegative);
            }
            // The pivot defaults to the top-left corner. The alignment keys move it, and an
            // unrecognised string leaves that axis unchanged. It is applied to the root only at
            // the end.
            Vector2 pivot = new Vector2(0, 1);
            if (jsonDataRoot.ContainsKey("verticalAlignment"))
            {
                string vertical = jsonDataRoot["verticalAlignment"].ToString();
                if (vertical == "TOP")
                {
                    pivot.y = 1;
                }
                else if (vertical == "CENTER")
                {
                    pivot.y = 0.5f;
                }
                else if (vertical == "BOTTOM")
                {
                    pivot.y = 0;
                }
            }
            if (jsonDataRoot.ContainsKey("horizontalAlignment"))
            {
                string horizontal = jsonDataRoot["horizontalAlignment"].ToString();
                if (horizontal == "LEFT")
                {
                    pivot.x = 0;
                }
                else if (horizontal == "CENTER")
                {
                    pivot.x = 0.5f;
                }
                else if (horizontal == "RIGHT")
                {
                    pivot.x = 1;
                }
            }
            // Colour arrays hold components from 0 to 1. Four entries give RGBA; any other count
            // reads the first three, with alpha 1.
            Color colorTitle = new Color(0.305f, 0.647f, 0.991f);
            if (jsonDataRoot.ContainsKey("colorTitle"))
            {
                JsonData fcolor = jsonDataRoot["colorTitle"];
                if (fcolor.Count == 4)
                {
                    colorTitle = new Color(float.Parse(fcolor[0].ToString()), float.Parse(fcolor[1].ToString()), float.Parse(fcolor[2].ToString()), float.Parse(fcolor[3].ToString()));
                }
                else
                {
                    colorTitle = new Color(float.Parse(fcolor[0].ToString()), float.Parse(fcolor[1].ToString()), float.Parse(fcolor[2].ToString()));
                }
            }

            Color colorContent = Color.white;
            if (jsonDataRoot.ContainsKey("colorContent"))
            {
                JsonData fcolor = jsonDataRoot["colorContent"];
                if (fcolor.Count == 4)
                {
                    colorContent = new Color(float.Parse(fcolor[0].ToString()), float.Parse(fcolor[1].ToString()), float.Parse(fcolor[2].ToString()), float.Parse(fcolor[3].ToString()));
                }
                else
                {
                    colorContent = new Color(float.Parse(fcolor[0].ToString()), float.Parse(fcolor[1].ToString()), float.Parse(fcolor[2].ToString()));
                }
            }
            GameObject togglePrefab = Resources.Load<GameObject>("uGUI/Prefabs/LayerPanelToggle");
            GameObject bors = Resources.Load<GameObject>("uGUI/Prefabs/LayerPanel");
            // The prefab needs a Canvas on its top object and a child named Root, which holds
            // every generated element.
            layerPanelObject = Instantiate(bors);
            layerPanelObject.name = panelName;
            layerRoot = layerPanelObject.transform.FindChild("Root").gameObject;//布局
            layerRoot.transform.localScale = Vector3.one;
            layerObject = layerPanelObject.GetComponent<Canvas>();
            layerObject.pixelPerfect = true;
            layerRRT = layerRoot.GetComponent<RectTransform>();
            // Root is anchored top-left, which matches the negative y that SetPos writes.
            layerRRT.anchorMin = new Vector2(0, 1);
            layerRRT.anchorMax = new Vector2(0, 1);
            layerSize = new Vector2(bgWidth, bgHeight);
            layerRRT.sizeDelta = layerSize;

            //创建图层面板上部分的图片背景
            GameObject backgroundPlane1 = new GameObject("背景1");
            // The title band is bgWidth wide and titleHeight tall, at the top of Root.
            backgroundPlane1.transform.SetParent(layerRoot.transform);
            backgroundPlane1.transform.localPosition = Vector3.zero;
            backgroundPlane1.transform.localScale = Vector3.one;
            WidgetImage image1 = backgroundPlane1.AddComponent<WidgetImage>();
            image1.color = colorTitle;
            image1.gameObject.layer = LayerMask.NameToLayer("UI");
            RectTransform imgrt1 = image1.GetComponent<RectTransform>();
            imgrt1.anchorMin = new Vector2(0, 1);
            imgrt1.anchorMax = new Vector2(0, 1);
            imgrt1.pivot = new Vector2(0, 1);
            imgrt1.sizeDelta = new Vector2(bgWidth, titleHeight);


            //创建图层面板下部分的图片背景
            GameObject backgroundPlane2 = new GameObject("背景2");
            backgroundPlane2.transform.SetParent(layerRoot.transform);
            // The content band starts titleHeight below the top and fills the rest: a height of
            // 300 with a 45 title gives 255.
            backgroundPlane2.transform.localPosition = new Vector3(0, -titleHeight, 0);
            backgroundPlane2.transform.localScale = Vector3.one;
            WidgetImage image2 = backgroundPlane2.AddComponent<WidgetImage>();
            image2.color = colorContent;
            image2.gameObject.layer = LayerMask.NameToLayer("UI");
            RectTransform imgrt2 = image2.GetComponent<RectTransform>();
            imgrt2.anchorMin = new Vector2(0, 1);
            imgrt2.anchorMax = new Vector2(0, 1);
            imgrt2.pivot = new Vector2(0, 1);
            imgrt2.sizeDelta = new Vector2(bgWidth, bgHeight - titleHeight);


            //生成组号
            if (jsonDataRoot.ContainsKey("groups"))
            {

                JsonData groups = jsonDataRoot["groups"];
                // Groups share the width equally as columns: 300 wide with 3 groups gives 100 per
                // column. An empty groups array skips the loop.
                float groupWidth = layerSize.x / groups.Count;
                for (int i = 0; i < groups.Count; i++)
                {
                    int itemY = 50;
                    // Each group is read as a JSON object with the keys name, textConfig, the two
                    // text-alignment flags, itemHeight and items.
                    var group = groups[i].Inst_Object as IDictionary<string, JsonData>;
                    Color fontColor = Color.black;
                    if (group.ContainsKey("fontColor"))
                    {
                        JsonData fcolor = group["fontColor"];
                        if (fcolor.Count == 4)
                        {
                            fontColor = new Color(float.Parse(fcolor[0].ToString()), float.Parse(fcolor[1].ToString()), float.Parse(fcolor[2].ToString()), float.Parse(fcolor[3].ToString()));
                        }
                        else
                        {
                            fontColor = new Color(float.Parse(fcolor[0].ToString()), float.Parse(fcolor[1].ToString()), float.Parse(fcolor[2].ToString()));
                        }
                    }

                    float itemHeight = 25;
                    if (group.ContainsKey("itemHeight"))
                    {
                        // Defaults to 25. A value that fails to parse leaves itemHeight at 0,
                        // because TryParse zeroes its out argument.
                        float.TryParse(group["itemHeight"].ToString(), out itemHeight);
                    }
                    //生成组内的Title
                    if (group.ContainsKey("name"))
                    {
                        string title = group["name"].ToString();

                        JsonData textConfig = new JsonData();
                        // Without a textConfig, the title gets size 14 and opaque black text.
                        if (group.ContainsKey("textConfig"))
                        {
                            textConfig = group["textConfig"];
                        }
                        else
                        {
                            textConfig["fontSize"] = "14";
                            JsonData array = new JsonData();
                            array.SetJsonType(JsonType.Array);
                            array.Add(0);
                            array.Add(0);
                            array.Add(0);
                            array.Add(1);
                            textConfig["fontColor"] = array;
                        }


                        WidgetText text = JsonToUGUI.CreateText(title, textConfig, layerRoot.transform);
                        // Titles are centred unless the group supplies either text-alignment key.
                        if (!group.ContainsKey("verticalTextAlignment") && !group.ContainsKey("horizontalTextAlignment"))
                        {
                            text.alignment = 
                            TextAnchor.MiddleCenter;
                        }
                        // Each title spans its column in the title band, and column i starts at i
                        // * groupWidth.
                        text.transform.localPosition = new Vector3(i * groupWidth , 0, 0);
                        text.rectTransform.sizeDelta = new Vector2(groupWidth, titleHeight);
                        text.text = title;
                    }

                    //生成组内的Item
                    if (group.ContainsKey("items"))
                    {
                        JsonData items = group["items"];
                        for (int idx = 0; idx < items.Count; idx++)
                        {
                            JsonData item = items[idx];
                            Color listFontColor = Color.black;
                            if (item.ContainsKey("fontColor"))
                            {
                                JsonData fcolor = item["fontColor"];
                                if (fcolor.Count == 4)
                                {
                                    listFontColor = new Color(float.Parse(fcolor[0].ToString()), float.Parse(fcolor[1].ToString()), float.Parse(fcolor[2].ToString()), float.Parse(fcolor[3].ToString()));
                                }
                                else
                                {
                                    listFontColor = new Color(float.Parse(fcolor[0].ToString()), float.Parse(fcolor[1].ToString()), float.Parse(fcolor[2].ToString()));
                                }
                            }


                            // Items without a name are skipped entirely. A missing or empty
                            // caption falls back to the name.
                            if (item.ContainsKey("name"))
                            {
                                string itemName = item["name"].ToString();
                                string caption = string.Empty;

                                if (item.ContainsKey("caption"))
                                {
                                    caption = item["caption"].ToString();
                                }

                                if (caption == string.Empty)
                                {
                                    caption = itemName;
                                }

                                //生成Toggle
                                GameObject toggle = Instantiate(togglePrefab);
                                toggle.transform.SetParent(layerRoot.transform);
                                Toggle wt = toggle.GetComponent<Toggle>();
                                RectTransform trt = wt.GetComponent<RectTransform>();
                                trt.pivot = new Vector2(0, 1);
                                trt.anchorMin = new Vector2(0, 1);
                                trt.anchorMax = new Vector2(0, 1);
                                // The width is 10 less than the column, and the toggle is offset
                                // 10 from the column's left edge below.
                                trt.sizeDelta = new Vector2(groupWidth - 10, itemHeight);

                                //调整高度
                                Transform bt = trt.GetChild(0);
                                // Toggles taller than 50 get their first child, and that child's
                                // first child, resized to half the item height, e.g. 30 by 30 for
                                // 60.
                                if (itemHeight > 50f)
                                {
                                    RectTransform btr = bt.GetComponent<RectTransform>();
                                    btr.sizeDelta = new Vector2(itemHeight / 2f, itemHeight / 2f);

                                    Transform btm = bt.GetChild(0);
                                    RectTransform btmr = btm.GetComponent<RectTransform>();
                                    btmr.sizeDelta = new Vector2(itemHeight / 2f, itemHeight / 2f);
                                }

                                if (item.ContainsKey("initCmds"))
                                {
                                    JsonData initCmds = item["initCmds"];
                                    if (null != initCmds)
                                    {
                                        // initCmds run once, at build time, before the listener is
                                        // attached, so they are independent of the toggle's state.
                                        CommandManager.Instance.RunJson(initCmds);
                                    }
                                }

                                wt.onValueChanged.AddListener(delegate (bool b)
                                {
                                    // Here wt.isOn holds the new value b. Checking runs checkCmds
                                    // and unchecking runs unCheckCmds, each passed to RunJson with
                                    // true.
                                    if (wt.isOn)
                                    {
                                        if (item.ContainsKey("checkCmds"))
                                        {
                                            JsonData checkCmds = item["checkCmds"];
                                            if (null != checkCmds)
                                            {
                                                CommandManager.Instance.RunJson(checkCmds, true);
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (item.ContainsKey("unCheckCmds"))
                                        {
                                            JsonData unCheckCmds = item["unCheckCmds"];
                                            if (null != unCheckCmds)
                                            {
                                                CommandManager.Instance.RunJson(unCheckCmds, true);
                                            }
                                        }
                                    }
                                });

                                // Rows stack downward from below the title band, and each toggle
                                // is centred on its row: idx 2 with itemHeight 25 and titleHeight
                                // 45 gives -(50 + 45 + 12.5) = -107.5.
                                float val = -((idx * itemHeight) + titleHeight + (itemHeight / 2f));
                                trt.anchoredPosition = new Vector2(i * groupWidth + 10, val);

                                toggle.transform.localScale = Vector3.one;
                                Text text = toggle.transform.FindChild("Label").GetComponent<Text>();
                                // Items without a textConfig get the same size-14 black default as
                                // group titles.
                                if (item.ContainsKey("textConfig"))
                                {
                                    JsonToUGUI.UpdateText(text, item["textConfig"]);
                                }
                                else
                                {
                                    JsonData textConfig = new JsonData();
                                    textConfig["fontSize"] = "14";
                                    JsonData array = new JsonData();
                                    array.SetJsonType(JsonType.Array);
                                    array.Add(0);
                                    array.Add(0);
                                    array.Add(0);
                                    array.Add(1);
                                    textConfig["fontColor"] = array;

                                    JsonToUGUI.UpdateText(text, textConfig);
                                }

                                Vector2 v2 = text.rectTransform.anchoredPosition;
                                // The label is shifted right past the box: by half the item height
                                // for items taller than 50, otherwise by 25.
                                v2.x = itemHeight > 50f ? itemHeight /2f : 25f;
                                text.rectTransform.localPosition = v2;
                                text.text = caption;

                                // Dictionary.Add throws on a repeated item name, which stops the
                                // coroutine at that item, before positioning and parenting.
                                toggleDic.Add(itemName, wt);
                            }
                        }
                    }
                    itemY += 25;
                }
            }
            //重新锚定
            layerRRT.pivot = pivot;
            SetPos();

            //挂载到UI图层的下面
            GameObject uGUI = GUIManager.Instance.UIRoot;
            // The panel is parented under the UI root only after the full layout is built.
            layerPanelObject.transform.SetParent(uGUI.transform);
            yield return null;
        }
    }
}
