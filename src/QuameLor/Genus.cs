/*
 * Holds the species that share one family and genus name, and draws them as a foldable section of
 * an immediate-mode GUI catalog, as either a scrolling icon grid or a scrolling list. Add and
 * Remove keep each species' SpeciesIndex equal to its list position. SetSearchFilter decides
 * whether the section shows at all and sets showElemCount, which ShowGrid and ShowList use to size
 * their scroll areas, so it should run before drawing. OnDraw draws the header toggle, draws the
 * body when unfolded, and records the height that GetSize reports.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using LitJson;

namespace QuameLor
{
	class Genus
	{
		private string family;
		private string genus;

		private List<Species> speciesList;
		/// <summary>
		/// The species last drawn with Forcus set; when another one gains focus, this one is
		/// cleared first.
		/// </summary>
		private Species forcusSpecies = null;

		private float border = 0.0f;
		private float height = 0f;
		private ShowMode showMode;
		/// <summary>
		/// Only SetSearchFilter sets this; until it runs, the scroll areas are sized for zero
		/// elements.
		/// </summary>
		private int showElemCount;

		private bool fold = true;
		private float headSize = 35;
		private float elemSize = 50;
		private float titleH = 22;
		private bool canShow = true;
		private Vector2 scrollPos = Vector2.zero;
		private enum ShowMode
		{
			List,
			Grid,
		}

		/*	Constructor	*/
		public Genus(string family, string genus)
		{
			this.family = family;
			this.genus = genus;
			speciesList = new List<Species>();
		}
		/// <summary>
		/// Adds the species only if its family and genus match; an empty species name or id leaves
		/// the list empty, and index 0 starts unfolded.
		/// </summary>
		public Genus(string family, string genus, ClassInfo clsInfo, int idx)
		{
			this.family = family;
			this.genus = genus;
			speciesList = new List<Species>();

			if(string.IsNullOrEmpty(clsInfo.species) || string.IsNullOrEmpty(clsInfo.id))
			{
				return;
			}
			if(clsInfo.family == family && clsInfo.genus == genus)
			{
				clsInfo.GenusyIndex = idx;
				Species species = new Species(clsInfo,0);
				this.speciesList.Add(species);
			}
			if(idx == 0)
			{
				fold = false;
			}
		}

		/// <summary>
		/// Rejects an entry from another genus, one with an empty name or id, and one whose id is
		/// already present.
		/// </summary>
		public bool Add(ClassInfo clsInfo, int idx)
		{
			if(clsInfo.family != family || clsInfo.genus != genus)
			{
				return false;
			}
			if(string.IsNullOrEmpty(clsInfo.species) || string.IsNullOrEmpty(clsInfo.id))
			{
				return false;
			}
			for(int i = 0;i < speciesList.Count;++i)
			{
				if(speciesList[i].GetSpeciesID() == clsInfo.id)
				{
					return false;
				}
			}
			if(clsInfo.speciesOffset == 0)
			{
				clsInfo.GenusyIndex = idx;
				speciesList.Add(new Species(clsInfo, speciesList.Count));
			}
			else
			{
				clsInfo.GenusyIndex = idx;
				// A negative offset counts back from the end, e.g. Count 3 and offset -1 inserts
				// at 2; List.Insert throws if the result falls outside 0..Count.
				int i = speciesList.Count + clsInfo.speciesOffset;
				speciesList.Insert(i, new Species(clsInfo, i));

				// The insert shifts later entries, so every index is rewritten.
				for(int j = 0; j < speciesList.Count; ++j)
				{
					ClassInfo cinfo = speciesList[j].GetClassInfo();
					cinfo.SpeciesIndex = j;
				}
			}
			return true;
		}

		public bool Remove(ClassInfo clsInfo)
		{
			if(clsInfo.family != family || clsInfo.genus != genus)
			{
				return false;
			}
			// An entry with no species name stands for the whole genus and empties it.
			if(string.IsNullOrEmpty(clsInfo.species))
			{
				speciesList.Clear();
				return true;
			}
			// Walks backwards so RemoveAt does not skip the entry that moves into the freed slot;
			// every name match is removed, and the result is true even with no match.
			for(int i = speciesList.Count - 1; i >= 0; --i)
			{
				if(speciesList[i].GetSpeciesName() == clsInfo.species)
				{
					speciesList.RemoveAt(i);
				}
			}
			for(int i = 0; i < speciesList.Count; ++i)
			{
				ClassInfo cinfo = speciesList[i].GetClassInfo();
				cinfo.SpeciesIndex = i;
			}
			return true;
		}

		public void Clear()
		{
			speciesList.Clear();
		}

		public float HeadSize
		{
			get{return headSize;}
			set{headSize = value;}
		}
		public float Border
		{
			get{return border;}
			set{border = value;}
		}
		public void SetIconSize(float iconSize,bool grid)
		{
			if(grid == false)
			{
				//ラインモードでは三角マークを表示するため
				elemSize = 22;
			}
			else
			{
				elemSize = iconSize;
			}
			this.showMode = grid ? ShowMode.Grid : ShowMode.List;
		}
		public Rect OnDraw(Rect rect,int idx,int count)
		{
			height = 0.0f;
			Rect restRect = rect;
			if(canShow == false)
			{
				return restRect;
			}
			Rect headRect = new Rect(rect.x,rect.y,rect.width,headSize);
			// The toggle shows unfolded as checked, so ret equals fold only on the frame the user
			// clicks it.
			bool ret = GUI.Toggle(headRect,!fold,genus);
			if(ret == fold)
			{
				fold = !fold;
				if(fold == false)
				{
					// Unfolding one genus asks the panel to fold the rest, so only one is open.
					CatalogPanel.Instance.FoldOtherGenus(genus);
				}
			}
			// The body starts 2 units above the header's bottom edge.
			restRect.y += headSize - 2;
			height += headSize - 2;

			if(fold == false)
			{
				// Leaves room for the headers of all count genera.
				float showH = rect.height - count * headSize;
				float marginX = 4;
				Rect showRect = new Rect(rect.x + marginX,rect.y + headSize,rect.width - marginX * 2,showH);
				if(showMode == ShowMode.Grid)
				{
					showH = ShowGrid(showRect);
				}
				else
				{
					showH = ShowList(showRect);
				}

				restRect.y += showH;
				height += showH;
			}
			return restRect;
		}
		private float ShowGrid(Rect rect)
		{
			int space = 5;
			// Columns that fit, e.g. width 330, border 0, elemSize 50 gives 6; 8 shown elements
			// then need 2 lines.
			int elemCount = Mathf.FloorToInt((rect.width - border) / (elemSize + border));
			int lineCount = Mathf.CeilToInt((float)showElemCount / (float)elemCount);
			// This uses the titleH set on the previous draw.
			float scrollH = lineCount * (elemSize + titleH) + border + space;
			Rect scrollRect = rect;
			float marginX = 8;
			float useWidth = scrollRect.width;
			float scrollTrueH = scrollH;
			// When the content is taller than the space, the area is clamped and 8 units are left
			// for the scrollbar.
			if(scrollH > rect.height)
			{
				scrollH = rect.height;
				useWidth -= marginX;
			}

			Rect viewRect = new Rect(0.0f,0.0f,useWidth,scrollTrueH);
			this.scrollPos = GUI.BeginScrollView(scrollRect, scrollPos, viewRect);
			// Equal gaps around the columns: (330 - 300) / 7 is about 4.3.
			float sizeW = (useWidth - elemSize * elemCount) / ((float)elemCount + 1.0f);
			int originX = (int)(0.0f + sizeW);
			int originY = (int)(0.0f + border) + space;
			int cnt = 0;
			int line = 0;
			// The label row under each icon is as tall as the gap.
			titleH = sizeW;
			for(int i = 0;i < speciesList.Count;++i)
			{
				Rect elemRect = new Rect(originX + (elemSize + sizeW) * cnt,originY + (elemSize + titleH) * line,elemSize, elemSize);
				
				// Only species that report being drawn take a cell.
				if(speciesList[i].OnDraw(elemRect,false,titleH))
				{
					cnt++;
					if(cnt >= elemCount)
					{
						line ++;
						cnt = 0;
					}
					if(speciesList[i].Forcus == true)
					{
						if(forcusSpecies != null)
						{
							forcusSpecies.Forcus = false;
						}
						forcusSpecies = speciesList[i];
						forcusSpecies.Forcus = true;
					}
				}
			}
			GUI.EndScrollView();

			return scrollH;
		}
		private float ShowList(Rect rect)
		{
			// Each row is elemSize tall, 22 in list mode.
			float scrollH = elemSize * showElemCount;
			Rect scrollRect = rect;

			float marginX = 8;
			float useWidth = scrollRect.width;
			float scrollTrueH = scrollH;
			if(scrollH > rect.height)
			{
				scrollH = rect.height;
				useWidth -= marginX;
			}

			Rect viewRect = new Rect(0.0f,0.0f,useWidth,scrollTrueH);
			this.scrollPos = GUI.BeginScrollView(scrollRect, scrollPos, viewRect);
			int idx = 0;
			for(int i = 0;i < speciesList.Count;++i)
			{
				Rect elemRect = new Rect(0,0 + elemSize * idx,useWidth,elemSize);
				if(speciesList[i].OnDraw(elemRect,true,0) == true)
				{
					idx++;
					if(speciesList[i].Forcus == true)
					{
						if(forcusSpecies != null)
						{
							forcusSpecies.Forcus = false;
						}
						forcusSpecies = speciesList[i];
						forcusSpecies.Forcus = true;
					}
				}
			}
			GUI.EndScrollView();

			return scrollH;
		}

		public float GetSize()
		{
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
			// No rules shows everything.
			if(searchRules.Length == 0)
			{
				canShow = true;
			}
			else
			{
				canShow = false;
				for(int i = 0;i < searchRules.Length;++i)
				{
					// A case-insensitive match on the genus name shows all its species, and their
					// own filters are cleared with null.
					if(genus.ToLower().Contains(searchRules[i].ToLower()))
					{
						canShow = true;
						break;
					}
				}
			}
			if(canShow == false)
			{
				// Otherwise the genus shows only if a species matches, and only matches are
				// counted.
				showElemCount = 0;
				for(int i = 0;i < speciesList.Count;++i)
				{
					if(speciesList[i].SetSearchFilter(searchRules))
					{
						canShow = true;
						showElemCount++;
					}
				}
			}
			else
			{
				showElemCount = speciesList.Count;
				for(int i = 0;i < speciesList.Count;++i)
				{
					speciesList[i].SetSearchFilter(null);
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
			return genus;
		}
		public List<Species> GetSpeciesList()
		{
			// Returns the live list, so edits through it skip the index renumbering.
			return speciesList;
		}
		public List<ClassInfo> GetSpeciesClassInfo()
		{
			// Builds a new list on each call.
			List<ClassInfo> retList = new List<ClassInfo>();
			for(int i = 0; i < speciesList.Count; ++i)
			{
				retList.Add(speciesList[i].GetClassInfo());
			}
			return retList;
		}
	}
}
