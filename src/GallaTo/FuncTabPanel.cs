/*
 * Draws an IMGUI strip of four overlapping tabs at the top right of the screen. The tabs switch
 * between the catalog, property, material and search panels. DrawGUI handles clicks, redoes the
 * layout when the selection changes and draws the selected tab wider and on top. It then enables
 * the selected tab's panel and disables the others; the catalog panel stays off while it is
 * Closed.
 */
using System;
using UnityEngine;
using Dranonor;

namespace GallaTo
{
	public class FuncTabPanel : GUIPanel
	{
        public static FuncTabPanel Instance{ get; private set;}

		private int tabIdex = 0;
		private Texture2D bg;

        protected class TabPage 
        {
		    public GUIStyle style;
		    public Rect rect;
            public GUIPanel panel;

	    }

		/// <summary>
		/// Tabs in fixed order: 0 catalog, 1 properties, 2 materials, 3 search; the styles are set
		/// in Awake and the panels in Start.
		/// </summary>
		private TabPage[] tabPages  = new TabPage[4];
       

        /// <summary>
        /// Unselected and selected tab widths, and the overlap between neighboring tabs.
        /// </summary>
        private float smallW = 86, bigW = 105, border = 22;

		private void Awake()
		{
            Instance = this;
			string atlas = string.Empty;
			if(Language.language.Equals("en"))
			{
				atlas= "_en";
                
			}
            for(int i=0;i<tabPages.Length;i++)
            {
                tabPages[i] = new TabPage();
            }
			tabPages[0].style = new GUIStyle();
			tabPages[0].style.normal.background = Resources.Load<Texture2D>("GUI/FuncTabPanel/model_normal");
			tabPages[0].style.onNormal.background = Resources.Load<Texture2D>("GUI/FuncTabPanel/model_active");
			
			tabPages[1].style = new GUIStyle();
			tabPages[1].style.normal.background = Resources.Load<Texture2D>("GUI/FuncTabPanel/prop_normal");
			tabPages[1].style.onNormal.background = Resources.Load<Texture2D>("GUI/FuncTabPanel/prop_active");
			
			tabPages[2].style = new GUIStyle();
			tabPages[2].style.normal.background = Resources.Load<Texture2D>("GUI/FuncTabPanel/color_normal");
			tabPages[2].style.onNormal.background = Resources.Load<Texture2D>("GUI/FuncTabPanel/color_active");
			
			tabPages[3].style = new GUIStyle();
			tabPages[3].style.normal.background = Resources.Load<Texture2D>("GUI/FuncTabPanel/search_normal");
			tabPages[3].style.onNormal.background = Resources.Load<Texture2D>("GUI/FuncTabPanel/search_active");

            bg = Resources.Load<Texture2D>("GUI/FuncTabPanel/bg");

			panelWidth = 286;
			panelHeight = 59;
		}

		/// <summary>
		/// The panels are linked in Start, after their own Awake methods have set their Instance
		/// properties.
		/// </summary>
		void Start()
		{
			tabPages [0].panel = CatalogPanel.Instance;
			tabPages [1].panel = PropPanel.Instance;
			tabPages [2].panel = MaterialPanel.Instance;
            tabPages[3].panel = Dranonor.SearchPage.Instance;
            tabIdex = 0;
            ReLayout();
		}

		/// <summary>
		/// Each tab begins where the previous one ends minus the overlap. With tab 0 selected, the
		/// tabs start at -5, 78, 142 and 206.
		/// </summary>
		private void ReLayout()
		{
            float startX = -5;
            for(int i=0;i<tabPages.Length;i++)
            {
                
                float w = tabIdex == i ? bigW : smallW;
                tabPages[i].rect = new Rect(startX, 18, w, 38);
                startX += w - border;
            }
            
		}

		#region GUIPanel Impl
		public override void CalculateRect()
		{
            rcPanel = new Rect(Screen.width - panelWidth, 0, panelWidth, panelHeight);
		}

		public override void DrawGUI()
		{
			
			GUI.DrawTexture(new Rect(0,0, panelWidth, panelHeight), bg);
            // Tabs left of the selection are drawn left to right and those to the right are drawn
            // right to left. The selected tab is drawn last, so it lies on top of both neighbors.
            for (int i = 0; i < tabIdex; i++)
            {
                // Unselected tabs are drawn as off, so a click returns true and selects that tab.
                bool result = GUI.Toggle(tabPages[i].rect, false, string.Empty, tabPages[i].style);  
                if (result)
                {
                    tabIdex = i;
                    ReLayout();
                   
                }
            }
            for (int i = tabPages.Length - 1; i > tabIdex; i--)
            {
                bool result = GUI.Toggle(tabPages[i].rect, false, string.Empty, tabPages[i].style);
                if (result)
                {
                    tabIdex = i;
                    ReLayout();
                   
                }
            }

            // The selected tab is drawn as on, and its result is ignored, so clicking it again
            // changes nothing.
            GUI.Toggle(tabPages[tabIdex].rect, true, string.Empty, tabPages[tabIdex].style);

            for (int i = 0; i < tabPages.Length; i++)
            {
                if (tabPages[i].panel == null)
                {
                    continue;
                }
                if (tabIdex == i)
                {
                    if (!tabPages[i].panel.enabled)
                    {
                        if (tabPages[i].panel is CatalogPanel)
                        {
                            CatalogPanel cp = tabPages[i].panel as CatalogPanel;
                            if (!cp.Closed)
                            {
                                tabPages[i].panel.enabled = true;
                            }
                        }
                        else
                        {
                            tabPages[i].panel.enabled = true;
                        }
                    }
                }
                else {
                    if (tabPages[i].panel.enabled)
                    {
                        tabPages[i].panel.enabled = false;
                    }
                }
            }

            // Passes the current IMGUI tooltip to the shared tooltip panel each time the strip is
            // drawn.
            Dranonor.TooltipPanel.Instance.ToolTip = GUI.tooltip.ToString();
           
		}
		#endregion

	}
}
