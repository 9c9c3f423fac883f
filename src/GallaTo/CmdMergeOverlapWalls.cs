/*
 * Merges one wall with the walls it overlaps into a chain of walls joining adjacent corners, as an
 * undoable, JSON-serializable command. The constructor plans everything. It gathers the
 * overlapping walls and their corners, sorts the corners, and for each adjacent pair keeps an
 * existing wall, skips the pair, or creates a temporary wall that is saved as a create command and
 * destroyed at once. It also queues destruction of the merged wall and of overlapped walls not
 * kept, and copies doors and windows. Execute replays these steps, recreating missing corners from
 * mementos first.
 */
using System;
using System.Collections.Generic;
using LitJson;
using Dranonor;
using UnityEngine;

namespace GallaTo
{
    public class CmdMergeOverlapWalls : BaseCommand
    {
        private List<BaseCommand> mCreateDoorOrWinCmds = new List<BaseCommand>();

        /// <summary>
        /// Mementos of every involved corner, keyed by corner ID, so Execute can rebuild corners
        /// that no longer exist when it runs.
        /// </summary>
        private Dictionary<string, IMemento> mCornersMemo = new Dictionary<string, IMemento>();
        private string mMergeWallID;

        private List<BaseCommand> mDelOldWallCmds = new List<BaseCommand>();
        private List<CmdCreateWall> mNewWallCmds = new List<CmdCreateWall>();
        private List<Wall> mNoOverlapWalls = new List<Wall>();

        /// <summary>
        /// Holds the merged wall's ID only when it overlapped no other wall; Execute then returns
        /// that wall unchanged as the result.
        /// </summary>
        private List<string> mOrgWalls = new List<string>();
        /// <summary>
        /// 2D path points of overlapped walls queued for destruction. Filled only by the
        /// constructor and not written to JSON, so after FromJson GetDelWallSegs returns an empty
        /// list.
        /// </summary>
        private List<Vector2[]> mDelWallSegs = new List<Vector2[]>(); 

        public static string CmdName = "MergeOverlapWalls";

        public CmdMergeOverlapWalls()
        {
        }

