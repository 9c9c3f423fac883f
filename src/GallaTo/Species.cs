/*
 * Draws catalog entries as IMGUI buttons, adds two IMGUI helpers (a toggle grid and a manual
 * scroll view), and shows or hides the catalog panel with an edge toggle. Species binds one
 * ClassInfo, finds its bundle object lazily in OnDraw, and passes clicks, open-folder and delete
 * requests to CatalogPanel. The focus and press flags persist across frames, so OnClickSpecies
 * fires only once until Press is cleared from outside. A GUIX.BeginScrollView call must be paired
 * with EndScrollView, which closes both groups it opens.
 */
using UnityEngine;
using DragIcon = QuameLor.DragIcon;
using System;
using Dranonor;
using LitJson;

namespace GallaTo
{
    public class Species
    {
        /// <summary>
        /// The shared ClassInfo; the constructor also writes this entry's index into it, so the
        /// same index is visible from the ClassInfo.
        /// </summary>
        private ClassInfo classInfo;
        /// <summary>
        /// Filled on the first OnDraw for non-folder entries and cached, so the library lookup runs
        /// only until it succeeds.
        /// </summary>
        private BundleObj bundleObj;

        private bool focus;//鼠标放在按钮上
        private bool press;
        /// <summary>
        /// Written by SetSearchFilter; while false, OnDraw draws nothing and returns false.
        /// </summary>
        private bool canShow = true;

        //新建生物图标
        public Species(ClassInfo clsInfo, int idx)
        {
            clsInfo.SpeciesIndex = idx;
            classInfo = clsInfo;
        }

        public bool Focus
        {
            get
            {
                return focus;
            }
            set
            {
                focus = value;
            }
        }

        public bool Press
        {
            get
            {
                return press;
            }
            set
            {
                press = value;
            }
        }

        #region 生物图标绘制

        //绘制生物图标，返回是否需要继续绘制列表
        public bool OnDraw(Rect rect, bool list, float titleH)
        {
            if (!canShow)
            {
                return false;
            }

            // The lookup runs only while bundleObj is null; once found it is cached, so the icon
            // download is requested only on that first frame and later frames skip this block.
            if (bundleObj == null && !classInfo.isFloder)
            {
                bundleObj = BundleLibrary.Instance.FindBundleObj(classInfo.id);
                if (bundleObj == null)
                {
                    return false;
                }

                //图标加载失败  在云端下载图标
                if (bundleObj.icon == null)
                {
                    CatalogPanel.Instance.DownloadIcon(bundleObj);
                    return true;
                }
            }


            bool click = false;
            bool fdClose = false;
            bool isExpMode = false;

            // Folders use the panel's shared folder icon, so they never need a bundle object.
            Texture species = classInfo.isFloder ? CatalogPanel.Instance.floderIcon : bundleObj.icon;

            if (list)
            {
                // List mode shows icon plus text; the species name is used when floder is empty,
                // otherwise the title, prefixed with a space to separate it from the icon.
                string title = " " + (string.IsNullOrEmpty(classInfo.floder) ? classInfo.species : classInfo.title);
                if (!classInfo.ok) { title += "(类型冲突)"; }
                GUIStyle style = CatalogPanel.Instance.guiSkin.customStyles[7];
                if (!isExpMode)
                {
                    if (GUI.RepeatButton(rect, new GUIContent(title, species, string.Empty), style))
                        click = true;
                }
                else
                {
                    GUI.Label(rect, new GUIContent(title, species, string.Empty), style);
                }
            }
            else
            {
                string title = string.IsNullOrEmpty(classInfo.floder) ? classInfo.species : classInfo.title;
                if (!classInfo.ok) { title += "(类型冲突)"; }
                // The hover tooltip is blanked while a drag icon is shown or when tips are turned
                // off in user settings.
                if (DragIcon.Instance.showIcon) { title = string.Empty; }
                if (!UserInfo.showTips) { title = string.Empty; }
                if (!isExpMode)
                {
                    // RepeatButton reports true on every frame the button is held, and the extra
                    // check limits clicks to the left mouse button.
                    if (GUI.RepeatButton(rect, new GUIContent(species, title)))
                        if (Input.GetMouseButton(0))
                            click = true;
                }
                else
                {
                    GUI.Label(rect, new GUIContent(species, title), GUI.skin.button);
                }

                //付费生物标识
                if (classInfo.pay)
                {
                    // The paid badge fills the top-right quarter: for an 80-pixel-wide rect, w is
                    // 40 and the badge is a 40x40 square at rect.x + 40.
                    float w = rect.width * 0.5f;
                    GUI.DrawTexture(new Rect(rect.x + w, rect.y, w, w), GUI.skin.customStyles[19].normal.background);
                }
            }

            if (fdClose)
            {
                CatalogPanel.Instance.OnDeleteSpecies(classInfo, bundleObj);
            }
            else if (click)
            {
                if (classInfo.isFloder)
                {
                    CatalogPanel.Instance.OnOpenFloder(classInfo);
                }
                else
                {
                    CatalogPanel.Instance.OnPressSpecies(classInfo, bundleObj);
                    focus = true;
                    // The press flag makes OnClickSpecies fire once per hold, while OnPressSpecies
                    // keeps firing on every held frame.
                    if (!press)
                    {
                        CatalogPanel.Instance.OnClickSpecies(classInfo, bundleObj, this);
                        press = true;
                    }
                }
            }
            if (!classInfo.ok)
            {
                CatalogPanel.Instance.DrawInvalidMask(rect);
            }
            if (focus)
            {
                CatalogPanel.Instance.DrawForcusMask(rect);
            }

            // Pushes the tooltip of the control under the mouse to the shared tooltip panel on
            // each drawn entry.
            TooltipPanel.Instance.ToolTip = GUI.tooltip.ToString();

            return true;
        }

