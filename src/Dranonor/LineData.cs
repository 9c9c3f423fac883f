using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    /// <summary>
    /// A point path opened in the line tool: one PosPoint on the floor plan per path point, joined
    /// by their link lines. Every change the user makes to the points (add, remove, move, rename)
    /// is written back into the path and reported through the update callback; new point names
    /// pass through the name callback. A line with a delete request asks for confirmation before
    /// one of its points is deleted.
    /// </summary>
    public class LineData
    {
        public string lineId;
        public PointPath path;

        private Action<PosPointParam> updateFunc;
        private Func<string, string> nameFunc;
        private List<PosPoint> points = new List<PosPoint>();
        private bool deleteRequest;
        private string deleteInfo = string.Empty;

        public LineData(PointPath path, Action<PosPointParam> updateFunc, Func<string, string> nameFunc)
        {
            this.path = path ?? new PointPath();
            this.lineId = this.path.id;
            this.updateFunc = updateFunc;
            this.nameFunc = nameFunc;
        }

        public List<PosPoint> Points
        {
            get { return points; }
        }

        public int GetPointCount()
        {
            return points.Count;
        }

        /// <summary>
        /// Makes the points of the path on plan (positions are relative to the plan's point
        /// root).
        /// </summary>
        public void Build(FloorPlan plan)
        {
            Clear();
            for (int i = 0; i < path.points.Count; i++)
            {
                LinePoint lp = path.points[i];
                string id = string.IsNullOrEmpty(lp.id) ? ObjectManager.Instance.GenObjectID() : lp.id;
                PosPoint pp = ObjectManager.Instance.CreateObject<PosPoint>(id, plan);
                if (pp == null)
                {
                    continue;
                }
                lp.id = pp.ID;
                pp.BuildByParam(lp.name, lp.pos);
                Attach(pp, points.Count);
            }
            RefreshLinks();
        }

        /// <summary>
        /// Removes the point objects; the path keeps its points.
        /// </summary>
        public void Clear()
        {
            List<PosPoint> old = new List<PosPoint>(points);
            points.Clear();
            for (int i = 0; i < old.Count; i++)
            {
                if (old[i] != null)
                {
                    old[i].updateFunc = null;
                    ObjectManager.Instance.DestroyObject(old[i]);
                }
            }
        }

        public void SetDeleteRequest(bool request, string info)
        {
            deleteRequest = request;
            deleteInfo = info ?? string.Empty;
        }

        /// <summary>
        /// True when another point of this line already has name; lineName is then this line's
        /// id.
        /// </summary>
        public bool CheckSameName(PosPoint point, string name, out string lineName)
        {
            lineName = null;
            for (int i = 0; i < points.Count; i++)
            {
                if (points[i] != point && points[i].name == name)
                {
                    lineName = lineId;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// True when obj is the object of one of this line's points; idx is its index.
        /// </summary>
        public bool CheckPoint(GameObject obj, out int idx)
        {
            idx = IndexOf(obj);
            return idx >= 0;
        }

        /// <summary>
        /// True when obj is the first or the last point: createPos is then where a new point goes,
        /// 0 before the first, -1 after the last.
        /// </summary>
        public bool CheckEndPoint(GameObject obj, out int createPos)
        {
            createPos = -1;
            int idx = IndexOf(obj);
            if (idx < 0)
            {
                return false;
            }
            if (idx == points.Count - 1)
            {
                createPos = -1;
                return true;
            }
            if (idx == 0)
            {
                createPos = 0;
                return true;
            }
            return false;
        }

        /// <summary>
        /// With a delete request, asks the user first and returns false (the panel deletes on
        /// confirmation); otherwise true, the point may go.
        /// </summary>
        public bool RequestDelete(PosPoint point)
        {
            if (!deleteRequest)
            {
                return true;
            }
            if (DelectRequestPanel.Instance != null)
            {
                DelectRequestPanel.Instance.ShowDeleteRequestInfo(this, point, deleteInfo);
            }
            return false;
        }

        /// <summary>
        /// Moves the point whose object is obj to pos (world space). While dragging the move is
        /// shown and reported as it goes; on release (saveCmd) it becomes an undoable command from
        /// rawPos to pos. False when obj is not one of this line's points.
        /// </summary>
        public bool MovePoint(GameObject obj, Vector3 pos, Vector3 rawPos, bool saveCmd)
        {
            int idx = IndexOf(obj);
            if (idx < 0)
            {
                return false;
            }
            PosPoint pp = points[idx];
            if (saveCmd)
            {
                CommandManager.Instance.Execute(new CmdMovePosPoint(pp, rawPos, pos));
            }
            else
            {
                pp.transform.position = pos;
                RefreshLinks();
                Report(PointPosEvent.move, idx, pp);
            }
            return true;
        }

        /// <summary>
        /// Adds a point at pos (world space) at index idx, or after the last point for -1, as an
        /// undoable command. The name is the next number, passed through the name callback.
        /// </summary>
        public void CreatePoint(Vector3 pos, int idx, FloorPlan plan)
        {
            if (idx < 0 || idx > points.Count)
            {
                idx = points.Count;
            }
            Vector3 local = pos;
            if (plan != null && plan.posPointRoot != null)
            {
                local = plan.posPointRoot.InverseTransformPoint(pos);
            }
            string name = (path.points.Count + 1).ToString();
            if (nameFunc != null)
            {
                name = nameFunc(name);
            }
            CmdCreatePosPoint cmd = new CmdCreatePosPoint(idx, name, local, Vector3.one, plan);
            CommandManager.Instance.Execute(cmd);
            PosPoint pp = cmd.GetResult();
            if (pp == null)
            {
                return;
            }
            if (!points.Contains(pp))
            {
                Attach(pp, idx);
                path.points.Insert(Math.Min(idx, path.points.Count), new LinePoint(pp.ID, pp.name, pp.transform.localPosition));
                RefreshLinks();
                Report(PointPosEvent.add, idx, pp);
            }
        }

        /// <summary>
        /// The edge between two neighbouring points that pos lies on; idx is the index of its
        /// first point. Null, with idx -1, when pos is on none.
        /// </summary>
        public PosEdge PickPosEdge(Vector3 pos, out int idx)
        {
            for (int i = 0; i + 1 < points.Count; i++)
            {
                PosEdge edge = new PosEdge(points[i], points[i + 1]);
                if (edge.PointOnLine(pos))
                {
                    idx = i;
                    return edge;
                }
            }
            idx = -1;
            return null;
        }

        private void Attach(PosPoint pp, int idx)
        {
            idx = Math.Max(0, Math.Min(idx, points.Count));
            points.Insert(idx, pp);
            pp.updateFunc = OnPointEvent;
            ReIndex();
        }

        private void ReIndex()
        {
            for (int i = 0; i < points.Count; i++)
            {
                points[i].index = i;
            }
        }

        private int IndexOf(GameObject obj)
        {
            if (obj == null)
            {
                return -1;
            }
            for (int i = 0; i < points.Count; i++)
            {
                if (points[i] != null && points[i].gameObject == obj)
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Each point's link line runs back to the point before it; the first has none.
        /// </summary>
        private void RefreshLinks()
        {
            for (int i = 0; i < points.Count; i++)
            {
                if (points[i] == null)
                {
                    continue;
                }
                if (i == 0)
                {
                    points[i].SetLinkLinePosition(points[i].transform.position, false);
                }
                else
                {
                    points[i].SetLinkLinePosition(points[i - 1].transform.position, true);
                }
            }
        }

        /// <summary>
        /// The point commands report here: 0 added, 1 removed, 2 moved, 3 renamed.
        /// </summary>
        private void OnPointEvent(int code, int idx, PosPoint pp)
        {
            switch (code)
            {
                case 0:
                    if (!points.Contains(pp))
                    {
                        Attach(pp, idx < 0 ? points.Count : idx);
                        int at = points.IndexOf(pp);
                        path.points.Insert(Math.Min(at, path.points.Count), new LinePoint(pp.ID, pp.name, pp.transform.localPosition));
                        RefreshLinks();
                        Report(PointPosEvent.add, at, pp);
                    }
                    break;
                case 1:
                    {
                        int at = points.IndexOf(pp);
                        if (at < 0)
                        {
                            return;
                        }
                        points.RemoveAt(at);
                        pp.updateFunc = null;
                        int pathAt = path.points.FindIndex(p => p.id == pp.ID);
                        if (pathAt >= 0)
                        {
                            path.points.RemoveAt(pathAt);
                        }
                        ReIndex();
                        RefreshLinks();
                        Report(PointPosEvent.remove, at, pp);
                    }
                    break;
                case 2:
                    {
                        int at = points.IndexOf(pp);
                        if (at < 0)
                        {
                            return;
                        }
                        LinePoint lp = PathPoint(pp);
                        Vector3 oldPos = lp != null ? lp.pos : pp.transform.localPosition;
                        Vector3 newPos = pp.transform.localPosition;
                        if (lp != null)
                        {
                            lp.pos = newPos;
                        }
                        RefreshLinks();
                        PosPointParam param = MakeParam(PointPosEvent.move_down, at, pp);
                        param.oldPos = oldPos;
                        param.newPos = newPos;
                        Send(param);
                    }
                    break;
                case 3:
                    {
                        int at = points.IndexOf(pp);
                        if (at < 0)
                        {
                            return;
                        }
                        LinePoint lp = PathPoint(pp);
                        string oldName = lp != null ? lp.name : null;
                        if (lp != null)
                        {
                            lp.name = pp.name;
                        }
                        PosPointParam param = MakeParam(PointPosEvent.rename, at, pp);
                        param.oldName = oldName;
                        param.newName = pp.name;
                        Send(param);
                    }
                    break;
            }
        }

        private LinePoint PathPoint(PosPoint pp)
        {
            for (int i = 0; i < path.points.Count; i++)
            {
                if (path.points[i].id == pp.ID)
                {
                    return path.points[i];
                }
            }
            return null;
        }

        private PosPointParam MakeParam(PointPosEvent mode, int idx, PosPoint pp)
        {
            PosPointParam param = new PosPointParam();
            param.lineId = lineId;
            param.mode = (int)mode;
            param.idx = idx;
            param.pos = pp.transform.localPosition;
            return param;
        }

        private void Report(PointPosEvent mode, int idx, PosPoint pp)
        {
            Send(MakeParam(mode, idx, pp));
        }

        private void Send(PosPointParam param)
        {
            if (updateFunc != null)
            {
                updateFunc(param);
            }
        }
    }
}