        public CmdMergeOverlapWalls(Wall orgWall)
        {
            mMergeWallID = orgWall.ID;
            var floorplan = Util.GetFloorPlan(orgWall.ParentObject) as FloorPlan;

            var neworgWall = orgWall;
            var neworgParam = neworgWall.GetDecorateParam();
            List<Wall> walls;
            floorplan.GetPossibleIntersectedWall(neworgWall.Bound, out walls);
            var checkedWalls = new List<Wall>();
            //找出所有重叠的墙体以及墙体的标记点
            var checkedCorners = new List<Dranonor.WallCorner>();
            var createNewWalls = new List<Wall>();
            var reCreateWalls = new List<Wall>();
            for (int i = 0; i < walls.Count; i++)
            {
                var wall = walls[i];
                if (neworgWall.Equals(wall))
                    continue;
                if (GraphicAlgorithm.IsSegmentsOverlap(neworgWall.PathPoints, wall.PathPoints))
                {
                    checkedWalls.Add(wall);
                    if (!checkedCorners.Contains(wall.StartCorner))
                        checkedCorners.Add(wall.StartCorner);
                    if (!checkedCorners.Contains(wall.EndCorner))
                        checkedCorners.Add(wall.EndCorner);
                }
            }
            // The merged wall's own corners join only when something overlaps. With no overlap the
            // list stays empty, no pair is formed, nothing is created or destroyed, and the wall
            // is only recorded in mOrgWalls.
            if (checkedCorners.Count > 0)
            {
                if (!checkedCorners.Contains(neworgWall.StartCorner))
                    checkedCorners.Add(neworgWall.StartCorner);
                if (!checkedCorners.Contains(neworgWall.EndCorner))
                    checkedCorners.Add(neworgWall.EndCorner);
            }
            //对corner点按线段的开始ws->we索引排序
            checkedCorners = WallsAlgorithm.SortWallCorner(neworgWall, checkedCorners);

            // Snapshots are taken here, before any temporary wall below is attached to these
            // corners.
            for (int i = 0; i < checkedCorners.Count; i++)
            {
                var curCorner = checkedCorners[i] as WallCorner;
                if (!mCornersMemo.ContainsKey(curCorner.ID))
                    mCornersMemo.Add(curCorner.ID, curCorner.CreateMemento());
            }

            //新建墙体
            for (var i = 0; i < checkedCorners.Count - 1; i++)
            {
                // Adjacent sorted corners form candidate segments, so n corners give n - 1 pairs.
                // Example: a merged wall c1→c4 overlaps wall B c2→c3 and the corners sort as c1,
                // c2, c3, c4, giving pairs (c1,c2), (c2,c3) and (c3,c4). The pair (c2,c3) matches
                // B and keeps it. If no overlapped wall overlaps the other two pairs, each gets a
                // new wall with the merged wall's type and decoration.
                var curcChecked = checkedCorners[i] as WallCorner;
                var nextCheced = checkedCorners[i + 1] as WallCorner;

                var curNewP = new[] {curcChecked.Position, nextCheced.Position};
                var isExist = false;
                for (var j = 0; j < checkedWalls.Count; j++)
                {
                    var curwall = checkedWalls[j];
                    // A checked wall whose two corners are exactly this pair is kept as is, and it
                    // receives those doors and windows of the merged wall that lie on it.
                    if (curwall.StartCorner.Equals(curcChecked) || curwall.EndCorner.Equals(curcChecked))
                        if (curwall.StartCorner.Equals(nextCheced) || curwall.EndCorner.Equals(nextCheced))
                        {
                            isExist = true;
                            reCreateWalls.Add(curwall);
                            AddDoorOrWinCmds(neworgWall, curwall);
                            break;
                        }
                    // Reached for a checked wall that overlaps this pair without joining exactly
                    // its two corners.
                    if (GraphicAlgorithm.IsSegmentsOverlap(curwall.PathPoints, curNewP))
                    {
                        // If some other wall, besides the merged wall and the overlapping walls,
                        // lies on this segment, the pair is skipped without creating a wall.
                        var walls2 = floorplan.GetWallsBySegment(curNewP);
                        walls2.Remove(neworgWall);
                        for (int k = walls2.Count - 1; k > -1; k--)
                        {
	                        if (checkedWalls.Contains(walls2[k]))
	                        {
		                        walls2.Remove(walls2[k]);
	                        }
                        }
                        if (walls2.Count > 0)
                        {
                            isExist = true;
                            break;
                        }
                       
                        var type = curwall.GetType();
                        // The corners follow the merged wall's order. When the overlapped wall
                        // points the other way (negative dot product), the pair is swapped so the
                        // new wall runs in the overlapped wall's direction. The swap only changes
                        // this iteration's local variables.
                        if (Vector3.Dot(curwall.GetDirection(), neworgWall.GetDirection()) < 0)
                        {
                            var tmpCorner = curcChecked;
                            curcChecked = nextCheced;
                            nextCheced = tmpCorner;
                        }
                        // Takes the overlapped wall's type and decoration, and receives the doors
                        // and windows of both that wall and the merged wall that lie on it.
                        var trywall =
                            (Wall) ObjectManager.Instance.CreateObject(
                                ObjectManager.Instance.GenObjectID(),
                                neworgWall.ParentObject, type.Name);
                        trywall.transform.position = neworgWall.ParentObject.transform.position;
                        trywall.StartCorner = curcChecked;
                        trywall.EndCorner = nextCheced;
                        trywall.SetWallDecorateParam(curwall.GetDecorateParam());
                        createNewWalls.Add(trywall);
                        isExist = true;

                        AddDoorOrWinCmds(curwall, trywall);
                        AddDoorOrWinCmds(neworgWall, trywall);

                        break;
                    }
                }
                // No checked wall matched or overlapped this pair, so the segment gets a wall of
                // the merged wall's type and decoration.
                if (!isExist)
                {
                    var oldtype = neworgWall.GetType(); 
                    var trywall =
                        (Wall) ObjectManager.Instance.CreateObject(
                            ObjectManager.Instance.GenObjectID(),
                            neworgWall.ParentObject, oldtype.Name );
                    trywall.transform.position = neworgWall.ParentObject.transform.position;
                    trywall.StartCorner = curcChecked;
                    trywall.EndCorner = nextCheced;
                    trywall.SetWallDecorateParam(neworgParam);
                    createNewWalls.Add(trywall);
                    AddDoorOrWinCmds(neworgWall, trywall);
                }
            }

            // The temporary walls exist only to produce a memento, and each is destroyed at once.
            // Its create command reuses its ID, so door commands that named trywall.ID target the
            // wall made in Execute.
            for (var i = 0; i < createNewWalls.Count; i++)
            {
                var curWall = createNewWalls[i];
                mNewWallCmds.Add(new CmdCreateWall(curWall.ID, curWall.CreateMemento()));
                ObjectManager.Instance.DestroyObject(curWall);
            }

            if (checkedWalls.Count > 0)
            {
                // When anything overlaps, the merged wall itself is always destroyed; overlapped
                // walls are destroyed unless they were kept above as an exact corner match.
                mDelOldWallCmds.Add(new CmdDestroyWall(neworgWall));

                for (int i = 0; i < checkedWalls.Count; i++)
                {
                    var curWall = checkedWalls[i];
                    if (!reCreateWalls.Contains(curWall))
                    {
                        mDelWallSegs.Add(curWall.PathPointsV2);
                        mDelOldWallCmds.Add(new CmdDestroyWall(curWall));
                    }
                }
            }
            else
		    {
                mOrgWalls.Add(neworgWall.ID);
            }
        }