        //检测搜索条件，出现则绘制
        public bool SetSearchFilter(string[] searchRules)
        {
            // A null rule list shows every entry; an empty array hides it, because canShow starts
            // false and nothing can match.
            if (searchRules != null)
            {
                canShow = false;
                for (int i = 0; i < searchRules.Length; i++)
                {
                    // Case-insensitive substring match on the species name; one matching rule is
                    // enough, e.g. rule "cat" shows "Wildcat".
                    if (classInfo.species.ToLower().Contains(searchRules[i].ToLower()))
                    {
                        canShow = true;
                        break;
                    }
                }
            }
            else
            {
                canShow = true;
            }

            return canShow;
        }
        #endregion

        #region 装配体与对应生物信息的获取
        //获取生物id
        public string GetSpeciesID()
        {
            return classInfo.id;
        }

        //获取生物名（对应种）
        public string GetSpeciesName()
        {
            return classInfo.species;

        }

        //获取属名
        public string GetGenusName()
        {
            return classInfo.genus;

        }

        //获取目名
        public string GetFamilyName()
        {
            return classInfo.family;

        }

        public ClassInfo GetClassInfo()
        {
            return classInfo;
        }
        #endregion
    }


    #region 生物目录

    public static class GUIX
    {
        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount)
        {
            int count = texts.Length;
            int x = xCount;
            // Rows are rounded up so a short last row still fits: 5 texts with xCount 2 give 3
            // rows, each cell width/2 by height/3.
            int y = Mathf.CeilToInt((float)texts.Length / xCount);
            float w = position.width / x;
            float h = position.height / y;
            int xp = 0;
            int yp = 0;
            GUI.BeginGroup(position);
            for (int i = 0; i < count; i++)
            {
                bool on = i == selected ? true : false;

                // Only the selected index is drawn on; a clicked toggle returns true and takes the
                // selection, and re-clicking the selected one leaves it selected.
                if (GUI.Toggle(new Rect(xp * w, yp * h, w, h), on, texts[i]))
                {
                    selected = i;
                }

                // Cells fill row by row, wrapping to a new row after xCount columns.
                if (++xp >= x)
                {
                    yp++;
                    xp = 0;
                }
            }
            GUI.EndGroup();
            return selected;
        }

