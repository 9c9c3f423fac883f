/*
 * Draws and filters catalog entries with Unity's immediate-mode GUI, and adds small layout helpers
 * and an edge toggle that shows or hides the catalog panel. Each Species wraps one ClassInfo, and
 * its OnDraw runs on every GUI pass. OnDraw looks up the entry's bundle once, draws the entry as a
 * list row or an icon button, and reports presses back to CatalogPanel. SetSearchFilter sets the
 * visibility flag that OnDraw checks first. GUIX builds a scroll view from nested groups, so each
 * BeginScrollView needs a matching EndScrollView.
 */
using UnityEngine;
using LitJson;
using Dranonor;

namespace QuameLor
{
    public class Species
    {
        /// <summary>
        /// Set only by SetSearchFilter; while false, OnDraw draws nothing and returns false.
        /// </summary>
        private bool canShow = true;

        private ClassInfo classInfo;
        /// <summary>
        /// Looked up on the first draw and kept once found, so the library lookup stops after it
        /// succeeds.
        /// </summary>
        private BundleObj bundleObj;

        /// <summary>
        /// OnDraw only ever sets these to true, so clearing them has to go through the properties.
        /// </summary>
        private bool forcus, press;


        /// <summary>
        /// Writes the index into the ClassInfo it is given, so a ClassInfo passed to two Species
        /// keeps the later index.
        /// </summary>
        public Species(ClassInfo clsInfo, int idx)
        {
            clsInfo.SpeciesIndex = idx;
            classInfo = clsInfo;
        }

        public bool Forcus { get { return forcus; } set { forcus = value; } }
        public bool Press { get { return press; } set { press = value; } }

        /// <summary>
        /// Returns false when filtered out or when no bundle matches the id, and true otherwise,
        /// including the pass that only requests an icon. The list flag picks a text row over an
        /// icon button; titleH is not read.
        /// </summary>
        public bool OnDraw(Rect rect, bool list, float titleH)
        {
            if (!canShow) { return false; }


            if (bundleObj == null)
            {
                bundleObj = BundleLibrary.Instance.FindBundleObj(classInfo.id);
                if (bundleObj == null) { return false; }
                // A found bundle with no icon requests a download and skips drawing this pass;
                // bundleObj stays cached, so later passes skip this block and draw with whatever
                // icon the bundle holds by then.
                if (bundleObj.icon == null)
                {
                    CatalogPanel.Instance.DownloadIcon(bundleObj);
                    return true;
                }
            }
            bool onPressed = false;
            bool onMenu = false;
            bool editing = false;


            if (list)
            {
                string str = " " + classInfo.species;
                if (!classInfo.ok) { str += "(类型冲突)"; }
                GUIStyle style = CatalogPanel.Instance.guiSkin.customStyles[7];

                if (!editing)
                {
                    // RepeatButton returns true on every pass while the button is held, not only
                    // on the first click.
                    if (GUI.RepeatButton(rect, new GUIContent(str, bundleObj.icon, string.Empty), style))
                    {
                        onPressed = true;
                    }
                }
                else { GUI.Label(rect, new GUIContent(str, bundleObj.icon, string.Empty), style); }
                

            }
            else
            {
                string str = classInfo.species;
                if (!classInfo.ok) { str += "(类型冲突)"; }
                // While a drag icon is shown the tooltip text is blanked, so no tooltip appears
                // during a drag.
                if (DragIcon.Instance.showIcon) { str = string.Empty; }

                if(editing == false)
                {
                    // Also requires Input to report the left button as held.
                    if (GUI.RepeatButton(rect, new GUIContent(bundleObj.icon, str))
                         && Input.GetMouseButton(0))
                    {
                        onPressed = true;
                    }
                }
                else
                {
                    GUI.Label(rect, new GUIContent(bundleObj.icon, str), GUI.skin.button);
                }

                // Paid entries get a badge on the top-right quarter: for a 64-wide rect, s is 32
                // and the badge is a 32x32 square at x+32.
                if (classInfo.pay)
                {
                    float s = rect.width * 0.5f;
                    GUI.DrawTexture(new Rect(rect.x + s, rect.y, s, s), GUI.skin.customStyles[19].normal.background);
                }
            }
            

            if (onMenu)
            {
                CatalogPanel.Instance.OnDeleteSpecies(classInfo, bundleObj);
            }

            else if (onPressed)
            {
                // OnPressSpecies fires on every held pass, but OnClickSpecies fires only while
                // press is false, which turns a held press into a single click until press is
                // reset.
                CatalogPanel.Instance.OnPressSpecies(classInfo, bundleObj);
                forcus = true;
                if (!press)
                {
                    CatalogPanel.Instance.OnClickSpecies(classInfo, bundleObj, this);
                    press = true;
                }
            }
            

            // Masks are drawn after the button so they lie on top of it.
            if (!classInfo.ok) { CatalogPanel.Instance.DrawInvalidMask(rect); }
            if (forcus) { CatalogPanel.Instance.DrawForcusMask(rect); }
            

            // Copied on every draw, so the tooltip panel holds the value from the latest one.
            TooltipPanel.Instance.ToolTip = GUI.tooltip.ToString();
            return true;
        }

