/*
 * Turns the split positions and segments that WallsAlgorithm.GenerateSplitSegements computes for
 * walls into undoable sub-commands that split existing walls, create walls along the segments and
 * destroy input walls. CmdMergeOverlapWalls_Ex merges these results across several walls, while
 * CmdMergeOverlapWall_Ex handles one, and both build all sub-commands in the constructor. Execute
 * runs the sub-commands and gathers every wall returned by a split or create for GetResult, and
 * UnExecute undoes them.
 */
using System.Collections.Generic;
using UnityEngine.Assertions.Must;
using Dranonor;
using UnityEngine;

namespace GallaTo
{
    public class CmdMergeOverlapWalls_Ex : BaseCommand
    {
        private List<CmdSplitWallByPosList> splitWallCmdList = new List<CmdSplitWallByPosList>();
        private List<CmdCreateWall> newWallCmdList = new List<CmdCreateWall>();
	    private List<Wall> newWalls = new List<Wall>();
        private List<BaseCommand> destroyWallCmdList = new List<BaseCommand>();

        public static string CmdName = "MergeOverlapWalls_Ex";

        public CmdMergeOverlapWalls_Ex()
        {

        }

	    public CmdMergeOverlapWalls_Ex(List<Wall> walls, FloorPlan floorPlan)
	    {

		    // Split positions keyed by the wall to be cut. Positions for the same wall coming from
		    // several inputs are merged, so each wall gets one CmdSplitWallByPosList carrying all
		    // its positions.
		    var newPosDic = new Dictionary<Wall,List<Vector3>>();
			var createSegs = new List<Vector3[]>();
		    // One flag per input wall, true when it produced segments; only flagged walls can be
		    // queued for destruction below.
		    var hasSegment = new bool[walls.Count];
		    for (int i = 0; i < walls.Count; i++)
		    {
			    Dictionary<Wall, List<Vector3>> curDic;
			    List<Vector3[]> OrgVert;
			    if (WallsAlgorithm.GenerateSplitSegements(walls[i], floorPlan, out curDic, out OrgVert))
			    {
				    createSegs = Util.MergeList<Vector3[]>(OrgVert, createSegs);
					foreach (var curS in curDic.Keys)
					{
						if (newPosDic.ContainsKey(curS))
						{
							newPosDic[curS] = Util.MergeList<Vector3>(newPosDic[curS], curDic[curS]);
						}
						else
						{
							newPosDic.Add(curS,curDic[curS]);
						}
					}
					hasSegment[i] = true;
			    }
			    else
			    {
				    hasSegment[i] = false;
			    }
			}

		    WallDecorateParam wdp;
		    // The brush's prefab bundle ID picks the wall kind: null or empty gives a straight
		    // wall with the brush material on both sides, anything else a prefab wall. The single
		    // parameter object built here is shared by every created wall.
		    if (string.IsNullOrEmpty(Brush.WALL_PREFAB_BUNDLEID))
		    {
			    wdp = new StraightWallDecorateParam();
				((StraightWallDecorateParam) wdp).LeftTexBundleID = Brush.WALL_MAT_BUNDLEID;
				((StraightWallDecorateParam)wdp).RightTexBundleID = Brush.WALL_MAT_BUNDLEID;
		    }
		    else
		    {
				wdp = new PrefabWallDecorateParam();
				((PrefabWallDecorateParam)wdp).PrefabBundleID = Brush.WALL_PREFAB_BUNDLEID;
			}
		    foreach (var curKey in newPosDic.Keys)
		    {
			    var curVal = newPosDic[curKey];
			    splitWallCmdList.Add(new CmdSplitWallByPosList(curKey, curVal));
		    }

		    for (int i = 0; i < createSegs.Count; i++)
		    {
			    var curV0 = createSegs[i][0];
			    var curV1 = createSegs[i][1];
			    // Each segment is a two-point array, with the start at index 0 and the end at
			    // index 1.
			    newWallCmdList.Add(new CmdCreateWall(curV0, curV1, floorPlan, wdp, true));
		    }

			// An input wall is destroyed only if it produced segments and is not itself a split
			// key; a wall that is being split is handled by its split command instead.
			for (int i = 0; i < walls.Count; i++)
			{
				if (newPosDic.ContainsKey(walls[i]))
					continue;
				if (hasSegment[i])
				{
					destroyWallCmdList.Add(new CmdDestroyWall(walls[i]));
				}
			}

		}

        public List<Wall> GetResult()
        {
            return newWalls;
        }

