/*
 * Tracks a rough resource load, plus the floor area and height of the current level object, and
 * draws them along the bottom edge of the screen as a bar and label when show is true. Awake hooks
 * every BaseObject created afterwards, so its build and clear events update per-object sizes in
 * sizeDict and the running totals curMem and curMesh. The fill fraction pos is derived from those
 * totals. Area and height are recomputed from room areas and floor heights when the level changes
 * or a room is built or cleared. Awake reads ObjectManager.Instance and LevelManager.Instance, so
 * both singletons must be set by then.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

namespace Dranonor
{
	public class StatisticsManager : MonoBehaviour
	{
		public static StatisticsManager Instance { get; private set;}

		private float areaSum = 0;
        private float heightSum = 0;
       
		/// <summary>
		/// Fill fraction of the bar, computed as curMem/memMax*memWeight +
		/// curMesh/meshMax*meshWeight. With the default weights of 0.5, a curMesh of 2,500,000 and
		/// a curMem of 0 give 0.25. It is not clamped, so totals above the maxima push it past 1.
		/// </summary>
		private float pos = 0;
        private long curMem = 0;
        private long curMesh = 0;

        public long memMax = 50000000;
        public long meshMax = 5000000;
        public float memWeight = 0.5f;
        public float meshWeight = 0.5f;

        public Texture progressBG;
        public Texture progressFG;
        public Texture androidIcon;
        public Texture pcIcon;

        public bool show = false;

        private void Awake()
        {
            Instance = this;
            // Only objects created after this Awake get the handlers; objects built earlier are
            // not counted.
            ObjectManager.Instance.OnCreateObject += delegate(BaseObject bo)
               {
                   bo.BuildAfterEvent += OnAddBaseObject;
                   bo.ClearBeforeEvent += OnRemoveBaseObject;
               };

             progressBG = Resources.Load<Texture2D>("GUI/StatisticPanel/performance_bg");
            progressFG = Resources.Load<Texture2D>("GUI/StatisticPanel/performance_fg");
            androidIcon = Resources.Load<Texture2D>("GUI/StatisticPanel/mobile");
            pcIcon = Resources.Load<Texture2D>("GUI/StatisticPanel/computer");
            LevelManager.Instance.OnChangeObjLevel += OnLevelChanged;
        }

        void OnLevelChanged(BaseObject bo)
        {
            CalArea(bo);
        }
		
		/// <summary>
		/// Resets both sums and rebuilds them from scratch. A world sums the room areas of its plan
		/// and leaves height at 0; a building sums rooms and floor heights across all its plans; a
		/// floor plan sums its rooms and takes its own height; any other class id leaves both at 0.
		/// Example: a building with two 3 m plans whose rooms total 20 and 30 m² gives an areaSum
		/// of 50 and a heightSum of 6.
		/// </summary>
		private void CalArea(BaseObject bo)
		{
			if (bo == null)
			    return;

            areaSum = 0;
            heightSum = 0;
            
		    if (bo.ClsID == ObjectFactory.CLSID_WORLD)
		    {
		        World w = bo as World;
		        for (int i = 0; i < w.plan.roomList.Count; ++i)
		        {
		            float tmpArea = (float)w.plan.roomList[i].Area;
		            areaSum += tmpArea;
		        }
		    }
		    else if (bo.ClsID == ObjectFactory.CLSID_BUILDING)
		    {
		        Building b = bo as Building;
                for (int j = 0; j < b.planList.Count; j++)
                {
                    FloorPlan fp = b.planList[j];
                    for (int i = 0; i < fp.roomList.Count; ++i)
                    {
                        float tmpArea = (float)fp.roomList[i].Area;
                        areaSum += tmpArea;
                    }
                    heightSum += fp.Height;
                }
		    }
            else if (bo.ClsID == ObjectFactory.CLSID_FLOORPLAN)
            {
                FloorPlan fp = bo as FloorPlan;
                for (int i = 0; i < fp.roomList.Count; ++i)
                {
                    float tmpArea = (float)fp.roomList[i].Area;
                    areaSum += tmpArea;
                }
                heightSum = fp.Height;
            }
		}
        /// <summary>
        /// Re-measures every BaseObject found under target. Any earlier entry for an object is
        /// subtracted from the totals first, so rebuilding the same object does not count it twice.
        /// Objects whose two sizes are both zero get no entry.
        /// </summary>
        private void OnAddBaseObject(BaseObject target)
        {
            if (target.ClsID == ObjectFactory.CLSID_ROOM)
            {
                // Area depends on rooms, so building a room recomputes area for the current level
                // object rather than for the room.
                CalArea(LevelManager.Instance.CurBaseObj);
            }

            BaseObject[] getBOs = target.GetComponentsInChildren<BaseObject>();
            foreach (BaseObject bo in getBOs)
            {
                if (sizeDict.ContainsKey(bo))
                {
                    curMem -= sizeDict[bo].Item1;
                    curMesh -= sizeDict[bo].Item2;
                    sizeDict.Remove(bo);
                }

                long mem = GetMemerySize(bo);
                long mesh = GetMeshSize(bo);

                if (mem != 0 || mesh != 0)
                {
                    sizeDict[bo] = new Tuple<long, long>(0, mesh);
                    curMem += mem;
                    curMesh += mesh;
                }
            }
    		pos = (float)curMem / (float)memMax * memWeight + (float)curMesh /(float)meshMax * meshWeight;
        }

        /// <summary>
        /// Subtracts the stored sizes of target and its BaseObject children; objects without an
        /// entry change nothing.
        /// </summary>
        private void OnRemoveBaseObject(BaseObject target)
        {
            if (target.ClsID == ObjectFactory.CLSID_ROOM)
            {
                CalArea(LevelManager.Instance.CurBaseObj);
            }
            
            BaseObject[] getBOs = target.GetComponentsInChildren<BaseObject>();
            foreach (BaseObject bo in getBOs)
            {
                if (sizeDict.ContainsKey(bo))
                {
                    curMem -= sizeDict[bo].Item1;
                    curMesh -= sizeDict[bo].Item2;
                    sizeDict.Remove(bo);
                }
            }
			pos = (float)curMem / (float)memMax * memWeight + (float)curMesh /(float)meshMax * meshWeight;
        }

        /// <summary>
        /// Per-object pair of (memory, mesh) values that the remove path subtracts from the totals.
        /// </summary>
        private Dictionary<BaseObject, Tuple<long, long>> sizeDict = new Dictionary<BaseObject, Tuple<long, long>>();
        private Dictionary<Texture, bool> textureDict = new Dictionary<Texture, bool>();
        public long GetMemerySize(BaseObject bo)
        {
            long memory = 0;

            if (bo == null || bo.cachedRenderers == null)
                return memory;

            return memory;
        }

        /// <summary>
        /// Sums the vertex counts of shared meshes under bo, counting only the MeshFilters for
        /// which Util.FindInParents&lt;BaseObject&gt; returns bo itself. For example, two such
        /// meshes of 24 and 100 vertices give 124.
        /// </summary>
        public long GetMeshSize(BaseObject bo)
        {
            long size = 0;
            MeshFilter[] mfs = bo.GetComponentsInChildren<MeshFilter>();
            foreach (MeshFilter mf in mfs)
            {
                if (mf != null)
                {
                    if (Util.FindInParents<BaseObject>(mf.gameObject) == bo && mf.sharedMesh != null)
                    {
                        size += mf.sharedMesh.vertexCount;
                    }
                }
            }
            return size;
        }
		
		/// <summary>
		/// GUI coordinates grow downward, so the panel is a 186 by 27 strip at the bottom left. The
		/// mouse y is flipped with Screen.height before the hover test that draws the two platform
		/// icons above the bar.
		/// </summary>
		void OnGUI()
		{
		    if (!show)
                return;

            const float width = 186;
            float height = Screen.height - 27;

            Rect statisticsPanel = new Rect(0,height , width, 27);
            if (statisticsPanel.Contains(new Vector2(Input.mousePosition.x, Screen.height - Input.mousePosition.y)))
            {
                //android icon
                GUI.DrawTexture(new Rect(width * 0.6f - 20, height - 34, 39, 46), androidIcon);
                //computer icon
                GUI.DrawTexture(new Rect(width * 0.8f - 20, height - 34, 39, 46), pcIcon);   
            }

            
            
            string mesh = curMesh.ToString();
            string mem = curMem.ToString();

            // Above 10000 the mesh count is shown in thousands using integer division, so 12345
            // becomes "12k".
            if (curMesh > 10000)
            {
                int result = (int)(curMesh / 1000);
                mesh = result.ToString() + "k";
            }
            if (curMem > 10000)
            {
                int result = (int)(curMem / 1000);
                mesh = result.ToString() + "k";
            }


            //背景
            GUI.DrawTexture(statisticsPanel, progressBG);

            //色块
            GUI.DrawTextureWithTexCoords(new Rect(statisticsPanel.x, statisticsPanel.y, statisticsPanel.width * pos, statisticsPanel.height), progressFG,new Rect(0,0,pos,1));

            string label = Language.get("资源占用");
			label += ":" + mesh + ", " + mem + string.Empty;

            label += "   " + Language.get("面积") + ":" + ((int)areaSum).ToString("F2") + "m²";
            
            // Height is left out when the current level object is the world, since CalArea sums no
            // height for a world.
            if (LevelManager.Instance.CurBaseObj.ClsID != ObjectFactory.CLSID_WORLD)
                label += "   " + Language.get("高度") + ":" + heightSum.ToString("F2") + "m";

            GUI.Label(new Rect(statisticsPanel.xMax, statisticsPanel.y, 1000, statisticsPanel.height), label);
		}
	}
}
