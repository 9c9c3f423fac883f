/*
 * Builds and draws one family level of a catalog tree: it routes ClassInfo entries whose family
 * matches into Genus children, creating a Genus the first time a genus name appears and otherwise
 * handing the entry to the existing one. OnDraw stacks the genus sections vertically, passing the
 * rect returned by each genus to the next. FoldOtherGenus and UnFoldGenus keep a single genus
 * expanded. GetSize sums the heights the genera recorded during their last draw, so it is
 * meaningful only after OnDraw has run.
 */
using UnityEngine;
using System.Collections.Generic;

namespace GallaTo{
internal class Family{
    string family;
    List<Genus> genusList;
    public bool show;

    public Family(string family)
    {
        this.family = family;
        this.genusList = new List<Genus>();
        show = false;
    }

    /// <summary>
    /// If the genus is empty, this returns with show still false and no FamilyIndex written; if the
    /// family does not match, show is true but the list stays empty.
    /// </summary>
    public Family(string family,ClassInfo clsInfo,int idx)
    {
        this.family = family;
        this.genusList = new List<Genus>();
        if(string.IsNullOrEmpty(clsInfo.genus))
        {
            return;
        }
        if (clsInfo.family == family)
        {
            clsInfo.FamilyIndex = idx;
            genusList.Add(new Genus(clsInfo.family, clsInfo.genus,clsInfo,0));
        }
        show = true;
    }

	//初始渲染时添加type／category添加
	public bool Add(ClassInfo clsInfo,int idx)
    {
        if (clsInfo.family != family)
        {
            return false;
        }
        // FamilyIndex is written before the genus check, so a matching entry with no genus still
        // gets its family position while the call returns false.
        clsInfo.FamilyIndex = idx;
        if (string.IsNullOrEmpty(clsInfo.genus))
        {
            return false;
        }
        for (int i = 0; i < genusList.Count; i++)
        {
            if (genusList[i].GetGenusName() == clsInfo.genus)
            {
                // The genus's list position is passed along and becomes the entry's GenusyIndex; a
                // new genus below takes the next free position, genusList.Count.
                return genusList[i].Add(clsInfo,i);
            }
        }
        //添加到genus-list的最后
        genusList.Add(new Genus(clsInfo.family, clsInfo.genus,clsInfo,genusList.Count));
        return true;
    }
    public bool Remove(ClassInfo clsInfo)
    {
        if (clsInfo.family != family)
        {
            return false;
        }
        for (int i = 0; i < genusList.Count; i++)
        {
            if (genusList[i].GetGenusName() == clsInfo.genus)
            {
                return genusList[i].Remove(clsInfo);
            }
        }
        // An entry whose genus is not present counts as success and leaves the list unchanged.
        return true;
    }
    public Genus GetGenus(int genusIdx)
    {
        return genusList[genusIdx];
    }
    public void Clear()
    {
        for (int i = 0; i < genusList.Count; i++)
        {
            genusList[i].Clear();
        }
        genusList.Clear();
    }
    public void OnDraw(Rect rect)
    {
          // The "custom" family has an extra top row: a wide add button and a 34-pixel refresh
          // button, both 30 high, after which the drawing area moves down 35.
          if(  family== "custom")
          {
              if(GUI.Button(new Rect(rect.xMin,rect.yMin,rect.width -34,30),Language.get("添加"),CatalogPanel.Instance.uploadStyle))
              {
                  // When a callback name is set, that page-side function is called with an empty
                  // argument; otherwise a login check is run with the "MyCustomTexture" key.
                  if(Dranonor.UserInfo.addCustomTextureJavascriptCallback!=string.Empty)
                  {
                      Application.ExternalCall(Dranonor.UserInfo.addCustomTextureJavascriptCallback,string.Empty);
                  }
                  else
                       Dranonor.WebWork.Instance.checkLogin("MyCustomTexture");
              }
              if(GUI.Button(new Rect(rect.xMax-34 , rect.yMin, 34, 30), string.Empty, CatalogPanel.Instance.refreshStyle))
                  {
                    CatalogPanel.Instance.RefreshCustomTexture();
                  }
              rect.y+=35;
              rect.height-=35;
          }
        for (int i = 0; i < genusList.Count; i++)
        {
            // Each genus returns the rect shifted below what it drew, so the sections pile up in
            // list order.
            rect = genusList[i].OnDraw(rect,i,genusList.Count);
        }
    }
    //折叠其他的genus,参数为当前显示的genus
    //返回值是当前显示genus的下标
    public int FoldOtherGenus(string genus)
    {
        // Stays -1 when no genus has this name, in which case every genus is folded.
        int result = -1;
        for (int i = 0; i < genusList.Count; i++)
        {
            if (genusList[i].GetGenusName() == genus)
            {
                result = i;
                continue;
            }
            genusList[i].Fold();
        }
        return result;
    }
    public void UnFoldGenus(int idx, string genus)
    {
        // The index is clamped into range, and the name check keeps a stale index that now points
        // at a different genus from being unfolded.
        idx = Mathf.Clamp(idx, 0, genusList.Count - 1);
        if (genusList[idx].GetGenusName() == genus)
        {
            genusList[idx].UnFold();
            FoldOtherGenus(genus);
        }
    }
    public float GetSize()
    {
        float result = 0;
        for (int i = 0; i < genusList.Count; i++)
        {
            result += genusList[i].GetSize() ;
        }
          if(family== "custom")
          {
              // Adds 40 for the custom button row, which is not part of any genus height.
              result+=40;
          }
        return result;
    }
    public void SetIconSize(float iconSize, bool grid)
    {
        for (int i = 0; i < genusList.Count; i++)
        {
            genusList[i].SetIconSize(iconSize, grid);
        }
    }
    public bool SetSearchFilter(string[] searchRules)
    {
        bool result = false;
        for (int i = 0; i < genusList.Count; i++)
        {
            // There is no early exit, so every genus updates its own visibility even after one has
            // matched.
            if(genusList[i].SetSearchFilter(searchRules))
                result = true;
        }
        return result;
    }
    public string GetFamilyName()
    {
        return family;
    }
}
}