        public List<Wall> GetResult()
        {
            return mNoOverlapWalls;
        }

        public List<Vector2[]> GetDelWallSegs()
        {
            return mDelWallSegs;
        } 

        /// <summary>
        /// Queues a copy of each door or window of fromWall whose position passes
        /// toWall.IsPointOnWall. The copy gets a new object ID and toWall's ID, and keeps the
        /// bundle, position and window flag.
        /// </summary>
        private void AddDoorOrWinCmds(Wall fromWall, Wall toWall)
        {
            for (var i = 0; i < fromWall.doorOrWinList.Count; i++)
            {
                var dw = fromWall.doorOrWinList[i];
                if (toWall.IsPointOnWall(dw.Position))
                    mCreateDoorOrWinCmds.Add(
                        new CmdCreateDoorOrWin(ObjectManager.Instance.GenObjectID(), dw.BundleId,
                            dw.Position, dw.IsWindow, toWall.ID));
            }
        }

        public override void Execute()
        {
            var lastwall = ObjectManager.Instance.FindObject<Wall>(mMergeWallID);

            mNoOverlapWalls.Clear();
            // The order is destroys, corner restoration, wall creation, opening creation, then a
            // rebuild at every recorded corner.
            for (var i = 0; i < mDelOldWallCmds.Count; i++)
                mDelOldWallCmds[i].Execute();
            foreach (var item in mCornersMemo)
            {
                var curCorner = ObjectManager.Instance.FindObject<WallCorner>(item.Key);
                // A corner whose ID no longer resolves is recreated under its recorded parent and
                // restored from its memento; corners still present are left as they are.
                if (curCorner == null)
                {
                    var parent = ObjectManager.Instance.FindObject(item.Value.GetParentID());
                    curCorner = ObjectManager.Instance.CreateObject<WallCorner>(item.Key,
                        parent);
                    curCorner.RestoreMemento(item.Value);
                    curCorner.Build();
                }
            }
            for (var i = 0; i < mNewWallCmds.Count; i++)
            {
                var cmd = mNewWallCmds[i];
                cmd.Execute();
                mNoOverlapWalls.Add(cmd.GetResult());
            }
            // Openings come after the walls, since each one names its wall by ID.
            for (var i = 0; i < mCreateDoorOrWinCmds.Count; i++)
                mCreateDoorOrWinCmds[i].Execute();
            // Filled only when nothing overlapped; the unchanged wall is returned if it still
            // exists.
            for (int i = 0; i < mOrgWalls.Count; i++)
            {
                var orgv = ObjectManager.Instance.FindObject<Wall>(mOrgWalls[i]);
                if (orgv != null)
                    mNoOverlapWalls.Add(orgv);
            }

            // Every recorded corner exists here, because the loop above recreated any that were
            // missing.
            foreach (var item in mCornersMemo)
            {
                var curCorner = ObjectManager.Instance.FindObject<WallCorner>(item.Key);
                curCorner.ReBuildAllWalls();
            }
        }

        public override void UnExecute()
        {
            // Undo removes the copied openings, restores the destroyed walls, then removes the
            // created walls.
            for (var i = 0; i < mCreateDoorOrWinCmds.Count; i++)
                mCreateDoorOrWinCmds[i].UnExecute();
            for (var i = 0; i < mDelOldWallCmds.Count; i++)
                mDelOldWallCmds[i].UnExecute();
            for (var i = 0; i < mNewWallCmds.Count; i++)
                mNewWallCmds[i].UnExecute();
        }

