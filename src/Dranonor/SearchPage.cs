/*
 * Right-hand search panel. The text field searches whenever its text changes, fills searchResult
 * from Searcher and pops billboards for the hits. Clicking a hit in the list below moves the view
 * to its level, selects it and fits the camera. CalculateRect places the panel under the main
 * panel, DrawGUI splits it into search box and list, and both draw methods keep searchResult and
 * the billboards in step. A localized prompt fills the field while it is empty and unfocused.
 */
using System;
using System.Collections.Generic;
using UnityEngine;


namespace Dranonor
{    
    public class SearchPage : GUIPanel
    {
        public static SearchPage Instance { get; private set; }

        private GUISkin guiSkin;
        public Rect panelRect = new Rect(0, 0, 285, 600);
        public float border = 6f;
        /// <summary>
        /// Prompt text. searchText holds either this prompt or real input, and the prompt itself is
        /// never searched.
        /// </summary>
        private string searchInput = Language.get("请输入搜索内容");
        private string searchText = string.Empty;

        private Vector2 scrollPos = Vector2.zero;
        public List<BaseObject> searchResult = new List<BaseObject>();

        /// <summary>
        /// Visibility is simply the component's enabled flag.
        /// </summary>
        public bool IsShow()
        {
            return this.enabled;
        }

        public void Show(bool show)
        {
            this.enabled = show;
        }

        void Awake()
        {
            Instance = this;
            // Height starts at the full screen until CalculateRect places the panel.
            panelRect.height = Screen.height;
            panelHeight = (int)panelRect.height;
            panelWidth = (int)panelRect.width;
            guiSkin = Resources.Load("GUI/CatalogTable/GUISkin") as GUISkin;
        }


        void DestroyObject(BaseObject bo)
        {
            // Drops the object from the results and repops billboards for the rest.
            if (searchResult.Contains(bo))
                searchResult.Remove(bo);

            BillboardManager.Instance.PopupBillboard(searchResult);
        }

        public override void CalculateRect()
        {
            // The top edge sits 5 pixels up into the main panel, or at 0 when that panel has no
            // height. For a 1920x1080 screen and a 60-high main panel, the rect is
            // (1635,55,285,1025).
            float top = 0;
            int height = BaseApp.Instance.GetMainPanelHeight();
            if (height != 0)
            {
                top = height - 5;
            }
            panelRect = new Rect(Screen.width - panelRect.width, top, panelRect.width, Screen.height - top);
            this.panelHeight = (int)panelRect.height;
            this.panelWidth = (int)panelRect.width;
            this.rcPanel = panelRect;
        }

        public override void DrawGUI()
        {
            GUI.skin = guiSkin;
            GUI.Box(new Rect(0, 0, rcPanel.width, rcPanel.height), string.Empty);
            // Inner area is inset by border on the left, top and bottom; box and list use
            // coordinates local to the panel.
            Rect contentRect = new Rect(border, border, rcPanel.width - border, rcPanel.height - border * 2);

            // 顶部间隔
            float top = 4f;
            // 搜索输入框
            float searchItemHeight = 35f;
            Rect rectAll = new Rect(contentRect.x, contentRect.y + top, contentRect.width - border, searchItemHeight);
            this.DrawSearchBox(rectAll);
            top += searchItemHeight + 5;

            // 列表
            rectAll = new Rect(contentRect.x, contentRect.y + top, contentRect.width - border, contentRect.height - top);
            this.DrawItemList(rectAll);
        }

