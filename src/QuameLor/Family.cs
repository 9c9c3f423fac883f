/*
 * Groups the ClassInfo entries of one family into Genus objects, one per genus name, and forwards
 * drawing, folding, sizing and search filtering to them. Add finds or creates the genus for an
 * entry and stamps the family index on it, while Remove forwards to the genus with the same name.
 * OnDraw adds upload and refresh buttons for the "custom" family, then threads the rect through
 * each genus so each draws below the one before.
 */
using UnityEngine;
using System.Collections.Generic;

namespace QuameLor
{
    class Family
    {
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
        /// Returns early when the entry has no genus, leaving show false and the list empty; a
        /// family mismatch still sets show true but adds no genus.
        /// </summary>
        public Family(string family, ClassInfo clsInfo, int idx)
        {
            this.family = family;
            this.genusList = new List<Genus>();
            if (string.IsNullOrEmpty(clsInfo.genus))
                return;

            if (clsInfo.family == family)
            {
                clsInfo.FamilyIndex = idx;
                genusList.Add(new Genus(clsInfo.family, clsInfo.genus, clsInfo, 0));
            }
            show = true;
        }
        /// <summary>
        /// Returns false on a family mismatch or a missing genus, though FamilyIndex is already set
        /// in the second case; an existing genus gets its own position i, and a new one gets
        /// genusList.Count, its index once appended.
        /// </summary>
        public bool Add(ClassInfo clsInfo, int idx)
        {
            if (clsInfo.family != family)
                return false;
            clsInfo.FamilyIndex = idx;
            if (string.IsNullOrEmpty(clsInfo.genus))
                return false;
            for (int i = 0; i < genusList.Count; i++)
            {
                if (genusList[i].GetGenusName() == clsInfo.genus)
                    return genusList[i].Add(clsInfo, i);
            }
            genusList.Add(new Genus(clsInfo.family, clsInfo.genus, clsInfo, genusList.Count));
            
            return true;
        }
        /// <summary>
        /// Yields true when no genus has the entry's name, and otherwise the genus's own result.
        /// </summary>
        public bool Remove(ClassInfo clsInfo)
        {
            if (clsInfo.family != family)
                return false;
            for (int i = 0; i < genusList.Count; i++)
            {
                if (genusList[i].GetGenusName() == clsInfo.genus)
                    return genusList[i].Remove(clsInfo);
            }
            return true;
        }
        /// <summary>
        /// 清理资源
        /// </summary>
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
            if (family == "custom")
            {
                // The add button fills the width except a 34-pixel strip on the right for the
                // refresh button, both 30 high.
                if (GUI.Button(new Rect(rect.xMin, rect.yMin, rect.width - 34, 30), Language.get("添加"), CatalogPanel.Instance.uploadStyle))
                {
                    Dranonor.WebWork.Instance.checkLogin("MyCustomTexture");
                }
                if (GUI.Button(new Rect(rect.xMax - 34, rect.yMin, 34, 30), string.Empty, CatalogPanel.Instance.refreshStyle))
                {
                    CatalogPanel.Instance.RefreshCustomTexture();
                }
                // Shifts the area down 35 (30 of buttons plus 5 of gap) so the genera start
                // beneath the buttons.
                rect.y += 35f;
                rect.height -= 35f;
            }
            for (int i = 0; i < genusList.Count; i++)
            {
                // Each Genus returns the area left after drawing itself, which the next one uses.
                rect = genusList[i].OnDraw(rect, i, genusList.Count);
            }
        }
        /// <summary>
        /// 折叠其他树
        /// </summary>
        public int FoldOtherGenus(string genus)
        {
            // The matching genus keeps its fold state; -1 means no genus had that name.
            int retIdx = -1;
            for (int i = 0; i < genusList.Count; i++)
            {
                if (genusList[i].GetGenusName() == genus)
                {
                    retIdx = i;
                    continue;
                }
                genusList[i].Fold();
            }
            return retIdx;
        }
        /// <summary>
        /// 展开指定的树
        /// </summary>
        public void UnFoldGenus(int idx, string genus)
        {
            // Pulls a stale index into range, and the name check only unfolds when that slot still
            // holds the expected genus.
            idx = Mathf.Clamp(idx, 0, genusList.Count - 1);
            if (genusList[idx].GetGenusName() == genus)
            {
                genusList[idx].UnFold();
                FoldOtherGenus(genus);
            }
        }
        public float GetSize()
        {
            float size = 0;
            for (int i = 0; i < genusList.Count; i++)
            {
                size += genusList[i].GetSize();
            }
            return size;
        }
        public void SetIconSize(float iconSize, bool grid)
        {
            for (int i = 0; i < genusList.Count; i++)
            {
                genusList[i].SetIconSize(iconSize, grid);
            }
        }
        /// <summary>
        /// 设置搜索过滤规则
        /// </summary>
        /// <param name="searchRules">过滤规则0mutex,1name,2shortname,3english,4py,5keywords</param>
        /// <returns>是否有修改</returns>
        public bool SetSearchFilter(string[] searchRules)
        {
            bool changed = false;
            for (int i = 0; i < genusList.Count; i++)
            {
                // No early exit, so every genus gets the new filter even after one reports a
                // change.
                if (genusList[i].SetSearchFilter(searchRules))
                    changed = true;
            }
            return changed;
        }
        public string GetFamilyName()
        {
            return family;
        }
    }
}