        /// <summary>
        /// Case-insensitive substring match: the entry stays visible if its species name contains
        /// any rule, so rules {"ros"} keep "Rosa". A null array shows every entry; an empty array
        /// hides it, since no rule can match.
        /// </summary>
        public bool SetSearchFilter(string[] searchRules)
        {
            if (searchRules != null)
            {
                canShow = false;
                for (int i = 0; i < searchRules.Length; i++)
                {
                    if (classInfo.species.ToLower().Contains(searchRules[i].ToLower()))
                    {
                        canShow = true;
                        break;
                    }
                }
            }
            else { canShow = true; }
            return canShow;
        }

        public string GetSpeciesID()
        {
            return classInfo.id;
        }

        public string GetSpeciesName()
        {
            return classInfo.species;
        }

        public string GetGenusName()
        {
            return classInfo.genus;
        }

        public string GetFamilyName()
        {
            return classInfo.family;
        }

        public ClassInfo GetClassInfo()
        {
            return classInfo;
        }
    }

    public static class GUIX
    {
        /// <summary>
        /// Rows are ceil(count/xCount): 7 texts with xCount 3 give 3 rows of cells width/3 by
        /// height/3, filled left to right. Since selected changes inside the loop, later cells
        /// compare against the new value. Clicking the selected toggle makes it return false but
        /// leaves selected as it was, so the selection can't be cleared.
        /// </summary>
        public static int SelectionGrid(Rect position, int selected, string[] texts, int xCount)
        {
            int length = texts.Length;
            int xcount = xCount;
            int ycount = Mathf.CeilToInt((float)texts.Length / xCount);

            float ifloat = position.width / xcount;
            float jfloat = position.height / ycount;
            int i = 0; int j = 0;
            GUI.BeginGroup(position);
            for (int index = 0; index < length; index++)
            {
                bool sel = index == selected ? true : false;
                if (GUI.Toggle(new Rect(i * ifloat, j * jfloat, ifloat, jfloat), sel, texts[index]))
                {
                    selected = index;
                }
                if (++i >= xcount) { j++; i = 0; }
            }
            GUI.EndGroup();
            return selected;
        }
        /// <summary>
        /// Same grid, but each cell takes its own style and tooltip, so styles and tips must be at
        /// least as long as texts; each cell is narrowed by space to leave a gap.
        /// </summary>
        public static int SelectionGrid(Rect position, int selected, string[] texts, GUIStyle[] styles, string[] tips, int xCount, float space)
        {
            int length = texts.Length;
            int xcount = xCount;
            int ycount = Mathf.CeilToInt((float)texts.Length / xCount);

            float ifloat = position.width / xcount;
            float jfloat = position.height / ycount;
            int i = 0; int j = 0;
            GUI.BeginGroup(position);
            for (int index = 0; index < length; index++)
            {
                bool sel = index == selected ? true : false;
                if (GUI.Toggle(new Rect(i * ifloat, j * (jfloat - 1), ifloat - space, jfloat), sel, new GUIContent(texts[index], tips[index]), styles[index]))
                {
                    selected = index;
                }
                if (++i >= xcount) { j++; i = 0; }
            }
            GUI.EndGroup();
            return selected;
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect contentRect, bool useHorizontal, bool useVertical, GUIStyle hStyle, GUIStyle vStyle)
        {
            // x holds the horizontal bar's height and y the vertical bar's width. With position
            // 300x200 and both bars 15 thick, the view is 285x185, with bars below and to the
            // right.
            Vector2 scrollbarSize = new Vector2(hStyle.CalcSize(GUIContent.none).y, vStyle.CalcSize(GUIContent.none).x);

            Rect viewRect = position;

            if (useHorizontal) { viewRect.height -= scrollbarSize.x; }
            if (useVertical) { viewRect.width -= scrollbarSize.y; }

            if (useHorizontal) {
                Rect scrollbarRectH = new Rect(position.x, position.y + viewRect.height, viewRect.width, scrollbarSize.x);
                scrollPosition.x = GUI.HorizontalScrollbar(scrollbarRectH, scrollPosition.x, viewRect.width, 0, contentRect.width);
            }
            if (useVertical) {
                Rect scrollbarRectV = new Rect(position.x + viewRect.width, position.y, scrollbarSize.y, viewRect.height);
                scrollPosition.y = GUI.VerticalScrollbar(scrollbarRectV, scrollPosition.y, viewRect.height, 0, contentRect.height);
            }

            // The outer group clips to the view, and the inner one is shifted by the negative
            // scroll offset. Both stay open for EndScrollView to close.
            GUI.BeginGroup(viewRect);
            contentRect.x = -scrollPosition.x;
            contentRect.y = -scrollPosition.y;
            GUI.BeginGroup(contentRect);
            return scrollPosition;
        }