        public override string ToJson()
        {
            var writer = new JsonWriter();
            writer.WriteObjectStart();
            writer.WritePropertyName("cmd");
            writer.Write(CmdName);
            writer.WritePropertyName("id");
            writer.Write(mMergeWallID);

            // Each array is written only when non-empty, and FromJson checks every optional key
            // with ContainsKey. Child commands are stored as JSON strings.
            if (mNewWallCmds.Count > 0)
            {
                writer.WritePropertyName("cWCmds");
                writer.WriteArrayStart();
                for (var i = 0; i < mNewWallCmds.Count; i++) writer.Write(mNewWallCmds[i].ToJson());
                writer.WriteArrayEnd();
            }

            if (mDelOldWallCmds.Count > 0)
            {
                writer.WritePropertyName("dWCmds");
                writer.WriteArrayStart();
                for (var i = 0; i < mDelOldWallCmds.Count; i++) writer.Write(mDelOldWallCmds[i].ToJson());
                writer.WriteArrayEnd();
            }
            if (mCreateDoorOrWinCmds.Count > 0)
            {
                writer.WritePropertyName("cDWCmds");
                writer.WriteArrayStart();
                for (var i = 0; i < mCreateDoorOrWinCmds.Count; i++) writer.Write(mCreateDoorOrWinCmds[i].ToJson());
                writer.WriteArrayEnd();
            }
            if (mOrgWalls.Count > 0)
            {
                writer.WritePropertyName("orgWIDs");

                writer.WriteArrayStart();
                for (var i = 0; i < mOrgWalls.Count; i++) writer.Write(mOrgWalls[i]);
                writer.WriteArrayEnd();
            }

            if (mCornersMemo.Count > 0)
            {
                writer.WritePropertyName("corMems");

                writer.WriteArrayStart();
                // Each memento writes itself into its own object; FromJson reads each one back
                // with DeseriallizeFromJson and keys it by the memento's ID.
                foreach (var item in mCornersMemo)
                {
                    writer.WriteObjectStart();
                    item.Value.SerializeToJson(writer);
                    writer.WriteObjectEnd();
                }

                writer.WriteArrayEnd();
            }


            writer.WriteObjectEnd();
            return writer.ToString();
        }

        public override void FromJson(JsonData jsonData)
        {
            // The collections are cleared first so the command can be refilled from JSON;
            // mDelWallSegs is not part of the JSON and is left as is.
            mNewWallCmds.Clear();
            mDelOldWallCmds.Clear();

            mCreateDoorOrWinCmds.Clear();
            mOrgWalls.Clear();
            mCornersMemo.Clear();

            mMergeWallID = jsonData["id"].ToString();

            if (jsonData.ContainsKey("cWCmds"))
            {
                var jd_newWcmds = jsonData["cWCmds"];
                for (var i = 0; i < jd_newWcmds.Count; i++)
                {
                    var newWCmd = new CmdCreateWall();
                    newWCmd.FromJson(JsonMapper.ToObject(jd_newWcmds[i].ToString()));
                    mNewWallCmds.Add(newWCmd);
                }
            }
            if (jsonData.ContainsKey("dWCmds"))
            {
                var jd_delOldWalls = jsonData["dWCmds"];
                for (var i = 0; i < jd_delOldWalls.Count; i++)
                {
                    CmdDestroyWall oldWCmd = new CmdDestroyWall();
                    oldWCmd.FromJson(JsonMapper.ToObject(jd_delOldWalls[i].ToString()));
                    mDelOldWallCmds.Add(oldWCmd);
                }
            }

            if (jsonData.ContainsKey("cDWCmds"))
            {
                var jd_createDoorOrWins = jsonData["cDWCmds"];
                for (var i = 0; i < jd_createDoorOrWins.Count; i++)
                {
                    CmdCreateDoorOrWin dw = new CmdCreateDoorOrWin();
                    dw.FromJson(JsonMapper.ToObject(jd_createDoorOrWins[i].ToString()));
                    mCreateDoorOrWinCmds.Add(dw);
                }
            }

            if (jsonData.ContainsKey("orgWIDs"))
            {
                for (var i = 0; i < jsonData["orgWIDs"].Count; i++)
                    mOrgWalls.Add(jsonData["orgWIDs"][i].ToString());
            }

            if (jsonData.ContainsKey("corMems"))
            {
                for (var i = 0; i < jsonData["corMems"].Count; i++)
                {
                    IMemento corMem = new WallCorner.WallCornerMemento();
                    corMem.DeseriallizeFromJson(jsonData["corMems"][i]);
                    // Dictionary.Add throws ArgumentException if two mementos report the same ID;
                    // ToJson writes one memento per key.
                    mCornersMemo.Add(corMem.GetID(), corMem);
                }
            }
        }
    }
}