	    public override void Execute()
	    {

		    // The order is split, then create, then destroy; UnExecute first undoes the destroys
		    // in reverse, then the creations, then the splits.
		    for (int i = 0; i < splitWallCmdList.Count; i++)
		    {
			    splitWallCmdList[i].Execute();
			    newWalls.AddRange(splitWallCmdList[i].GetResult());
		    }
		    for (int i = 0; i < newWallCmdList.Count; i++)
		    {
			    newWallCmdList[i].Execute();
			    var wall = newWallCmdList[i].GetResult();
			    newWalls.Add(wall);
		    }
			for (int j = 0; j < destroyWallCmdList.Count; j++)
			    destroyWallCmdList[j].Execute();

			//测试是否还存在重叠线段
		    var floorList = Dranonor.FloorPlan.current.wallList;
		    for (int i = 0; i < floorList.Count; i++)
		    {
			    var currantWall = floorList[i];
			    for (int j = i + 1; j < floorList.Count; j++)
			    {
				    var otherWall = floorList[j];
					if (GraphicAlgorithm.IsSegmentsOverlap(currantWall.PathPoints, otherWall.PathPoints))
				    {
					    currantWall.OnSelect();
					    otherWall.OnDeselect();
						Debug.Log("find overlap wall in merging " + currantWall.ID + " " + otherWall.ID);
					}
			    }
			}

        }

	    public override void UnExecute()
	    {
		    for (int j = destroyWallCmdList.Count - 1; j >= 0; j--)
			    destroyWallCmdList[j].UnExecute();
		    for (int i = 0; i < newWallCmdList.Count; i++)
		    {
			    newWallCmdList[i].UnExecute();
		    }
		    for (int i = 0; i < splitWallCmdList.Count; i++)
		    {
			    splitWallCmdList[i].UnExecute();
		    }
	    }
    }

    /// <summary>
    /// Single-wall form of the merge. When GenerateSplitSegements returns false, no sub-command is
    /// built, so Execute and UnExecute do nothing and GetResult stays empty.
    /// </summary>
    public class CmdMergeOverlapWall_Ex : BaseCommand
    {
        private BaseCommand destroyWallCmd;
        private List<CmdSplitWallByPosList> splitWallCmdList = new List<CmdSplitWallByPosList>();
        private List<CmdCreateWall> newWallCmdList = new List<CmdCreateWall>();
        private List<Wall> newWalls = new List<Wall>();

        public static string CmdName = "MergeOverlapWall_Ex";

        public CmdMergeOverlapWall_Ex()
        {

        }

        public CmdMergeOverlapWall_Ex(Wall wall, FloorPlan floorPlan)
        {
            Dictionary<Wall, List<Vector3>> splitPosDic;
            List<Vector3[]> newSegs;
            // The out values are read only when this returns true.
            var hasSegment = WallsAlgorithm.GenerateSplitSegements(wall, floorPlan, out splitPosDic, out newSegs);
            if (hasSegment)
            {
                WallDecorateParam wdp;
                if (string.IsNullOrEmpty(Brush.WALL_PREFAB_BUNDLEID))
                {
                    wdp = new StraightWallDecorateParam();
                    ((StraightWallDecorateParam)wdp).LeftTexBundleID = Brush.WALL_MAT_BUNDLEID;
                    ((StraightWallDecorateParam)wdp).RightTexBundleID = Brush.WALL_MAT_BUNDLEID;
                }
                else
                {
                    wdp = new PrefabWallDecorateParam();
                    ((PrefabWallDecorateParam)wdp).PrefabBundleID = Brush.WALL_PREFAB_BUNDLEID;
                }

                for (int i = 0; i < newSegs.Count; i++)
                {
                    var curV0 = newSegs[i][0];
                    var curV1 = newSegs[i][1];
                    newWallCmdList.Add(new CmdCreateWall(curV0, curV1, floorPlan, wdp, true));
                }

                foreach (var curKey in splitPosDic.Keys)
                {
                    var curVal = splitPosDic[curKey];
                    splitWallCmdList.Add(new CmdSplitWallByPosList(curKey, curVal));
                }

                // The input wall is destroyed only when it produced segments and is not split itself.
                if (!splitPosDic.ContainsKey(wall))
                    destroyWallCmd = new CmdDestroyWall(wall);
            }
        }

        public List<Wall> GetResult()
        {
            return newWalls;
        }

        /// <summary>
        /// Unlike the plural class, the destroy of the input wall runs before the splits and
        /// creations.
        /// </summary>
        public override void Execute()
        {
            // Null when the wall produced no segments or is split itself.
            if (destroyWallCmd != null)
                destroyWallCmd.Execute();
            for (int i = 0; i < splitWallCmdList.Count; i++)
            {
                splitWallCmdList[i].Execute();
                newWalls.AddRange(splitWallCmdList[i].GetResult());
            }
            for (int i = 0; i < newWallCmdList.Count; i++)
            {
                newWallCmdList[i].Execute();
                newWalls.Add(newWallCmdList[i].GetResult());
            }
        }

        /// <summary>
        /// Undo runs in the same order as Execute rather than in reverse: destroy, then creations,
        /// then splits.
        /// </summary>
        public override void UnExecute()
        {
            if (destroyWallCmd != null)
                destroyWallCmd.UnExecute();
            for (int i = 0; i < newWallCmdList.Count; i++)
                newWallCmdList[i].UnExecute();
            for (int i = 0; i < splitWallCmdList.Count; i++)
                splitWallCmdList[i].UnExecute();
        }
    }
}