        public static Vector2 BeginScrollView(Rect position, Vector2 scrollPosition, Rect contentRect, bool useHorizontal, bool useVertical)
        {
            return BeginScrollView(position, scrollPosition, contentRect, useHorizontal, useVertical, GUI.skin.horizontalScrollbar, GUI.skin.verticalScrollbar);
        }

        public static void EndScrollView()
        {
            GUI.EndGroup(); GUI.EndGroup();
        }
    }

    public class CatalogToggleBtn : MonoBehaviour {
        public float offsetX = 5.5f;
        private GUIStyle toggleStyle = new GUIStyle();
        private Vector2 size = new Vector2(10, 20);

        public static CatalogToggleBtn Instance { get; private set; }

        void Awake()
        {
            Instance = this;

            Texture2D exitTex = Resources.Load<Texture2D>("GUI/CatalogTable/ToggleBtn_ToLeft");
            Texture2D entryTex = Resources.Load<Texture2D>("GUI/CatalogTable/ToggleBtn_ToRight");

            toggleStyle.normal.background = exitTex;
            toggleStyle.onActive.background = entryTex;

            toggleStyle.active.background = exitTex;
            toggleStyle.onNormal.background = entryTex;

            // The button takes its size from the left-arrow texture in place of the default 10x20.
            size.Set(exitTex.width, exitTex.height);
        }

        void OnGUI()
        {
            var catalog = CatalogPanel.Instance;
            if (catalog != null)
            {
                bool showed = catalog.gameObject.activeSelf;
                Rect catalogRect = catalog.PanelRect;
                // Centered vertically on the panel, just left of its left edge; when the panel is
                // hidden, the button moves to the right screen edge. offsetX then shifts it right
                // in both cases.
                Rect rect = new Rect(catalogRect.x - size.x, catalogRect.center.y - size.y * 0.5f, size.x, size.y);
                if (!showed) { rect.x = Screen.width - size.x; }
                rect.x += offsetX;
                // The toggle's on state mirrors whether the panel is shown, so a changed value
                // means the user clicked it.
                bool newValue = GUI.Toggle(rect, showed, string.Empty, toggleStyle);
                if (showed != newValue)
                {
                    if (showed)
                    {
                        // Hiding clears the selection, recalculates GUI rects and records a zero
                        // panel width. Showing records the width from this pass's PanelRect.
                        catalog.gameObject.SetActive(false);
                        Selector.Instance.ClearSelection();
                        GUIManager.Instance.RecalculateRect();
                        ((ViewApp)BaseApp.Instance).catalogPanelWidth = 0;
                    }
                    else
                    {
                        catalog.gameObject.SetActive(true);
                        ((ViewApp)BaseApp.Instance).catalogPanelWidth = (int)catalogRect.width;
                    }
                }
            }
            else
            {
                ((ViewApp)BaseApp.Instance).catalogPanelWidth = 0;
            }
        }
    }
}
