/*
 * Holds the species of one family/genus pair and draws them as a foldable section. Plain entries
 * and folder entries (isFloder) go into speciesList, while entries that name a folder go into
 * floderDict under that folder key. ShowFloderID chooses which list is shown and reapplies any
 * stored search rules. SetSearchFilter sets the visible count and whether the section is drawn at
 * all. OnDraw draws a header (a toggle, or a breadcrumb when a folder is open) and, when unfolded,
 * a grid or list in a scroll view, then records the height that GetSize reports. SetIconSize sets
 * the layout mode and cell size that OnDraw uses.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GallaTo
{
    internal class Genus
    {
        string family;
        string genus;
        List<Species> speciesList;
        Species focusSpecies;

        /// <summary>
        /// Maps a folder key to the species filed under it; these species never appear in
        /// speciesList.
        /// </summary>
        Dictionary<string, List<Species>> floderDict = new Dictionary<string, List<Species>>();

        float border;
        /// <summary>
        /// Starts folded; only the genus built at position 0 starts expanded.
        /// </summary>
        bool fold = true;
        float height;

        ShowMode showMode;
        float headSize = 37;
        float elemSize = 50;
        int showElemCount;
        /// <summary>
        /// Used as the vertical gap under each grid cell; ShowGrid overwrites it with the
        /// horizontal gap on each call.
        /// </summary>
        float titleH = 22;
        bool canShow = true;

        /// <summary>
        /// The list currently drawn and filtered: speciesList or one folder's list. It is filled
        /// lazily from speciesList when still null.
        /// </summary>
        List<Species> showList;

        Vector2 scrollPos = Vector2.zero;
        string[] searchRules;

        /// <summary>
        /// Text for the second breadcrumb part; it is set to the genus name when the top-level list
        /// is shown.
        /// </summary>
        protected string showFloderName = string.Empty;
        protected string showFloderID = string.Empty;
        enum ShowMode
        {
            List,
            Grid
        }

        public Genus(string family, string genus)
        {
            this.family = family;
            this.genus = genus;
            this.speciesList = new List<Species>();
        }
        public Genus(string family, string genus, ClassInfo clsInfo, int idx)
        {
            this.family = family;
            this.genus = genus;
            this.speciesList = new List<Species>();
            // Entries with no species or id leave the genus empty, and they skip the idx check
            // below, so such a genus stays folded.
            if (string.IsNullOrEmpty(clsInfo.species) || string.IsNullOrEmpty(clsInfo.id))
            {
                return;
            }
            if (clsInfo.family == family && clsInfo.genus == genus)
            {
                clsInfo.GenusyIndex = idx;
                Species sp = new Species(clsInfo, 0);
                // An entry that names a folder and is not itself a folder goes into that folder's
                // list; everything else goes to the top-level list.
                if (clsInfo.floder != string.Empty && clsInfo.isFloder==false)
                {
                    if (!floderDict.ContainsKey(clsInfo.floder))
                    {
                        floderDict.Add(clsInfo.floder, new List<Species>());
                    }
                    floderDict[clsInfo.floder].Add(sp);
                }
                else
                {
                    speciesList.Add(sp);
                }
            }
            if (idx == 0)
                fold = false;
        }

        public string ShowFloderID
        {
            get
            {
                return showFloderID;
            }
            set
            {
                     showFloderID=value;
                  // An empty or unknown ID falls back to the top-level list.
                  if (string.IsNullOrEmpty(showFloderID) || !floderDict.ContainsKey(showFloderID))
                {
                    showList = speciesList;
                }
                else
                {
                    showList = floderDict[showFloderID];
                }
                      // A folder with no species also falls back to the top-level list.
                      if(showList.Count==0)
                      {
                           showList=speciesList;
                      }
                      showElemCount=showList.Count;    
                      // Search rules stored by an earlier SetSearchFilter call are reapplied to
                      // the new list, which recomputes showElemCount.
                      if(searchRules != null)
                    SetSearchFilter(searchRules);
                      // Whenever the top-level list is shown, the ID is reset to empty, so the
                      // header returns to the plain toggle.
                      if(showList==speciesList)
                         { 
                            showFloderName=genus;
                         showFloderID=string.Empty;
                        }
                      else
                      {
                          // The folder's display name comes from the top-level species whose ID
                          // equals the folder ID; if several match, the last one wins.
                          for(int i=0;i<speciesList.Count;++i)
                          {
                               if (speciesList[i].GetSpeciesID()==showFloderID)
                               { 
                                  showFloderName=speciesList[i].GetSpeciesName();
                               }
                          }
                      }
            }
        }

		//初始渲染时添加type／category添加
        public bool Add(ClassInfo clsInfo,int idx)
        {
            if (clsInfo.family != family || clsInfo.genus != genus)
            {
                return false;
            }
            // Entries with no species or id are rejected, just as in the constructor.
            if (string.IsNullOrEmpty(clsInfo.species) || string.IsNullOrEmpty(clsInfo.id))
            {
                return false;
            }
            // An id already present in the top-level list or in any folder list makes the call
            // return false, so duplicates are never added.
            for (int i = 0; i < speciesList.Count; i++)
            {
                if (speciesList[i].GetSpeciesID() == clsInfo.id)
                {
                    return false;
                }
            }
            foreach (var kvp in floderDict)
            {
                List<Species> pp = kvp.Value;
                for (int i = 0; i < pp.Count; i++)
                {
                    if (pp[i].GetSpeciesID() == clsInfo.id)
                    {
                        return false;
                    }
                }
            }
            //添加到Species-list的最后
            if (clsInfo.speciesOffset == 0)
            {
                // An offset of 0 appends the entry, and its index is the list count before the
                // add.
                clsInfo.GenusyIndex = idx;
                if (clsInfo.floder!=string.Empty && clsInfo.isFloder==false)
                {
                    if (!floderDict.ContainsKey(clsInfo.floder))
                    {
                        floderDict.Add(clsInfo.floder,new List<Species>());
                    }
                    List<Species> speList = floderDict[clsInfo.floder];
                    speList.Add(new Species(clsInfo, speList.Count));
                }
                else
                {
                    speciesList.Add(new Species(clsInfo, speciesList.Count));
                }
            }
            else//插入到指定的位置
            {
                  clsInfo.GenusyIndex=idx;
                if (clsInfo.floder!=string.Empty && clsInfo.isFloder==false)
                {
                    if (!floderDict.ContainsKey(clsInfo.floder))
                    {
                        floderDict.Add(clsInfo.floder, new List<Species>());
                    }
                    List<Species> speList = floderDict[clsInfo.floder];
                    // For example, with 5 species and speciesOffset -2, the entry is inserted at
                    // 3. List.Insert needs 0 ≤ offIdx ≤ Count, so the offset must lie between
                    // -Count and 0.
                    int offIdx = speList.Count + clsInfo.speciesOffset;
                    speList.Insert(offIdx, new Species(clsInfo, offIdx));
                    // After an insert, every entry's SpeciesIndex is renumbered 0..Count-1 to
                    // match its new position.
                    for (int i = 0; i < speList.Count; i++)
                    {
                        ClassInfo clT = speList[i].GetClassInfo();
                        clT.SpeciesIndex = i;
                    }
                }
                else
                {
                    int offIdx = speciesList.Count + clsInfo.speciesOffset;
                    speciesList.Insert(offIdx, new Species(clsInfo, offIdx));
                    for (int i = 0; i < speciesList.Count; i++)
                    {
                        ClassInfo clT = speciesList[i].GetClassInfo();
                        clT.SpeciesIndex = i;
                    }
                }

            }
            return true;
        }
        public bool Remove(ClassInfo clsInfo)
        {
            if (clsInfo.family != family || clsInfo.genus != genus)
            {
                return false;
            }
            // An entry with no species name clears every top-level species.
            if (string.IsNullOrEmpty(clsInfo.species))
            {
                speciesList.Clear();
                return true;
            }
            // The loop runs backwards so that RemoveAt does not shift entries that have not been
            // checked yet. Every top-level species with this name is removed, not only the first.
            for (int i = speciesList.Count - 1; i >= 0; i--)
            {
                if (speciesList[i].GetSpeciesName() == clsInfo.species)
                {
                    speciesList.RemoveAt(i);
                }
            }
            // The remaining entries are renumbered so that SpeciesIndex matches their list
            // position.
            for (int i = 0; i < speciesList.Count; i++)
            {
                ClassInfo clT = speciesList[i].GetClassInfo();
                clT.SpeciesIndex = i;
            }
            return true;
        }

        public void Clear()
        {
            speciesList.Clear();
        }

        public float HeadSize
        {
            get
            {
                return headSize;
            }
            set
            {
                headSize = value;
            }
        }

        public float Border
        {
            get
            {
                return border;
            }
            set
            {
                border = value;
            }
        }

        public void SetIconSize(float iconSize, bool grid)
        {
            // List mode always uses 22-pixel rows; grid mode uses the given icon size for square
            // cells.
            if (grid == false)
            {
                elemSize = 22;
            }
            else
            {
                elemSize = iconSize;
            }
            this.showMode = grid ? ShowMode.Grid : ShowMode.List;
        }
        public Rect OnDraw(Rect rect, int idx, int count)
        {
            // When the search has hidden the genus, nothing is drawn, height stays 0 and the rect
            // comes back unchanged.
            height = 0;
            Rect resRect = rect;
            if (canShow)
            {
                // With no folder open, the header is a toggle labelled with the genus name, and it
                // shows as on when the genus is expanded.
                if (string.IsNullOrEmpty(ShowFloderID))
                {
                    Rect rt = new Rect(rect.x, rect.y, rect.width, headSize);
                    bool toggle = GUI.Toggle(rt, !fold, genus);
                    // The toggle returns !fold when untouched, so getting fold back means the user
                    // clicked. Expanding asks the panel to fold every other genus.
                    if (toggle == fold)
                    {
                        fold = !fold;
                        if (fold == false)
                        {
                            CatalogPanel.Instance.FoldOtherGenus(this.genus);
                        }
                    }
                 
                }
                else
                {
                    Rect rt1 = new Rect(rect.x, rect.y, rect.width, headSize);
                    GUI.Box(rt1, string.Empty, CatalogPanel.Instance.guiSkin.customStyles[fold?22:26]);

                    // Centers the 24-pixel toggle vertically and uses the same inset from the left
                    // edge. With headSize 37, both offsets are 6.5.
                    float bx = rt1.left + (rt1.height - 24) * 0.5f;
                    float by = rt1.top + (rt1.height - 24) * 0.5f;
                        bool toggle2 = GUI.Toggle(new Rect(bx, by, 24, 24), !fold, string.Empty, CatalogPanel.Instance.guiSkin.customStyles[23]);
                    if (toggle2 == fold)
                    {
                        fold = !fold;
                        if (fold == false)
                        {
                            CatalogPanel.Instance.FoldOtherGenus(this.genus);
                        }
                    }
                    bx += 24;
                    float allWidth= (rt1.width - bx);
                       GUIStyle btnStyle = CatalogPanel.Instance.guiSkin.customStyles[fold?24:25];
                    string btStr1 = genus;
                    string btStr2 = " > " + showFloderName;
                    Vector2 size1 = btnStyle.CalcSize(new GUIContent(btStr1));
                    Vector2 size2 = btnStyle.CalcSize(new GUIContent(btStr2));
                    // Splits the width left of the toggle between the genus label and the " >
                    // folder" label. For example, with allWidth 200 and sizes 120 and 60, the
                    // genus part gets 200-60=140; if both exceed 100, each gets 100.
                    float has = allWidth * 0.5f;
                         if(size1.x >= has)
                           {
                                       if(size2.x>=has)
                                     {
                                          size1.x=has;
                                          size2.x=has;
                                    }
                                      else
                                     {
                                         size1.x=allWidth- size2.x;                
                                     }
                           }
                          else
                                {
                                     if (size2.x>=has)
                                     {
                                        size2.x=allWidth- size1.x;
                                    }
                                }
                         if (GUI.Button(new Rect(bx, by, size1.x, 24), new GUIContent(btStr1, genus), btnStyle))
                         {
                            // Clicking the genus part of an expanded genus closes the folder and
                            // returns to the top-level list; on a folded genus it expands it
                            // instead.
                            if(fold==false)
                            {
                               ShowFloderID=string.Empty;
                            }
                           else
                           {
                              fold=!fold;
                              if (fold == false)
                              {
                               CatalogPanel.Instance.FoldOtherGenus(this.genus);
                              }
                          }
                       }
                        if (GUI.Button(new Rect(bx + size1.x , by, size2.x, 24), new GUIContent(btStr2, showFloderName), btnStyle))
                        {
                             // Clicking the folder part only toggles folding.
                             fold = !fold;
                              if (fold == false)
                              {
                                   CatalogPanel.Instance.FoldOtherGenus(this.genus);
                              }
                         }
                }
                resRect.y += headSize;
                height += headSize;
                if (fold == false)
                {
                    float sum = 0;
                    float blackSpace = 4;
                    // Content starts below the header and is inset 4 pixels on each side.
                    rect = new Rect(rect.x + blackSpace, rect.y + headSize, rect.width - blackSpace * 2, rect.height);
                    if (showMode == ShowMode.Grid)
                    {
                        sum = ShowGrid(rect);
                    }
                    else
                    {
                        sum = ShowList(rect);
                    }
                    resRect.y += sum;
                    height += sum;
                }
            }
            return resRect;
        }

        private float ShowGrid(Rect rect)
        {
            int spc = 5;
            // For example, with width 320, border 0 and elemSize 50, there are floor(320/50)=6
            // columns; 13 visible items then take ceil(13/6)=3 rows.
            int elemCount = Mathf.FloorToInt((rect.width - border) / (elemSize + border));
            int rowCount = Mathf.CeilToInt((float)showElemCount / (float)elemCount);
            // This height uses the titleH left from the previous call, because titleH is
            // reassigned to offsetX further down.
            float height = rowCount * (elemSize + titleH) + border + spc;

            Rect rt = rect;

            int sp = 8;

            float width = rt.width;
            float realHeight = height;
            Rect rt1 = new Rect(0, 0, width, realHeight);
            scrollPos = GUI.BeginScrollView(rt, scrollPos, rt1);

            // Spreads the spare width into equal gaps before, between and after the columns. In
            // the example above, (320-300)/7 ≈ 2.86.
            float offsetX = (width - elemSize * elemCount) / (elemCount + 1);

            int posX = (int)(0 + offsetX);
            int posY = (int)(0 + border) + spc;

            int i = 0, j = 0;
            if (showList == null)
            {
                showList = speciesList;
            }
            titleH=offsetX;
            for (int idx = 0; idx < showList.Count; idx++)
            {
                Rect rect1 = new Rect(posX + (elemSize + offsetX) * i, posY + (elemSize + titleH) * j, elemSize, elemSize);
                // The cell position advances only when the species reports that it drew, so
                // filtered-out species take no cell.
                if (showList[idx].OnDraw(rect1, false,titleH))
                {
                            if (++i >= elemCount)
                           {
                               j++;
                               i = 0;
                           }
                }
            }
            //检查
            for (int idx = 0; idx < showList.Count; idx++)
            {
                // Any species that reports focus becomes focusSpecies, and the previous one is
                // unfocused. When several report focus, the last in list order ends as
                // focusSpecies.
                if (showList[idx].Focus)
                {
                    if (focusSpecies != null)
                        focusSpecies.Focus = false;
                    focusSpecies = showList[idx];
                    focusSpecies.Focus = true;
                }
            }
            GUI.EndScrollView();
            return height;
        }
        private float ShowList(Rect rect)
        {
            // For example, 30 visible rows of 22 give 660. If the rect is only 400 high, the view
            // is clipped to 400 and narrowed by 8 for the scrollbar, while the content stays 660
            // high.
            float height = elemSize * showElemCount;

            Rect rt = rect;
            int sp = 8;

            float width = rt.width;
            float realHeight = height;

            if (height > rect.height)
            {
                height = rect.height;
                width -= sp;
            }
            if (showList == null)
            {
                showList = speciesList;
            }
            Rect rt1 = new Rect(0, 0, width, realHeight);
            scrollPos = GUI.BeginScrollView(rt, scrollPos, rt1);

            int key = 0;
            int i = 0;
            while (key < showList.Count)
            {
                Rect rect1 = new Rect(0, 0+elemSize * i, width, elemSize);
                // The row counter advances only for species that drew, so hidden entries leave no
                // gap.
                if (showList[key].OnDraw(rect1, true , 0))
                {
                    i++;
                }
                key++;
            }

            //检查
            for (int idx = 0; idx < showList.Count; idx++)
            {
                if (showList[idx].Focus)
                {
                    if (focusSpecies != null)
                        focusSpecies.Focus = false;
                    focusSpecies = showList[idx];
                    focusSpecies.Focus = true;
                }
            }
            GUI.EndScrollView();
            return height;
        }

        public float GetSize()
        {
            // This is the height recorded by the last OnDraw: header plus content, or 0 when
            // hidden.
            return height;
        }

        public void Fold()
        {
            this.fold = true;
        }
        public void UnFold()
        {
            this.fold = false;
        }

        public bool SetSearchFilter(string[] searchRules)
        {
            this.searchRules = searchRules;
            // An empty rule set shows the genus and all of its species.
            if (searchRules.Length == 0)
            {
                canShow = true;
            }
            else
            {
                canShow = false;
                for (int i = 0; i < searchRules.Length; ++i)
                {
                    // Matching is a case-insensitive substring test on the genus name against each
                    // rule.
                    if (genus.ToLower().Contains(searchRules[i].ToLower()))
                    {
                        canShow = true;
                        break;
                    }
                }
            }
            if (showList == null)
            {
                showList = speciesList;
            }
            if (canShow == false)
            {
                // When the genus name does not match, each species is tested. The genus stays
                // visible only if at least one species matches, and showElemCount counts those
                // matches.
                showElemCount = 0;
                for (int i = 0; i < showList.Count; ++i)
                {
                    if (showList[i].SetSearchFilter(searchRules))
                    {
                        canShow = true;
                        showElemCount++;
                    }
                }
            }
            else
            {
                // A genus-name match shows every species and clears their individual filters by
                // passing null.
                showElemCount = showList.Count;
                for (int i = 0; i < showList.Count; ++i)
                {
                    showList[i].SetSearchFilter(null);
                }
            }
            return canShow;
        }
        public string GetFamilyName()
        {
            return family;
        }
        public string GetGenusName()
        {
            return this.genus;
        }
        public List<Species> GetSpeciesList()
        {
            return speciesList;
        }
        public List<ClassInfo> GetSpeciesClassInfo()
        {
            // Only top-level species are included, not those filed under folders.
            List<ClassInfo> arr = new List<ClassInfo>();
            for (int i = 0; i < speciesList.Count; i++)
            {
                arr.Add(speciesList[i].GetClassInfo());
            }
            return arr;
        }
    }
}
