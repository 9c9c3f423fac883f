/*
 * Draws a catalog side panel with a search box at the top, a column of family tabs on the right,
 * and the item list of the selected family below, and owns the Family objects behind it. Items
 * come in through AddObject. It appends to the family with the same name, or else creates a new
 * family together with its tab header, and then reapplies the icon size and the current search
 * filter. Icons are fetched by coroutines, with at most five downloads running at once; the rest
 * wait in a queue that each finished download drains. Item clicks, presses and deletes return
 * through the On... methods and are forwarded as events, and the "custom" family can be rebuilt
 * from a per-user JSON listing.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using Dranonor;

namespace QuameLor
{
    public class CatalogPanel : GUIPanel
    {
        #region 设置变量
        /// <summary>
        /// At or below this size SetIconSize switches families out of grid layout; it is also the
        /// right margin reserved beside the search text field.
        /// </summary>
        const float MIN_ICONSIZE = 30;
        const float MAX_ICONSIZE = 135;

        /// <summary>
        /// Number of _DownloadIcon coroutines currently running; DownloadIcon and NextDownLoad keep
        /// it at five or fewer.
        /// </summary>
        int loadCount = 0;

        public GUISkin guiSkin;
        public Texture2D delCustomBtn;
        /// <summary>
        /// Index into familyList of the family whose items are drawn; it doubles as the selected
        /// tab index.
        /// </summary>
        int curTable = 0;
        /// <summary>
        /// 0 selects the list layout and 1 the icon layout; the choice is saved under the
        /// PlayerPrefs key "UserSizeSetting".
        /// </summary>
        public int sizeSel = 0;

        /// <summary>
        /// Item that was last clicked. Its Press flag is cleared on left mouse up in DrawGUI, or
        /// when another item is clicked.
        /// </summary>
        Species pressSpecies = null;

        public Rect panelRect = new Rect(0, 0, 285, 600);
        public float border = 6;
        public int xCount = 1;
        public bool foldOther = true;
        public float iconSize = 30;

        /// <summary>
        /// Raised with the family index and name, or with -1 and an empty string when the chosen
        /// tab has no matching family.
        /// </summary>
        public delegate void SelectFamilyEevntHandler(int familyIdx, string familyName);
        public event SelectFamilyEevntHandler SelectFamily;

        public delegate void SpeciesEevntHandler(ClassInfo clrInfo, BundleObj obj);
        public event SpeciesEevntHandler ClickSpecies;
        public event SpeciesEevntHandler PressSpecies;
        public event SpeciesEevntHandler DeleteSpecies;

        public static CatalogPanel Instance { get; private set; }
        public string ModelUrl { get; set; }
        public string JpgUrl { get; set; }
        #endregion

        /// <summary>
        /// Downloads requested while five are already running; they start oldest first.
        /// </summary>
        List<BundleObj> waitQueue = new List<BundleObj>();
        /// <summary>
        /// Field initialisers run before Awake, so the GUIStyle fields declared further down
        /// already exist when their backgrounds are assigned here.
        /// </summary>
        void Awake()
        {
            Instance = this;
            // The panel always spans the full screen height; only its width comes from panelRect.
            panelRect.height = (float)Screen.height;
            panelHeight = (int)panelRect.height;
            panelWidth = (int)panelRect.width;

            guiSkin = Resources.Load("GUI/CatalogTable/GUISkin") as GUISkin;
            delCustomBtn = Resources.Load("GUI/PrintScreen/Cancel") as Texture2D;

            shadowT.normal.background = Resources.Load("GUI/CatalogTable/Style/shadow_top") as Texture2D;
            shadowR.normal.background = Resources.Load("GUI/CatalogTable/Style/shadow_right") as Texture2D;

            uploadStyle.normal.background = Resources.Load("GUI/CatalogTable/Style/Buttons/upload") as Texture2D;
            uploadStyle.active.background = Resources.Load("GUI/CatalogTable/Style/Buttons/upload_hover") as Texture2D;

            refreshStyle.normal.background = Resources.Load("GUI/CatalogTable/Style/Buttons/refresh") as Texture2D;
            refreshStyle.active.background = Resources.Load("GUI/CatalogTable/Style/Buttons/refresh_hover") as Texture2D;

            uploadStyle.fontSize = 15;
            uploadStyle.alignment = TextAnchor.MiddleCenter;
            // Despite its name this is a grey level, giving the upload text an RGB of 0.4.
            float height = 0.4f;
            uploadStyle.normal.textColor = new Color(height, height, height, 1);
            uploadStyle.active.textColor = new Color(height, height, height, 1);
        }

        void Start()
        {
            // When no saved choice exists the icon layout (1) is used. A saved value other than 0
            // or 1 leaves iconSize at its serialized value.
            if (PlayerPrefs.HasKey("UserSizeSetting"))
                sizeSel = PlayerPrefs.GetInt("UserSizeSetting", sizeSel);
            else
                sizeSel = 1;

            switch (sizeSel)
            {
                case 0:
                    iconSize = MIN_ICONSIZE;
                    break;
                case 1:
                    iconSize = 64;
                    break;
            }
            SetIconSize();
        }

        /// <summary>
        /// Custom objects carry ready and request flags, so a custom icon that is loaded or already
        /// requested is not fetched again; other types have no such guard. If five downloads are
        /// running, the sixth call is queued instead of started.
        /// </summary>
        public void DownloadIcon(BundleObj obj)
        {
            if (obj.type == BundleType.Custom)
            {
                if (obj.ready || obj.request) return;
                else obj.request = true;
            }

            if (loadCount < 5)
            {
                StartCoroutine(_DownloadIcon(obj));
                loadCount++;
            }
            else
            {
                waitQueue.Add(obj);
            }
        }

        /// <summary>
        /// The URL depends on the type. Texture gives JpgUrl + id + "_icon." + ext, Custom uses the
        /// id itself as the URL, and any other type gives ModelUrl + id + "/" + version +
        /// "/screenshot_128.jpg", for example id "abc" with version 3 gives ModelUrl +
        /// "abc/3/screenshot_128.jpg".
        /// </summary>
        IEnumerator _DownloadIcon(BundleObj obj)
        {
            string url = string.Empty;

            if (obj.type == BundleType.Texture)
            {
                url = JpgUrl + obj.id + "_icon." + obj.ext;
            }
            else if (obj.type == BundleType.Custom)
            {
                url = obj.id;
            }
            else
            {
                url = ModelUrl + obj.id + "/" + obj.version + "/screenshot_128.jpg";
            }


            WWW www = new WWW(url);
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogWarning("ClassTable: _DownloadIcon " + obj.id + " v=" + obj.version + ":" + www.error);
            }
            else
            {
                // A new texture is sized from the downloaded image and filled by
                // LoadImageIntoTexture; it becomes the object's icon.
                Texture2D tex = new Texture2D(www.texture.width, www.texture.height, TextureFormat.DXT5, false);
                www.LoadImageIntoTexture(tex);
                obj.icon = tex;

                // A custom download is also the object's surface texture. Its shader is picked
                // from the URL extension: "x/y.png" gives suffix "png" and Transparent/Diffuse,
                // and anything else gives Diffuse. With no dot, LastIndexOf returns -1 and the
                // suffix is the whole id.
                if (obj.type == BundleType.Custom)
                {
                    obj.texture = tex;
                    obj.ready = true;

                    string suffix = obj.id.Substring(obj.id.LastIndexOf(".") + 1);
                    string shaderName = suffix == "png" ? "Transparent/Diffuse" : "Diffuse";

                    obj.material = new Material(Shader.Find(shaderName));
                    obj.material.mainTexture = obj.texture;
                    obj.OnTextureChange(BundleState.Complete, www.progress, string.Empty);
                }

                www.Dispose();
            }

            // The slot is released on both the error and the success path, so a failed download
            // still lets the queue advance.
            loadCount--;
            NextDownLoad(obj);
        }

        /// <summary>
        /// Starts queued downloads from the front until five are running or the queue is empty.
        /// </summary>
        void NextDownLoad(BundleObj obj)
        {
            while (loadCount < 5)
            {
                if (waitQueue.Count > 0)
                {
                    StartCoroutine(_DownloadIcon(waitQueue[0]));
                    waitQueue.RemoveAt(0);
                    loadCount++;
                }
                else
                    break;
            }
        }

        /// <summary>
        /// Anchors the panel to the right screen edge at full height while keeping its width, e.g.
        /// width 285 on a 1920-wide screen puts x at 1635.
        /// </summary>
        public override void CalculateRect()
        {
            float top = 0f;
            panelRect = new Rect(Screen.width - panelRect.width, top, panelRect.width, Screen.height - top);
            panelHeight = (int)panelRect.height;
            panelWidth = (int)panelRect.width;
            rcPanel = panelRect;
        }


        /// <summary>
        /// Layout within the panel: rcEntire is inset by border, the search box sits at the top,
        /// the tab column (46 wide, 62 per family) sits at the right edge, and the list fills the
        /// rest. With border 6 and height 600, yPos after the search box is 4 + 35 + 5 = 44, so the
        /// list rect starts at y 50 with height 544.
        /// </summary>
        public override void DrawGUI()
        {
            if (familyList.Count <= 0) return;

            GUI.skin = guiSkin;
            GUI.Box(new Rect(0, 0, rcPanel.width, rcPanel.height), string.Empty);

            if (familyList.Count == 0) return;

            Rect rcEntire = new Rect(border, border, rcPanel.width - border, rcPanel.height - border * 2);
            float yPos = 4f;

            float show_width = 46;//show_width框宽度 即整目列表向左偏移距离
            GUI.Box(new Rect(border + rcEntire.width - show_width, 0, show_width, rcPanel.height), string.Empty, shadowR);//最右边框渐变

            float searchHeight = 35f;  //分搜索框的高宽度 即搜索框的上下限
            Rect searchRect = new Rect(rcEntire.x, rcEntire.y + yPos, rcEntire.width - border - show_width, searchHeight);//搜索框
            DrawSearchBox(searchRect);

            yPos += searchHeight + 5;

            float tableHeadW = 46;
            float tableHeadH = 62;
            // The tab column starts at rcEntire.y - border - 1, which is -1, so it runs from the
            // panel's top edge.
            searchRect = new Rect(rcEntire.x + rcEntire.width - tableHeadW, rcEntire.y - border - 1, tableHeadW, tableHeadH * familyList.Count); //整个目录的框
            DrawTableHead(searchRect);

            searchRect = new Rect(rcEntire.x, rcEntire.y + yPos, rcEntire.width - tableHeadW - border, rcEntire.height - yPos);
            GUI.Box(searchRect, string.Empty);

            searchRect = new Rect(rcEntire.x, rcEntire.y + yPos, rcEntire.width - border - tableHeadW, rcEntire.height - yPos);//6是右边所留伪白区宽度
            DrawItemList(searchRect);

            // The press is released here, after the list has drawn, so a pressed item stays
            // pressed for the whole drag until the left button goes up.
            if (this.pressSpecies != null && Input.GetMouseButtonUp(0))
            {
                this.pressSpecies.Press = false;
                this.pressSpecies = null;
            }
        }

        /// <summary>
        /// Grid layout is off when iconSize is 30 or less; the size and layout are pushed to every
        /// family.
        /// </summary>
        void SetIconSize()
        {
            bool grid = true;
            if (iconSize <= MIN_ICONSIZE)
            {
                grid = false;
            }

            for (int i = 0; i < familyList.Count; i++)
            {
                familyList[i].SetIconSize(iconSize, grid);
            }
        }

        List<Family> familyList = new List<Family>();
        public List<UIFamilyHead> familyUIList = new List<UIFamilyHead>();

        #region 搜索
        string searchInput = Language.get("请输入搜索内容");
        string searchText = string.Empty;
        GUIStyle shadowT = new GUIStyle();
        GUIStyle shadowR = new GUIStyle();
        public GUIStyle uploadStyle = new GUIStyle();
        public GUIStyle refreshStyle = new GUIStyle();

        /// <summary>
        /// The parameter hides the field of the same name, so clearing it for the placeholder text
        /// only affects this call. Splitting drops empty pieces, e.g. "red, chair" gives ["red",
        /// "chair"]. Each family reports whether it still has matches. If the current tab has none
        /// but another does, the first matching family is activated; if none match, the tab is
        /// kept.
        /// </summary>
        public void SetSearchFilter(string searchText)
        {
            if (searchText == searchInput)
            {
                searchText = string.Empty;
            }
            string[] words = searchText.Split(new string[] { " ", ",", ";" }, System.StringSplitOptions.RemoveEmptyEntries);

            List<int> visableTable = new List<int>();//存放例目数组
            for (int i = 0; i < familyList.Count; i++)
            {
                if (familyList[i].SetSearchFilter(words)) visableTable.Add(i);
            }

            if (visableTable.Count > 0 && !visableTable.Contains(curTable))
            {
                ActiveTable(visableTable[0]);
            }
        }
        #endregion

        #region 事段响应
        /// <summary>
        /// The event is raised first; then the previously pressed item is released and the new one
        /// remembered, so at most one item shows as pressed.
        /// </summary>
        public void OnClickSpecies(ClassInfo clrInfo, BundleObj obj, Species press)
        {
            if (ClickSpecies != null) ClickSpecies(clrInfo, obj);

            if (pressSpecies != null)
                pressSpecies.Press = false;

            pressSpecies = press;
        }

        public void OnPressSpecies(ClassInfo clrInfo, BundleObj obj)
        {
            if (PressSpecies != null) PressSpecies(clrInfo, obj);
        }

        /// <summary>
        /// Handlers are notified first. The item is then removed from the first family with the
        /// matching name only.
        /// </summary>
        public void OnDeleteSpecies(ClassInfo clrInfo, BundleObj obj)
        {
            if (DeleteSpecies != null) DeleteSpecies(clrInfo, obj);

            for (int i = 0; i < familyList.Count; i++)
            {
                if (familyList[i].GetFamilyName() == clrInfo.family)
                {
                    familyList[i].Remove(clrInfo);
                    break;
                }
            }
        }
        #endregion

        /// <summary>
        /// Icon resolution works as follows. An empty name becomes "ClsIcon_" + title if its "_a"
        /// texture exists under Resources/CatalogHead, otherwise "ClsIcon_Default". A given name
        /// loses its extension, e.g. "ClsIcon_Custom.png" becomes "ClsIcon_Custom". The header is
        /// appended to familyUIList in the same step as the family, which keeps tab i matched to
        /// familyList[i].
        /// </summary>
        void CreateNewFamilyHead(string title, string icon)
        {
            UIFamilyHead head = new UIFamilyHead(title);
            familyUIList.Add(head);

            if (string.IsNullOrEmpty(icon))
            {
                icon = "ClsIcon_" + title;
                var texture = Resources.Load<Texture2D>("CatalogHead/" + icon + "_a");
                if (texture == null)
                {
                    icon = "ClsIcon_Default";
                }
            }
            else if (icon.LastIndexOf(".") >= 0)
            {
                icon = icon.Substring(0, icon.LastIndexOf("."));
            }

            head.headStyle.normal.background = Resources.Load("CatalogHead/" + icon + "_a") as Texture2D;
            head.headStyle.active.background = Resources.Load("CatalogHead/" + icon + "_c") as Texture2D;
            // The on-states are the swapped pair, so the selected tab shows the "_c" image
            // normally and the "_a" image while pressed.
            head.headStyle.onNormal.background = head.headStyle.active.background;
            head.headStyle.onActive.background = head.headStyle.normal.background;
        }

        /// <summary>
        /// Fetches the "_a", "_b" and "_c" tab images in turn: "_a" becomes normal and onActive,
        /// "_b" hover and onHover, "_c" active and onNormal. A failed image is logged and the loop
        /// moves on to the next one.
        /// </summary>
        IEnumerator _DownloadHeadIcon(string title, GUIStyle style)
        {
            string iconType = "png";
            string[] url = new string[] {
                ModelUrl + "/ClsIcon_" + title + "_a." + iconType,
                ModelUrl + "/ClsIcon_" + title + "_b." + iconType,
                ModelUrl + "/ClsIcon_" + title + "_c." + iconType
            };

            for (int i = 0; i < 3; i++)
            {
                WWW www = new WWW(url[i]);
                yield return www;

                if (!string.IsNullOrEmpty(www.error))
                {
                    Debug.Log("head icon url : " + url[i]);
                    Debug.LogError("ClassTable: _DownloadHeadIcon :" + www.error);
                }
                else
                {
                    Texture2D icon = www.texture;

                    switch (i)
                    {
                        case 0:
                            style.normal.background = icon;
                            style.onActive.background = icon;
                            break;
                        case 1:
                            style.hover.background = icon;
                            style.onHover.background = icon;
                            break;
                        case 2:
                            style.active.background = icon;
                            style.onNormal.background = icon;
                            break;
                    }

                    www.Dispose();
                }
            }
        }

        public bool AddObject(string family, string genus, string species, string id, bool newFamily, string familyIcon)
        {
            return AddObject(new ClassInfo(family, genus, species, id), newFamily, familyIcon);
        }

        /// <summary>
        /// Same as the previous overload, but also sets speciesOffset on the new entry.
        /// </summary>
        public bool AddObject(string family, string genus, string species, string id, int offset, bool newFamily, string familyIcon)
        {
            ClassInfo objCls = new ClassInfo(family, genus, species, id);
            objCls.speciesOffset = offset;
            return AddObject(objCls, newFamily, familyIcon);
        }

        /// <summary>
        /// Unless newFamily forces a new family, the entry goes to the first family with the same
        /// name and that family's Add result is returned. Otherwise a header and a family are
        /// created with index familyList.Count, and true is returned; passing newFamily true with
        /// an existing name yields a second family of that name. Both paths reapply the icon size
        /// and the current filter so the new entry follows them.
        /// </summary>
        public bool AddObject(ClassInfo clsInfo, bool newFamily, string familyIcon)
        {
            if (!newFamily)
            {
                for (int i = 0; i < familyList.Count; i++)
                {
                    if (familyList[i].GetFamilyName() == clsInfo.family)
                    {
                        bool retb = familyList[i].Add(clsInfo, i);
                        SetIconSize();
                        SetSearchFilter(searchText);
                        return retb;
                    }
                }
            }

            CreateNewFamilyHead(clsInfo.family, familyIcon);
            familyList.Add(new Family(clsInfo.family, clsInfo, familyList.Count));

            SetIconSize();
            SetSearchFilter(searchText);
            return true;
        }

        public void RemoveObject(string family, string genus)
        {
            RemoveObject(family, genus, string.Empty, string.Empty);
        }

        public void RemoveObject(string family, string genus, string species)
        {
            RemoveObject(family, genus, species, string.Empty);
        }

        /// <summary>
        /// Omitted parts are passed as empty strings. Unlike OnDeleteSpecies, this visits every
        /// family with the matching name, not just the first.
        /// </summary>
        public void RemoveObject(string family, string genus, string species, string id)
        {
            ClassInfo clrInfo = new ClassInfo(family, genus, species, id);

            for (int i = 0; i < familyList.Count; i++)
            {
                if (familyList[i].GetFamilyName() == clrInfo.family)
                {
                    familyList[i].Remove(clrInfo);
                }
            }
        }

        /// <summary>
        /// With heard false the tab headers stay while the families are emptied; DrawTableHead then
        /// reports -1 for tabs without a family.
        /// </summary>
        public void Clear(bool heard)
        {
            familyList.Clear();
            if (heard) familyUIList.Clear();
        }

        /// <summary>
        /// An out-of-range index returns false and changes nothing. A valid one raises SelectFamily
        /// even when it is already current.
        /// </summary>
        public bool ActiveTable(int idx)
        {
            if (idx < 0 || idx >= familyList.Count) return false;
            curTable = idx;

            if (SelectFamily != null)
            {
                SelectFamily(curTable, familyList[curTable].GetFamilyName());
            }

            return true;
        }

        /// <summary>
        /// There is one tab per header, styled by that header's GUIStyle; the label and tooltip
        /// arrays are left with null entries. The hovered tooltip is forwarded to TooltipPanel on
        /// every draw.
        /// </summary>
        void DrawTableHead(Rect rect)//内部无滚动条的属性模块
        {
            string[] labels = new string[familyUIList.Count];
            string[] tooltip = new string[familyUIList.Count];
            GUIStyle[] styles = new GUIStyle[familyUIList.Count]; //加入样式列表 目录项样式

            for (int i = 0; i < familyUIList.Count; i++)
            {
                styles[i] = familyUIList[i].headStyle;
            }
            int selItem = GUIX.SelectionGrid(rect, curTable, labels, styles, tooltip, xCount, 0);

            if (selItem != curTable)
            {
                curTable = selItem;
                if (SelectFamily != null)
                {
                    if (familyList.Count <= curTable) SelectFamily(-1, string.Empty);
                    else SelectFamily(curTable, familyList[curTable].GetFamilyName());
                }
            }

            if (TooltipPanel.Instance)
            {
                TooltipPanel.Instance.ToolTip = GUI.tooltip.ToString();
            }
        }

        /// <summary>
        /// The placeholder text stands in for empty input. While the field is focused the
        /// placeholder is cleared, and while unfocused an empty field shows it again; both swaps,
        /// and the icon style swap, happen only during repaint events. Placeholder text is drawn in
        /// a lighter grey. The cursor colour is set to gray only around the field and then
        /// restored.
        /// </summary>
        void DrawSearchBox(Rect rect)
        {
            Color secolor = GUI.skin.settings.cursorColor;
            GUI.skin.settings.cursorColor = Color.gray;
            GUI.Box(rect, string.Empty, guiSkin.customStyles[0]);

            if (searchText.Equals(searchInput))
            {
                guiSkin.customStyles[2].normal.textColor = new Color(0.4f, 0.4f, 0.4f);
            }
            else
            {
                guiSkin.customStyles[2].normal.textColor = new Color(0.2f, 0.2f, 0.2f);
            }

            float icnSize = 20;
            GUI.Box(new Rect(rect.x + 5, rect.y + (rect.height - icnSize) / 2, icnSize, icnSize), string.Empty, guiSkin.customStyles[1]);

            GUI.SetNextControlName("SearchText");


            // The field takes at most 30 characters; MIN_ICONSIZE is subtracted from its width to
            // leave room for the clear button.
            string tmp_str = GUI.TextField(new Rect(rect.x + 23, rect.y + 5, rect.width - 23 - MIN_ICONSIZE, 25), searchText, 30, guiSkin.customStyles[2]);

            if (Event.current.type == UnityEngine.EventType.repaint)
            {
                if (GUI.GetNameOfFocusedControl() == "SearchText")
                {
                    if (tmp_str == searchInput) tmp_str = string.Empty;
                    guiSkin.customStyles[1].normal = guiSkin.customStyles[1].hover;
                }
                else
                {
                    if (tmp_str == string.Empty) tmp_str = searchInput;
                    guiSkin.customStyles[1].normal = guiSkin.customStyles[1].onNormal;
                }
            }
            GUI.skin.settings.cursorColor = secolor;
            // Line breaks are stripped so pasted text stays on one line.
            tmp_str = tmp_str.Replace("\n", string.Empty).Replace("\r", string.Empty);

            // The clear button is shown only when real text is present, not for empty text or the
            // placeholder.
            if (!tmp_str.Equals(string.Empty) && !tmp_str.Equals(searchInput))
            {
                if (GUI.Button(new Rect(rect.x + rect.width - 18, rect.y + 12, 10, 10), string.Empty, guiSkin.customStyles[3]))//删除
                {
                    tmp_str = string.Empty;
                }
            }

            // A change updates searchText and refilters at once; the placeholder is mapped to an
            // empty filter, which shows every item.
            if (tmp_str != searchText)
            {
                searchText = tmp_str;
                if (searchText.Equals(searchInput))
                {
                    SetSearchFilter(string.Empty);
                }
                else
                {
                    SetSearchFilter(searchText);
                }
            }
        }

        void DrawItemList(Rect rect)//item list necessary
        {
            // Guards against curTable pointing past the families, e.g. after Clear or after
            // selecting a tab that has no family.
            if (curTable >= familyList.Count) return;
            familyList[curTable].OnDraw(rect);
        }

        /// <summary>
        /// Two-button toggle between list (0, size 30) and icon (1, size 90) layouts. A change is
        /// applied to all families and saved to PlayerPrefs.
        /// </summary>
        void DrawShowType(Rect rect)
        {
            string[] labels = new string[2];
            string[] tooltips = new string[2] { Language.get("列表显示"), Language.get("图标显示") };
            GUIStyle[] styles = new GUIStyle[2] { guiSkin.customStyles[4], guiSkin.customStyles[5] };

            int retb = GUIX.SelectionGrid(rect, sizeSel, labels, styles, tooltips, 2, 3);
            if (retb != sizeSel)
            {
                sizeSel = retb;
                switch (sizeSel)
                {
                    case 0:
                        iconSize = MIN_ICONSIZE;
                        break;
                    case 1:
                        iconSize = 90;
                        break;
                }
                SetIconSize();
                PlayerPrefs.SetInt("UserSizeSetting", sizeSel);
            }

            if (TooltipPanel.Instance)
            {
                TooltipPanel.Instance.ToolTip = GUI.tooltip.ToString();
            }
        }

        /// <summary>当前折叠的genus索引, 临时保存</summary>
        int curGenusIdx    = -1;

        /// <summary>当前折叠的genus名称, 临时保存</summary>
        string curGenusName = string.Empty;

        /// <summary>当前目录折叠所有genus</summary>
        public void FoldOtherGenus(string genus)
        {
            // The index returned by the family and the genus name are kept so UnFoldCurrentGenus
            // can restore this state after the custom family is rebuilt.
            curGenusIdx = familyList[curTable].FoldOtherGenus(genus);
            curGenusName = genus;
        }

        /// <summary>当前目录展开所有genus</summary>
        void UnFoldCurrentGenus()
        {
            // Nothing is restored until FoldOtherGenus has stored a genus.
            if(curGenusIdx == -1 || string.IsNullOrEmpty(curGenusName)) {
                return;
            }

            // Acts on the family at the current curTable, which may differ from the one
            // FoldOtherGenus used if the tab has changed since.
            familyList[curTable].UnFoldGenus(curGenusIdx, curGenusName);
        }

        public void DrawForcusMask(Rect rect)
        {
            GUI.DrawTexture(rect, guiSkin.customStyles[8].normal.background);
        }

        public void DrawInvalidMask(Rect rect)
        {
            GUI.DrawTexture(rect, guiSkin.customStyles[18].normal.background);
        }

        public void RefreshCustomTexture()
        {
            StartCoroutine(LoadCustomTetureJson());
        }

        /// <summary>
        /// Fetches the user's custom library from hostUrl + "/zone/getMylibJSON/" + userID. On
        /// success it waits for the end of the frame before changing the lists, then clears the
        /// first family named "custom" and refills it.
        /// </summary>
        private IEnumerator LoadCustomTetureJson()
        {
            string url = BaseApp.Instance.hostUrl + "/zone/getMylibJSON/" + UserInfo.userID;

            WWW www = new WWW(url);
            yield return www;

            if (!string.IsNullOrEmpty(www.error))
            {
                Debug.LogError("custom json load error: " + url + "   " + www.error);
            }
            else
            {
                yield return new WaitForEndOfFrame();

                for (int i = 0; i < familyList.Count; ++i)
                {
                    if (familyList[i].GetFamilyName() == "custom")
                    {
                        familyList[i].Clear();
                        break;
                    }
                }

                string jsonString = www.text;
                // A response whose text starts with "<" is logged and processing stops, leaving
                // the custom family already cleared.
                if (jsonString.StartsWith("<"))
                {
                    Debug.LogError("CustomJson is Error: " + jsonString);
                    yield break;
                }

                // Expected shape: {"custom": [{"title": genus, "children": [{"id", "title",
                // optional "pay", optional "show"}]}]}. If the "custom" key is absent, nothing is
                // added and the fold state is not restored.
                JsonData genusCustom = JsonMapper.ToObject(jsonString);
                if (genusCustom != null && genusCustom.ContainsKey("custom"))
                {
                    JsonData genusArray = genusCustom["custom"];
                    // An empty array still adds one entry with only the family name, so the custom
                    // tab exists with no genus.
                    if (genusArray.Count == 0)
                    {
                        Instance.AddObject("custom", null, null, null, false, "ClsIcon_Custom");
                        yield break;
                    }

                    for (int i = 0; i < genusArray.Count; ++i)
                    {
                        JsonData genusData = genusArray[i];

                        string genus = genusData["title"].ToString();
                        JsonData speciesArray = genusData["children"];

                        // A genus with no children is added as a genus-only entry so it still
                        // appears.
                        if (speciesArray.Count == 0)
                        {
                            Instance.AddObject("custom", genus, null, null, false, "ClsIcon_Custom");
                            continue;
                        }

                        for (int j = 0; j < speciesArray.Count; ++j)
                        {
                            JsonData speciesData = speciesArray[j];

                            string id = speciesData["id"].ToString();
                            string species = speciesData["title"].ToString();
                            bool pay = false;
                            if (speciesData.ContainsKey("pay"))
                            {
                                pay = bool.Parse(speciesData["pay"].ToString());
                            }

                            // Every species is registered with BundleLibrary, including those
                            // hidden by "show": false, which are then left out of the catalog.
                            BundleLibrary.Instance.AddJsonData(id, speciesData);

                            string showProperty = "show";
                            if (speciesData.ContainsKey(showProperty) && !bool.Parse(speciesData[showProperty].ToString()))
                            {
                                continue;
                            }

                            ClassInfo clsInfo = new ClassInfo("custom", genus, species, id);
                            if (pay)
                            {
                                clsInfo.pay = true;
                            }

                            Instance.AddObject(clsInfo, false, "ClsIcon_Custom");
                        }
                    }

                    // Re-applies the fold remembered by FoldOtherGenus, since the rebuild replaced
                    // the custom family's contents.
                    UnFoldCurrentGenus();
                }


            }

        }
    }
}