        public static int SelectionGrid(Rect position, int selected, string[] texts, GUIStyle[] styles, string[] tips, int xCount, float space = 0)
        {
            // styles and tips are indexed like texts, so both arrays need at least texts.Length
            // entries.
            int count = texts.Length;
            int x = xCount;
            int y = Mathf.CeilToInt((float)texts.Length / xCount);
            float w = position.width / x;
            float h = position.height / y;
            int xp = 0;
            int yp = 0;
            GUI.BeginGroup(position);
            for (int i = 0; i < count; i++)
            {
                bool on = i == selected ? true : false;

                //选择框会有一个空隙，手动修了
                if (GUI.Toggle(new Rect(xp * w, yp * (h - 1), w - space, h), on, new GUIContent(texts[i], tips[i]), styles[i]))
                {
                    selected = i;
                }

                if (++xp >= x)
                {
                    yp++;
                    xp = 0;
                }
            }
            GUI.EndGroup();
            return selected;
        }


        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect contentRect, bool useHorizontal, bool useVertical, GUIStyle hStyle, GUIStyle vStyle)
        {
            // Bar thickness is measured from the styles: x holds the horizontal bar's height and y
            // the vertical bar's width.
            Vector2 scrollWidth = new Vector2(hStyle.CalcSize(GUIContent.none).y, vStyle.CalcSize(GUIContent.none).x);
            Rect rect = position;
            // The viewport shrinks to make room for each bar, e.g. a 200x100 area with a 15-pixel
            // vertical bar leaves a 185-wide viewport with the bar at x + 185.
            if (useHorizontal)
            {
                rect.height -= scrollWidth.x;
            }
            if (useVertical)
            {
                rect.width -= scrollWidth.y;
            }
            if (useHorizontal)
            {
                Rect hRect = new Rect(position.x, position.y + rect.height, rect.width, scrollWidth.x);
                scrollPosition.x = GUI.HorizontalScrollbar(hRect, scrollPosition.x, rect.width, 0, contentRect.width);
            }
            if (useVertical)
            {
                Rect vRect = new Rect(position.x + rect.width, position.y, scrollWidth.y, rect.height);
                scrollPosition.y = GUI.VerticalScrollbar(vRect, scrollPosition.y, rect.height, 0, contentRect.height);
            }
            // The outer group clips to the viewport; the inner group shifts the content by the
            // negative scroll offset so scrolled-away parts fall outside the clip.
            GUI.BeginGroup(rect);
            contentRect.x = -scrollPosition.x;
            contentRect.y = -scrollPosition.y;
            GUI.BeginGroup(contentRect);
            return scrollPosition;
        }
        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect contentRect, bool useHorizontal, bool useVertical)
        {
            return BeginScrollView(position, scrollPosition, contentRect, useHorizontal, useVertical, GUI.skin.horizontalScrollbar, GUI.skin.verticalScrollbar);
        }

        /// <summary>
        /// Closes the inner content group and then the outer viewport group opened by
        /// BeginScrollView.
        /// </summary>
        public static void EndScrollView()
        {
            GUI.EndGroup();
            GUI.EndGroup();
        }
    }

    //目录 显示切换按钮
    public class CatalogToggleBtn : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake, so the last instance to wake becomes the shared one.
        /// </summary>
        public static CatalogToggleBtn Instance { get; private set; }

        private GUIStyle toggleStyle = new GUIStyle();
        Vector2 size = new Vector2(10, 20);

        public float offsetX = 5.5f;//阴影偏移像素量

        private void Awake()
        {
            Instance = this;

            Texture2D tex0 = Resources.Load<Texture2D>("GUI/CatalogTable/ToggleBtn_ToLeft");
            Texture2D tex1 = Resources.Load<Texture2D>("GUI/CatalogTable/ToggleBtn_ToRight");
            toggleStyle.normal.background = tex0;
            // Off states show the left-arrow texture and on states the right-arrow texture.
            toggleStyle.onActive.background = tex1;

            toggleStyle.active.background = tex0;
            toggleStyle.onNormal.background = tex1;

            // The button takes the left-arrow texture's size, replacing the 10x20 default.
            size.Set(tex0.width, tex0.height);
        }

        private void OnGUI()
        {
            if (CatalogPanel.Instance != null)
            {
                var sw = CatalogPanel.Instance.gameObject.activeSelf;

                Rect catR = CatalogPanel.Instance.PanelRect;
                // Placed just left of the panel and centred on it vertically, e.g. a 20x60 button
                // beside a panel at x 800 centred at y 300 gives (780, 270).
                Rect togR = new Rect(catR.x - size.x, catR.center.y - size.y * 0.5f, size.x, size.y);

                // While the panel is hidden the button sits at the right screen edge.
                if (sw == false)
                {
                    togR.x = Screen.width - size.x;
                }

                //阴影偏移像素量
                togR.x += offsetX;


                bool value = GUI.Toggle(togR, sw, string.Empty, toggleStyle);
                // The toggle mirrors whether the panel is active, so a change means the user
                // clicked it.
                if (sw != value)
                {
                    if (sw)
                    {
                        // Hiding the panel also clears the current selection and has the GUI
                        // manager recalculate its rects; showing only reactivates the panel.
                        CatalogPanel.Instance.gameObject.SetActive(false);
                        Selector.Instance.ClearSelection();

                        GUIManager.Instance.RecalculateRect();
                    }
                    else
                    {
                        CatalogPanel.Instance.gameObject.SetActive(true);
                    }
                }
            }
        }
    }
    #endregion
}