        private void DrawSearchBox(Rect rect)
        {
            Color cursorColor = GUI.skin.settings.cursorColor;
            GUI.skin.settings.cursorColor = Color.gray;
            GUI.Box(rect, string.Empty, guiSkin.customStyles[0]);

            // The prompt shows in a lighter gray than typed text.
            if (searchText.Equals(searchInput))
                guiSkin.customStyles[2].normal.textColor = new Color(0.4f, 0.4f, 0.4f);
            else
                guiSkin.customStyles[2].normal.textColor = new Color(0.2f, 0.2f, 0.2f);

            // 搜素框左侧搜素按钮
            float width = 20;
            GUI.Box(new Rect(rect.x + 5, rect.y + (rect.height - width) / 2, width, width), string.Empty, guiSkin.customStyles[1]);

            // 输入框
            GUI.SetNextControlName("SearchText");
            string inputStr = GUI.TextField(new Rect(rect.x + 23, rect.y + 5, rect.width - 23 - 30, 25), searchText, 30, guiSkin.customStyles[2]);
            // The prompt swap happens only on Repaint. Focus clears the prompt, and losing focus
            // with nothing typed puts it back; the icon's normal state is switched to hover or
            // onNormal to match.
            if (Event.current.type == UnityEngine.EventType.Repaint)
            {
                if (GUI.GetNameOfFocusedControl() == "SearchText")
                {
                    if (inputStr.Equals(this.searchInput))
                    {
                        inputStr = string.Empty;
                    }
                    guiSkin.customStyles[1].normal = guiSkin.customStyles[1].hover;
                }
                else
                {
                    if (inputStr.Equals(string.Empty))
                    {
                        inputStr = this.searchInput;
                    }
                    guiSkin.customStyles[1].normal = guiSkin.customStyles[1].onNormal;
                }


            }

            GUI.skin.settings.cursorColor = cursorColor;
            // Line breaks are stripped, so pasted text stays on one line.
            inputStr = inputStr.Replace("\n", string.Empty).Replace("\r", string.Empty);

            // 搜素框右侧清除按钮
            if (!inputStr.Equals(string.Empty) && !inputStr.Equals(this.searchInput))
            {
                // The clear button appears only over real input, never over the prompt or empty
                // text.
                if (GUI.Button(new Rect(rect.x + rect.width - 18, rect.y + 12, 10, 10), string.Empty, guiSkin.customStyles[3]))
                {
                    inputStr = string.Empty;
                }
            }
            // 发生变化时开始搜素
            if (inputStr != searchText)
            {
                searchText = inputStr;
                if (this.searchText.Equals(this.searchInput) || this.searchText == string.Empty)
                {
                    this.searchResult.Clear();
                    BillboardManager.Instance.Clear();
                }
                else
                {
                    // searchResult is replaced by the list Searcher returns, and billboards are
                    // popped for it.
                    this.searchResult = Searcher.Search(this.searchText);
                    BillboardManager.Instance.PopupBillboard(searchResult);
                }
            }
        }

        private void DrawItemList(Rect rect)
        {
            float height = 22f;
            // Each row is 22 high. When all rows are taller than the list area, row width shrinks
            // by 8 to leave room for the scroll bar; for example, 30 results give 660 against a
            // 500 area.
            float fullHeight = height * this.searchResult.Count;
            Rect rcItems = rect;

            int widthPadding = 8;

            float width = rcItems.width;
            float h = fullHeight;
            if (fullHeight > rect.height)
            {
                fullHeight = rect.height;
                width = width - widthPadding;
            }

            List<BaseObject> deleteList = new List<BaseObject>();
            // The scroll content uses the full row total h.
            Rect fullRect = new Rect(0, 0, width, h);
            scrollPos = GUI.BeginScrollView(rcItems, scrollPos, fullRect);
            int j = 0;
            for (int i = 0; i < this.searchResult.Count; i++)
            {
                // 绘制搜索结果
                if (this.searchResult[i] == null)
                {
                    // Null entries are not drawn; they are gathered and removed after the loop, so
                    // the list is not changed while it is walked. j counts only drawn rows, so no
                    // gaps appear.
                    deleteList.Add(this.searchResult[i]);
                    continue;
                }

                Rect r = new Rect(0, 0 + height * (j++), width, height);
                // The label is the UserID when set, otherwise the Name.
                string str = string.IsNullOrEmpty(this.searchResult[i].UserID) ? this.searchResult[i].Name : this.searchResult[i].UserID;
                if (GUI.Button(r, str, guiSkin.customStyles[7]))
                {
                    // Clicks do nothing without an orbit camera.
                    if (OrbitCamera.Instance == null)
                    {
                        continue;
                    }

                    // 寻找其父级（楼层+单体）
                    BaseObject tempObj = this.searchResult[i];
                    // Anything other than a building climbs its parents until it reaches its floor
                    // plan; a building is used as is.
                    if (tempObj.ClsID != ObjectFactory.CLSID_BUILDING)
                    {
                        while (tempObj.ClsID != ObjectFactory.CLSID_FLOORPLAN)
                        {
                            tempObj = tempObj.ParentObject;
                        }
                    }
                    // 遍历调整高度和视角
                    LevelManager.Instance.EnableFlyCamera = false;
                    // A target whose parent is the World switches to the world level itself.
                    if (tempObj.ParentObject is World)
                    {
                        LevelManager.Instance.ChangeObjLevel(World.current);
                    }
                    else
                        LevelManager.Instance.ChangeObjLevel(tempObj);

                    LevelManager.Instance.EnableFlyCamera = true;
                    // Selection goes to the clicked result itself, not to the floor plan found
                    // above.
                    Selector.Instance.Reselect(searchResult[i]);
                    Switch3DPanel.Instance.FitCamera();
                }
            }
            GUI.EndScrollView();
            // After drawing, null entries are removed and the billboards are refreshed to match.
            if (deleteList.Count > 0)
            {
                for (int i = 0; i < deleteList.Count; i++)
                {
                    this.searchResult.Remove(deleteList[i]);
                }

                BillboardManager.Instance.PopupBillboard(searchResult);
            }
        }
    }
}
