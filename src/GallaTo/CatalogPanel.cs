/*
 * Keeps a catalog of entries grouped by family, genus and species, and draws it as a right-hand
 * Unity IMGUI panel with a search box, a column of family tabs and a scrolling list for the
 * selected family. Entries go in through AddObject, which finds or creates a Family in familyList
 * and appends a matching tab head to familyUIList, then reapplies the current icon size and search
 * filter. Clicks, presses, deletions and tab changes are passed on through events, while icon
 * images download in coroutines with at most five running and the rest waiting in a queue.
 * RefreshCustomTexture fetches a JSON list and rebuilds the "custom" family from it. Awake must
 * run before drawing, because it sets Instance and loads the skin and styles that the draw methods
 * index into.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using Dranonor;

namespace GallaTo
{
//目录树面板
public class CatalogPanel : Dranonor.GUIPanel
{
    /// <summary>
    /// At or below this size SetIconSize turns icon rendering off; the search text field is also
    /// narrowed by this many pixels.
    /// </summary>
    private const float MIN_ICONSIZE = 30;
    private const float MAX_ICONSIZE = 135;
    /// <summary>
    /// Count of icon download coroutines currently running. DownloadIcon and NextDownLoad never
    /// start one past five, and _DownloadIcon lowers it when a request ends, whether it failed or
    /// not.
    /// </summary>
    int loadCount = 0;

    #region Event and Property
    //切换一级节点事件
    public delegate void SelectFamilyEevntHandler(int familyIdx, string familyName);
    /// <summary>
    /// Raised with the index and name of the newly selected family. When DrawTableHead selects a
    /// tab with no Family behind it, it is raised with -1 and an empty name.
    /// </summary>
    public event SelectFamilyEevntHandler SelectFamily;
    //点击子项
    public delegate void SpeciesEevntHandler(ClassInfo clrInfo, BundleObj obj);
    /// <summary>
    /// ClickSpecies, PressSpecies and DeleteSpecies are raised from OnClickSpecies, OnPressSpecies
    /// and OnDeleteSpecies respectively.
    /// </summary>
    public event SpeciesEevntHandler ClickSpecies;
    public event SpeciesEevntHandler PressSpecies;
    public event SpeciesEevntHandler DeleteSpecies;

    //Downloader event
    public event Action<BundleObj> OnIconDownloadComplete;


    /// <summary>
    /// Assigned in Awake; each Awake overwrites it.
    /// </summary>
    public static CatalogPanel Instance
    {
        get;
        private set;
    }
    /// <summary>
    /// Prefix for model screenshot icons, completed as id + "/" + version + "/screenshot_128.jpg".
    /// </summary>
    public string ModelUrl
    {
        get;
        set;
    }
    /// <summary>
    /// Prefix for texture icons, completed as id + "_icon." + ext.
    /// </summary>
    public string JpgUrl
    {
        get;
        set;
    }

    #endregion

    #region Catalog item interface
    //添加记录
    public bool AddObject(string family, string genus, string species, string id, bool newFamily = false, string familyIcon = null)
    {
        // For example AddObject("Trees", "Oak", "Red", "42") wraps the four strings in a ClassInfo
        // and files it under an existing "Trees" family if there is one.
        return AddObject(new ClassInfo(family, genus, species, id), newFamily, familyIcon);
    }
    public bool AddObject(string family, string genus, string species, string id, int offset, bool newFamily, string familyIcon)
    {
        ClassInfo clsInfo = new ClassInfo(family, genus, species, id);
        // The offset is stored on the ClassInfo before routing, so the Family sees it when adding.
        clsInfo.speciesOffset = offset;
        return AddObject(clsInfo, newFamily, familyIcon);
    }
    
    /// <summary>
    /// Unless newFamily is set, the entry goes to the first family whose name equals
    /// clsInfo.family, and that family's Add result is returned. Otherwise a new head and Family
    /// are created and true is returned; with newFamily set, this happens even when a family of
    /// that name already exists.
    /// </summary>
    public bool AddObject(ClassInfo clsInfo, bool newFamily, string familyIcon)
    {
        if (!newFamily)
        {
            for (int i = 0; i < familyList.Count; i++)
            {
                if (familyList[i].GetFamilyName() == clsInfo.family)
                {
                    bool added = familyList[i].Add(clsInfo, i);
                    // Icon size and filter are reapplied after each add so new entries follow the
                    // current display mode and search, and the filter may move curTable to a
                    // matching family.
                    SetIconSize();
                    SetSearchFilter(searchText);
                    return added;
                }
            }
        }
        //创建一个新列表 
        CreateNewFamilyHead(clsInfo.family, familyIcon);
        // The new family gets its list position as its index, so the third family created gets 2.
        familyList.Add(new Family(clsInfo.family, clsInfo, familyList.Count));
        SetIconSize();
        SetSearchFilter(searchText);
        return true;
    }

    //移除数据
    public void RemoveObject(string family, string genus)
    {
        RemoveObject(family, genus, string.Empty, string.Empty);
    }
    public void RemoveObject(string family, string genus, string species)
    {
        RemoveObject(family, genus, species, string.Empty);
    }
    /// <summary>
    /// Missing parts arrive as empty strings. Every family with a matching name is asked to remove
    /// the entry, not only the first, and icon size and filter are not reapplied.
    /// </summary>
    public void RemoveObject(string family, string genus, string species, string id)
    {
        ClassInfo clsInfo = new ClassInfo(family, genus, species, id);
        for (int i = 0; i < familyList.Count; i++)
        {
            if (familyList[i].GetFamilyName() == clsInfo.family)
            {
                familyList[i].Remove(clsInfo);
            }
        }
    }

    //清空
    public void Clear(bool heard)
    {
        familyList.Clear();
        if (heard)
            familyUIList.Clear();
    }

    //激活
    public bool ActiveTable(int idx)
    {
        if (idx < 0 || idx >= familyList.Count)
        {
            return false;
        }
        else
        {
            curTable = idx;
            if (SelectFamily != null)
                SelectFamily(curTable, familyList[curTable].GetFamilyName());
            return true;
        }
    }
    #endregion

    #region Property and field

    public bool Closed
    {
        get { return closed; }
        set { closed = value; }
    }
    private bool closed = false;

    /// <summary>
    /// One head per CreateNewFamilyHead call; DrawTableHead draws one grid cell per entry using its
    /// headStyle.
    /// </summary>
    public List<UIFamilyHead> familyUIList = new List<UIFamilyHead>();
    /// <summary>
    /// Width 285 is kept; Awake sets the height to the screen, and CalculateRect moves the panel to
    /// the right edge below MainPanel.
    /// </summary>
    public Rect panelRect = new Rect(0, 0, 285, 600);
    private List<Family> familyList = new List<Family>();
    public float border = 6;
    /// <summary>
    /// Number of columns in the family tab grid.
    /// </summary>
    public int xCount = 1;
    public bool foldOther = true;
    private Vector2 scrollPos = Vector2.zero;
    private Vector2 headScrollPos = Vector2.zero;

    /// <summary>
    /// Species last clicked; its Press flag is cleared on mouse-up in DrawGUI or when another
    /// species is clicked.
    /// </summary>
    private Species pressSpecies;
    public GUISkin guiSkin;
    public Texture2D delCustomBtn;
    public float iconSize = 30;
    /// <summary>
    /// Placeholder shown in the empty, unfocused search box; SetSearchFilter and DrawSearchBox
    /// treat it as an empty search.
    /// </summary>
    private string searchInput = Language.get("请输入搜索内容");
    /// <summary>
    /// Current contents of the search box, which can equal the placeholder.
    /// </summary>
    private string searchText = string.Empty;
    private GUIStyle shadowT = new GUIStyle();
    private GUIStyle shadowR = new GUIStyle();

    /// <summary>
    /// Selected family index; it can be at or past familyList.Count, so the draw methods check it
    /// before indexing.
    /// </summary>
    private int curTable;
    /// <summary>
    /// 0 selects list mode and 1 icon mode; Start maps 1 to 64 px, while DrawShowType maps it to 90
    /// px.
    /// </summary>
    public int sizeSel = 0;

    private float foldSize;
    public GUIStyle uploadStyle = new GUIStyle();
    public GUIStyle refreshStyle = new GUIStyle();
    public Texture floderIcon;
    #endregion

    #region CatalogPanel Draw Function

    /// <summary>
    /// Registers the singleton, sizes the panel to the full screen height and loads the skin and
    /// button textures from Resources; both normal and active text of the upload style use the same
    /// 0.4 gray.
    /// </summary>
    void Awake()
    {
        CatalogPanel.Instance = this;
        panelRect.height = Screen.height;
        panelHeight = (int)panelRect.height;
        panelWidth = (int)panelRect.width;
        guiSkin = Resources.Load<GUISkin>("GUI/CatalogTable/GUISkin");
        delCustomBtn = Resources.Load<Texture2D>("GUI/PrintScreen/Cancel");
        shadowT.normal.background = Resources.Load<Texture2D>("GUI/CatalogTable/Style/shadow_top");
        shadowR.normal.background = Resources.Load<Texture2D>("GUI/CatalogTable/Style/shadow_right");
        uploadStyle.normal.background = Resources.Load<Texture2D>("GUI/CatalogTable/Style/Buttons/upload"); ;
        uploadStyle.active.background = Resources.Load<Texture2D>("GUI/CatalogTable/Style/Buttons/upload_hover");

        refreshStyle.normal.background = Resources.Load<Texture2D>("GUI/CatalogTable/Style/Buttons/refresh");
        refreshStyle.active.background = Resources.Load<Texture2D>("GUI/CatalogTable/Style/Buttons/refresh_hover");
        uploadStyle.fontSize = 15;
        uploadStyle.alignment = TextAnchor.MiddleCenter;
        float color = 0.4f;
        uploadStyle.normal.textColor = new Color(color, color, color, 1);
        uploadStyle.active.textColor = new Color(color, color, color, 1);
        floderIcon = Resources.Load<Texture2D>("GUI/CatalogTable/Style/Buttons/floder");

    }

    //initial zone
    void Start()
    {
        // The saved mode is used when present, otherwise mode 1. Only 0 and 1 change iconSize, so
        // any other saved value keeps the field's default.
        if (PlayerPrefs.HasKey("UserSizeSetting"))
        {
            sizeSel = PlayerPrefs.GetInt("UserSizeSetting", sizeSel);
        }
        else
        {
            sizeSel = 1;
        }
        switch (sizeSel)
        {
            case 0:
                iconSize = MIN_ICONSIZE;
                break;
            case 1:
                iconSize = 64f;
                break;
        }
        // Pushes the size to families already present; later ones receive it through AddObject.
        SetIconSize();
    }
    #endregion

    #region icon下载 
    /// <summary>
    /// Downloads waiting for a free slot, started in first-in, first-out order by NextDownLoad.
    /// </summary>
    private List<BundleObj> waitQueue = new List<BundleObj>();

    /// <summary>
    /// Custom bundles are skipped when already ready or requested and are otherwise marked as
    /// requested, so one object downloads only once. Other types have no such guard, and each call
    /// downloads again.
    /// </summary>
    public void DownloadIcon(BundleObj obj)
    {
        if (obj.type == BundleType.Custom)
        {
            if (obj.ready || obj.request)
                return;
            else
                obj.request = true;
        }
        // With five coroutines running, a sixth call lands in waitQueue instead.
        if (loadCount < 5)
        {
            StartCoroutine(_DownloadIcon(obj));
            loadCount++;
        }
        else
            waitQueue.Add(obj);
    }
    /// <summary>
    /// Picks the URL from the bundle type, downloads the image, stores it as obj.icon and, for
    /// custom bundles, builds the material, then frees its slot and starts queued work.
    /// </summary>
    private IEnumerator _DownloadIcon(BundleObj obj)
    {
        string url = string.Empty;
        if (obj.type == BundleType.Texture)
        {
            // For example, id "a12" with ext "png" gives JpgUrl + "a12_icon.png".
            url = JpgUrl + obj.id + "_icon." + obj.ext;
        }
        else if( obj.type == BundleType.Custom )
        {
            // For custom bundles the id itself is the full image URL.
            url = obj.id;
        }
        else 
        {
            // For example, id "m7" at version 3 gives ModelUrl + "m7/3/screenshot_128.jpg".
            url = ModelUrl + obj.id + "/" + obj.version + "/screenshot_128.jpg";
        }

        WWW www = new WWW(url);
        yield return www;
        // A failed request is only logged; obj.icon stays unset and the completion event is not
        // raised.
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogWarning("ClassTable: _DownloadIcon " + obj.id + " v=" + obj.version + ":" + www.error);
        }
        else
        {
            Texture2D icon = new Texture2D(www.texture.width, www.texture.height, TextureFormat.DXT5, false);
            TextureFormat tf = obj.ext == "jpg" ? TextureFormat.RGB24 : TextureFormat.RGBA32;
            www.LoadImageIntoTexture(icon);
            obj.icon = icon;

            //修改缩略图，自定义类型的放在这里实现，否则放在ui中实现
            if (obj.type == BundleType.Custom)
            {
                // Custom bundles use the downloaded image as their texture as well as their icon.
                // The shader depends on the text after the last "." in the id: ".../wall.png"
                // gives "png" and Transparent/Diffuse, while ".../wall.jpg" gives Diffuse. An id
                // with no dot is compared as a whole.
                obj.texture = icon;
                obj.ready = true;
                string suffix = obj.id.Substring(obj.id.LastIndexOf(".") + 1);
                string shaderName = suffix == "png" ? "Transparent/Diffuse" : "Diffuse";
                obj.material = new Material(Shader.Find(shaderName));
                obj.material.mainTexture = obj.texture;
                // Reports completion with the request's progress so listeners of the bundle can
                // refresh.
                obj.OnTextureChange(BundleState.Complete, www.progress, string.Empty);
            }

            if (OnIconDownloadComplete != null)
                OnIconDownloadComplete(obj);
            www.Dispose();
        }
        // Reached on both the success and the error path, so the slot is always returned before
        // the queue is served.
        loadCount--;
        NextDownLoad(obj);
    }

    /// <summary>
    /// Starts queued downloads in order until five are running or the queue is empty.
    /// </summary>
    private void NextDownLoad(BundleObj obj)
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
    #endregion

    #region ---------------通讯及数据解析模块--------
    /// <summary>
    /// Places the panel at the right screen edge, overlapping MainPanel's bottom by 5 px and
    /// reaching the screen bottom. With a 1920x1080 screen and a MainPanel 60 high this gives
    /// (1635, 55, 285, 1025).
    /// </summary>
    public override void CalculateRect()
    {
        float y = 0;
        if (MainPanel.Instance)
            y = MainPanel.Instance.PanelRect.height - 5f;
        panelRect = new Rect(Screen.width - panelRect.width, y, panelRect.width, Screen.height - y);
        panelHeight = (int)panelRect.height;
        panelWidth = (int)panelRect.width;
        rcPanel = panelRect;
    }

    #endregion

    #region --------------GUI&Draw Function module-------

    /// <summary>
    /// Draws the background, the right shadow strip, the search box, the family tab column and the
    /// selected family's list, in that order, then releases a pressed species on mouse-up. Nothing
    /// is drawn while there are no families.
    /// </summary>
    public override void DrawGUI()
    {
        if (familyList.Count <= 0)
            return;

        GUI.skin = guiSkin;
        GUI.Box(new Rect(0f, 0f, rcPanel.width, rcPanel.height), string.Empty);
        if (familyList.Count == 0)
            return;
        // Inset by border on the left and top; the width loses only one border, so the content
        // reaches the right edge where the tab column sits.
        Rect rect = new Rect(border, border, rcPanel.width - border * 1f, rcPanel.height - border * 2);

        //shadow
        float y = 4f;
        float rightShadow = 46f;
        GUI.Box(new Rect(border + rect.width - rightShadow, 0, rightShadow, rcPanel.height), string.Empty, shadowR);

        //search box
        float searchHeight = 35f;
        int pactHeight = 20;
        // The search box leaves room for one border and the shadow strip: with 285 width and
        // border 6, 279 - 6 - 46 gives 227.
        Rect searchRect = new Rect(rect.x, rect.y + y, rect.width - border - rightShadow, searchHeight);
        DrawSearchBox(searchRect);
        y += searchHeight + 5;

        //catalog head
        float headWidth = 46;
        float headHeight = 62f;
        // The tab column is 62 px per family along the right edge; once that is taller than the
        // panel, DrawTableHead switches to scrolling.
        searchRect = new Rect(border + rect.width -  headWidth, rect.y - border - 1, headWidth, headHeight * familyList.Count);
        DrawTableHead(searchRect);
        y += 0;

        //catalog item
        searchRect = new Rect(rect.x, rect.y + y, rect.width - headWidth - border, rect.height - y);
        GUI.Box(searchRect, string.Empty);
        searchRect = new Rect(rect.x, rect.y + y, rect.width - border - headWidth, rect.height - y);
        DrawItemList1(searchRect);
        //鼠标松开，清除数据
        if (pressSpecies != null)
        {
            // Released on any left-button release, wherever the mouse is.
            if (Input.GetMouseButtonUp(0))
            {
                pressSpecies.Press = false;
                pressSpecies = null;
            }
        }
    }

    /// <summary>
    /// Icons render only when iconSize is above MIN_ICONSIZE, so list mode at 30 px hides them and
    /// 64 or 90 px shows them.
    /// </summary>
    private void SetIconSize()
    {
        bool renderIcon = true;
        if (iconSize <= MIN_ICONSIZE)
        {
            renderIcon = false;
        }
        for (int i = 0; i < familyList.Count; i++)
        {
            familyList[i].SetIconSize(iconSize, renderIcon);
        }
    }

    /// <summary>
    /// The placeholder counts as empty. Text is split on spaces, commas and semicolons with empty
    /// parts dropped, so "oak, pine" gives ["oak", "pine"]. If some families report a match and the
    /// current one is not among them, the first match is selected; with no match the tab stays
    /// where it is.
    /// </summary>
    public void SetSearchFilter(string searchText)
    {
        if (searchText == searchInput)
            searchText = string.Empty;

        string[] spliter = searchText.Split(new string[] { " ", ",", ";" }, StringSplitOptions.RemoveEmptyEntries);
        List<int> foundIndex = new List<int>();
        for (int i = 0; i < familyList.Count; i++)
        {
            if (familyList[i].SetSearchFilter(spliter))
            {
                foundIndex.Add(i);
            }
        }

        if (foundIndex.Count > 0 && !foundIndex.Contains(curTable))
        {
            ActiveTable(foundIndex[0]);
        }
    }

    /// <summary>
    /// Raises ClickSpecies, then moves the pressed marker by clearing the old species' Press flag
    /// and storing the new one; the new flag is not set here.
    /// </summary>
    public void OnClickSpecies(ClassInfo clsInfo, BundleObj obj, Species press)
    {
        if (ClickSpecies != null)
            ClickSpecies(clsInfo, obj);

        if (pressSpecies != null)
            pressSpecies.Press = false;

        pressSpecies = press;
    }

    public void OnPressSpecies(ClassInfo clsInfo, BundleObj obj)
    {
        if (PressSpecies != null)
        {
            PressSpecies(clsInfo, obj);
        }
    }

    /// <summary>
    /// The event is raised before removal, so handlers still find the entry; only the first family
    /// with that name is searched.
    /// </summary>
    public void OnDeleteSpecies(ClassInfo clsInfo, BundleObj obj)
    {
        if (DeleteSpecies != null)
            DeleteSpecies(clsInfo, obj);

        for (int f = 0; f < familyList.Count; f++)
        {
            if (familyList[f].GetFamilyName() == clsInfo.family)
            {
                familyList[f].Remove(clsInfo);
                break;
            }
        }
    }

    /// <summary>
    /// Uses the family and genus indices stored in clsInfo as they are, with no range check, and
    /// tells that genus which folder id to show.
    /// </summary>
    public void OnOpenFloder(ClassInfo clsInfo)
    {
        Genus g = familyList[clsInfo.FamilyIndex].GetGenus(clsInfo.GenusyIndex);
        g.ShowFloderID = clsInfo.id;
        
    }

    /// <summary>
    /// Without an icon name, "ClsIcon_" + title is tried and "ClsIcon_Default" is used when its
    /// "_a" texture is missing. A given name loses its extension, so "ClsIcon_Custom.png" becomes
    /// "ClsIcon_Custom". The on-states swap "_a" and "_c", so a selected tab shows the "_c" image.
    /// </summary>
    private void CreateNewFamilyHead(string title, string icon)
    {
        UIFamilyHead famil = new UIFamilyHead(title);
        familyUIList.Add(famil);
        if( string.IsNullOrEmpty( icon ) )
        {
            icon = "ClsIcon_" + title;
            if (Resources.Load<Texture2D>("CatalogHead/" + icon + "_a") == null)
            {
                icon = "ClsIcon_Default";
            }
        }
        else if (icon.LastIndexOf(".") >= 0)
            icon = icon.Substring(0, icon.LastIndexOf("."));
        famil.headStyle.normal.background = Resources.Load<Texture2D>("CatalogHead/" + icon + "_a");
        famil.headStyle.active.background = Resources.Load<Texture2D>("CatalogHead/" + icon + "_c");
        famil.headStyle.onNormal.background = famil.headStyle.active.background;
        famil.headStyle.onActive.background = famil.headStyle.normal.background;
    }

    /// <summary>
    /// Fetches the "_a", "_b" and "_c" PNGs from ModelUrl one after another. They fill normal and
    /// onActive, hover and onHover, and active and onNormal; a failed one is logged and its slots
    /// are left unchanged.
    /// </summary>
    private IEnumerator _DownloadHeadIcon(string title, GUIStyle style)
    {
        string iconType = "png";
        string[] url = new string[]
        {
            ModelUrl + "/ClsIcon_" + title + "_a." +iconType,
            ModelUrl + "/ClsIcon_" + title + "_b." +iconType,
            ModelUrl + "/ClsIcon_" + title + "_c." +iconType,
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
    private void DrawTableHead(Rect rect)
    {
        // Name and label arrays are left holding nulls, so the tabs show only their style images.
        string[] families = new string[familyUIList.Count];
        string[] showName = new string[familyUIList.Count]; ;
        GUIStyle[] styles = new GUIStyle[familyUIList.Count];
        for (int i = 0; i < familyUIList.Count; i++)
        {
            styles[i] = familyUIList[i].headStyle;
        }

        // Scrolling mode: the tabs are clipped to the panel and moved with arrow buttons.
        if (rect.height > rcPanel.height)//創子滾動面
        {
            //滾動按鈕
            int upbtnHeight = 0;    //上箭頭高度
            int dnbtnHeight = 0;    //下箭頭高度
            int btnWidth = 22;      //buttons width
            int btnHeight = 22;      //buttons height
            int cr = (int)((rect.width - btnWidth) * .5f);

            // headScrollPos.y is zero or negative. The up arrow appears once scrolled and moves
            // back by 80% of the panel height, capped at 0; with a 1000 px panel one click moves
            // 800 px.
            if (headScrollPos.y < 0)
            {
                if (GUI.Button(new Rect(rect.x + cr, rect.y, btnWidth, btnHeight), string.Empty, Instance.guiSkin.customStyles[20]))
                {
                    headScrollPos.y += rcPanel.height * 0.8f;
                    headScrollPos.y = Mathf.Min(headScrollPos.y, 0);
                }
                upbtnHeight = btnHeight;
                dnbtnHeight += btnHeight;
            }

            // The down arrow shows while tabs remain below the visible area. Its lower bound is
            // panel height minus column height minus button height: 20 tabs (1240 px) in a 1000 px
            // panel stop at -262.
            if (rect.height - Mathf.Abs(headScrollPos.y) + dnbtnHeight - rcPanel.height > 0)
            {
                if (GUI.Button(new Rect(rect.x + cr, rcPanel.height - btnHeight, btnWidth, btnHeight), string.Empty, Instance.guiSkin.customStyles[21]))
                {
                    headScrollPos.y -= rcPanel.height * 0.8f;
                    headScrollPos.y = Mathf.Max(headScrollPos.y, rcPanel.height - rect.height - btnHeight);
                }
                dnbtnHeight += btnHeight;
            }

            //子滚动区
            GUI.BeginGroup(new Rect(rect.x, rect.y + upbtnHeight, rect.width, rcPanel.height - dnbtnHeight));
            int tabSelect = GUIX.SelectionGrid(new Rect(0, headScrollPos.y, rect.width, rect.height),
                curTable, families, styles, showName, xCount);
            if (tabSelect != curTable)
            {
                curTable = tabSelect;
                if (SelectFamily != null)
                {
                    if (familyList.Count <= curTable)
                        SelectFamily(-1, string.Empty);
                    else
                        SelectFamily(curTable, familyList[curTable].GetFamilyName());
                }
            }
            GUI.EndGroup();
        }
        else
        {
            int tabSelect = GUIX.SelectionGrid(rect,
                curTable, families, styles, showName, xCount);

            if (tabSelect != curTable)
            {
                curTable = tabSelect;
                if (SelectFamily != null)
                {
                    if (familyList.Count <= curTable)
                        SelectFamily(-1, string.Empty);
                    else
                        SelectFamily(curTable, familyList[curTable].GetFamilyName());
                }
            }
        }

        // The tooltip under the mouse is handed to the shared tooltip panel on each draw.
        if (TooltipPanel.Instance)
        {
            TooltipPanel.Instance.ToolTip = GUI.tooltip.ToString();
        }
    }

    private void DrawSearchBox(Rect rect)
    {
        // The cursor color is set to gray for this box only and restored below.
        Color c = GUI.skin.settings.cursorColor;
        GUI.skin.settings.cursorColor = Color.gray;
        GUI.Box(rect, string.Empty, guiSkin.customStyles[0]);

        // Placeholder text draws lighter than real input.
        if (searchText.Equals(searchInput))
            guiSkin.customStyles[2].normal.textColor = new Color(.4f, .4f, .4f);
        else
            guiSkin.customStyles[2].normal.textColor = new Color(.2f, .2f, .2f);

        float bh = 20;
        GUI.Box(new Rect(rect.x + 5f, rect.y + (rect.height - bh) * .5f, bh, bh), string.Empty, guiSkin.customStyles[1]);
        GUI.SetNextControlName("SearchText");
        string txt = GUI.TextField(new Rect(rect.x + 23, rect.y + 5, rect.width - 23 - MIN_ICONSIZE, 25), searchText, 30, guiSkin.customStyles[2]);
        // Only during Repaint: a focused box drops the placeholder so typing starts empty, and an
        // empty unfocused box shows it again; the magnifier style switches with focus.
        if (Event.current.type == UnityEngine.EventType.Repaint)
        {
            if (GUI.GetNameOfFocusedControl() == "SearchText")
            {
                if (txt == searchInput)
                    txt = string.Empty;
                guiSkin.customStyles[1].normal = guiSkin.customStyles[1].hover;
            }
            else
            {
                if (txt == string.Empty)
                    txt = searchInput;
                guiSkin.customStyles[1].normal = guiSkin.customStyles[1].onNormal;
            }
        }
        GUI.skin.settings.cursorColor = c;

        //清除按鈕
        txt = txt.Replace("\n", string.Empty).Replace("\r", string.Empty);
        // The clear button appears only for real input, not for the placeholder.
        if (!txt.Equals(string.Empty) && !txt.Equals(searchInput))
        {
            if (GUI.Button(new Rect(rect.x + rect.width - 18, rect.y + 12, 10, 10), string.Empty, guiSkin.customStyles[3]))
            {
                txt = string.Empty;
            }
        }


        // The filter runs only when the text changed; the placeholder filters as empty.
        if (txt != searchText)
        {
            searchText = txt;
            if (searchText.Equals(searchInput))
                SetSearchFilter(string.Empty);
            else
                SetSearchFilter(searchText);
        }
    }

    /// <summary>
    /// The scroll content is as tall as the family reports from GetSize. The wheel scrolls only
    /// while the mouse is inside PanelRect, at -100 px per unit, so a 0.1 wheel step lowers
    /// scrollPos.y by 10, clamped between 0 and the content height.
    /// </summary>
    private void DrawItemList1(Rect rect)
    {
        if (curTable >= familyList.Count)
            return;

        float sw = 0;
        float sb = 8;
        Rect viewRect = new Rect(rect.x, rect.y, rect.width - sw, rect.height);
        foldSize = familyList[curTable].GetSize();
        float w = viewRect.width - sb;
        Rect rc = new Rect(0f, 0, w, foldSize);
        float wheelFactor, dt;
        Rect rcPanel = PanelRect;
        if (rcPanel.Contains(new Vector2(Input.mousePosition.x, Input.mousePosition.y)))
        {
            //滚动
            wheelFactor = -100f;
            dt = Input.GetAxis("Mouse ScrollWheel");
            scrollPos.y += dt * wheelFactor;
            scrollPos.y = Mathf.Clamp(scrollPos.y, 0, rc.height);
        }
        scrollPos = GUI.BeginScrollView(viewRect, scrollPos, rc);
        familyList[curTable].OnDraw((new Rect(0, 0, rc.width, rc.height)));
        GUI.EndScrollView();
    }

    /// <summary>
    /// Draws the selected family straight into rect, with no scroll view.
    /// </summary>
    private void DrawItemList2(Rect rect)
    {
        if (curTable >= familyList.Count)
            return;

        familyList[curTable].OnDraw(rect);
    }

    private void DrawItemList3(Rect rect)
    {
        if (curTable >= familyList.Count)
            return;

        familyList[curTable].OnDraw(rect);
    }

    /// <summary>
    /// Two-cell toggle between list and icon mode: 0 sets 30 px and 1 sets 90 px. The choice is
    /// saved under "UserSizeSetting", which Start reads on the next run.
    /// </summary>
    private void DrawShowType(Rect rect)
    {
        string[] typeSets = new string[2];
        string[] typeNames = new string[] { Language.get("列表显示"), Language.get("图标显示") };

        GUIStyle[] styles = new GUIStyle[] { guiSkin.customStyles[4], guiSkin.customStyles[5] };
        int sel = GUIX.SelectionGrid(rect, sizeSel, typeSets, styles, typeNames, 2, 3f);
        if (sel != sizeSel)
        {
            sizeSel = sel;
            switch (sizeSel)
            {
                case 0:
                    iconSize = MIN_ICONSIZE;
                    break;
                case 1:
                    iconSize = 90f;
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


    #endregion

    #region ---------other function module------------- 

    /// <summary>
    /// Genus opened by FoldOtherGenus, with -1 meaning none; UnFoldCurrentGenus reopens it after
    /// the custom list is rebuilt.
    /// </summary>
    private int curGenusIdx = -1;
    private string curGenusName = string.Empty;
    /// <summary>
    /// The current family folds every other genus and returns the kept genus's index. Scrolling
    /// assumes each earlier genus is one header tall: HeadSize 40 at index 3 scrolls to 120.
    /// </summary>
    public void FoldOtherGenus(string genus)
    {
        curGenusIdx = familyList[curTable].FoldOtherGenus(genus);
        curGenusName = genus;
        if (curGenusIdx != -1)
        {
            scrollPos.y = familyList[curTable].GetGenus(curGenusIdx).HeadSize * curGenusIdx;
        }
    }

    private void UnFoldCurrentGenus()
    {
        // Does nothing until FoldOtherGenus has recorded a genus.
        if (curGenusIdx == -1 || string.IsNullOrEmpty(curGenusName))
            return;
        familyList[curTable].UnFoldGenus(curGenusIdx, curGenusName);
    }

    /// <summary>
    /// Overlays the background texture of skin style 8; DrawInvalidMask uses style 18.
    /// </summary>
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
    /// 请求自定义纹理信息
    /// </summary>
    /// <returns></returns>
    private IEnumerator LoadCustomTetureJson()
    {
        // Defaults to hostUrl + "/zone/getMylibJSON2/" + the user id; a non-empty
        // refreshCustomTextureURL replaces it.
        string url = string.Format("{0}/zone/getMylibJSON2/{1}", BaseApp.Instance.hostUrl, UserInfo.userID);
        if (UserInfo.refreshCustomTextureURL != string.Empty)
        {
            url = UserInfo.refreshCustomTextureURL;
        }

        //如果本地还未编译完，则提示
        string lockfile = Application.dataPath.Substring(0, Application.dataPath.LastIndexOf("/") + 1) + "lock";
        if (System.IO.File.Exists(lockfile))
        {
            PromptPanel.Instance.ShowInfo("库文件更新中，请稍后", 2f);
            yield return null;
        }

        Debug.Log(string.Format("custom url: {0}", url));
        WWW www = new WWW(url);
        yield return www;
        if (!string.IsNullOrEmpty(www.error))
        {
            Debug.LogError(string.Format("custom json load error: {0}   {1}", url, www.error));
            yield break;
        }

        //加载图片不卡顿
        yield return new WaitForEndOfFrame();

        //解析json
        string jsonString = www.text;
        // A reply starting with "<" is taken as a markup error page and dropped before it reaches
        // the JSON parser.
        if (jsonString.StartsWith("<"))
        {
            Debug.LogError("CustomJson is Error: " + jsonString);
            yield break;
        }

        JsonData genusCustom = JsonMapper.ToObject(jsonString);
        // A reply without a "custom" key stops here, before the custom family is touched.
        if (null == genusCustom || !genusCustom.ContainsKey("custom"))
            yield break;

        // The custom family is emptied only once the reply reads as a custom list, so a failed
        // download or a bad reply leaves the old list in place.
        for (int i = 0; i < familyList.Count; i++)
        {
            if (familyList[i].GetFamilyName() == "custom")
            {
                familyList[i].Clear();
                break;
            }
        }

        JsonData genusArray = genusCustom["custom"];
        // An empty list still adds an entry with no genus, species or id, so the custom family and
        // its tab exist.
        if (genusArray.Count == 0)
        {
            Instance.AddObject("custom", null, null, null, false, "ClsIcon_Custom");
            yield break;
        }

        //========business logic zone=========
        //请求成功，分析数据    
        for (int i = 0; i < genusArray.Count; i++)
        {
            JsonData genusData = genusArray[i];
            // Each genus needs "title" and "children"; a genus with no children is added as a
            // genus-only entry.
            string genus = genusData["title"].ToString();

            JsonData speciesArray = genusData["children"];
            if (speciesArray.Count == 0)
            {
                Instance.AddObject("custom", genus, null, null, false, "ClsIcon_Custom");
                continue;
            }

            for (int j = 0; j < speciesArray.Count; j++)
            {
                JsonData speciesData = speciesArray[j];
                string id = speciesData["id"].ToString();
                string species = speciesData["title"].ToString();
                string type = speciesData["type"].ToString();

                #region add floder
                // A folder whose "show" is false is skipped together with all its children. A
                // shown folder is added as a folder entry, and each child is filed under it with
                // the folder id as parent.
                if (type == "Floder")
                {
                    string showProperty = "show";
                    if (speciesData.ContainsKey(showProperty))
                    {
                        bool show = bool.Parse(speciesData[showProperty].ToString());
                        if (!show)
                        {
                            continue;
                        }
                    }
                    ClassInfo clsInfo = new ClassInfo("custom", genus, species, id, species, species, true);
                    Instance.AddObject(clsInfo, false, "ClsIcon_Custom");

                    JsonData floderArray = speciesData["children"];
                    if (floderArray.Count == 0) continue;

                    for (int z = 0; z < floderArray.Count; z++)
                    {
                        JsonData floderData = floderArray[z];
                        string id2 = floderData["id"].ToString();
                        string title2 = floderData["title"].ToString();
                        string type2 = floderData["type"].ToString();                        
                        // Each child is registered with BundleLibrary before its own "show" check,
                        // so hidden children still have their data stored but are not listed.
                        BundleLibrary.Instance.AddJsonData(id2, floderData);
                        //用于控制收费
                        bool pay2 = false;
                        if (floderData.ContainsKey("pay"))
                        {
                            // Entries without "pay" are treated as free.
                            pay2 = bool.Parse(floderData["pay"].ToString());
                        }
                        showProperty = "show";
                        if (floderData.ContainsKey(showProperty))
                        {
                            bool show = bool.Parse(floderData[showProperty].ToString());
                            if (!show)
                            {
                                continue;
                            }
                        }
                        ClassInfo clsInfo2 = new ClassInfo("custom", genus, species, id2, id, title2, false);
                        if (pay2)
                        {
                            clsInfo2.pay = true;
                        }
                        Instance.AddObject(clsInfo2, false, "ClsIcon_Custom");       
                    }
                }
                #endregion
                else
                {
                    // Plain items are also registered before the "show" check, so a hidden item
                    // has its data stored but gets no catalog entry.
                    BundleLibrary.Instance.AddJsonData(id, speciesData);
                    bool pay = false;
                    if (speciesData.ContainsKey("pay"))
                    {
                        pay = bool.Parse(speciesData["pay"].ToString());
                    }
                    string showProperty = "show";
                    if (speciesData.ContainsKey(showProperty))
                    {
                        bool show = bool.Parse(speciesData[showProperty].ToString());
                        if (!show)
                        {
                            continue;
                        }
                    }
                    ClassInfo clsInfo = new ClassInfo("custom", genus, species, id);
                    if (pay)
                    {
                        clsInfo.pay = true;
                    }
                    Instance.AddObject(clsInfo, false, "ClsIcon_Custom");
                }
            }
        }
        // The genus opened before the rebuild is opened again.
        UnFoldCurrentGenus();
    }

    #endregion
}
}
