using System;
using System.Collections.Generic;
using UnityEngine;

namespace Dranonor
{
    public class LineTool : MonoBehaviour
    {
        public static LineTool Instance { get; private set; }

        protected Dictionary<string, LineData> lineDict = new Dictionary<string, LineData>();
        private LineData curLine;   // current line
        private int createPos;      // Create Position, -1: tail

        private FloorPlan plan;
        private Plane referPlane;
        private Vector3 offsetPos;
        private Vector3 rawPos;
        private GameObject dragMovingObj;
        private bool dragMoving = false;
        private float clickTime;
        private int editMode = -1;  //0: EditPointMode, 1:CreatePointMode

        // PathPoint Edit Command
        public bool EditLine(List<PointPath> pathList, Action<PosPointParam> updateFunc, Func<string, string> nameFunc)
        {
            List<PointPath> addPathList = new List<PointPath>();

            for (int i = 0; i < pathList.Count; ++i)
            {
                PointPath path = pathList[i];
                if (path.points.Count==0)       // normal edit do not have empty path
                    continue;
                if (lineDict.ContainsKey(path.id))      // Edit only new PathPoint
                    continue;
                if (addPathList.Contains(path))
                    continue;

                addPathList.Add(path);
            }
            if (addPathList.Count <= 0)        // return if there is not new
                return false;
            
            CmdEditLine cmd = new CmdEditLine(addPathList, updateFunc, nameFunc);
            CommandManager.Instance.Execute(cmd);

            Init();
            return true;
        }

        // Create PathPoint Edit Command
        public bool CreateLine(PointPath path, Action<PosPointParam> updateFunc, Func<string, string> nameFunc)
        {
            if (path.points.Count != 0)     // ignore if have new points
            {
                Debug.Log("Create Line has points: " + path.id);
                return false;
            }
            if (lineDict.ContainsKey(path.id))      // Edit only new PathPoint
            {
                Debug.Log("EditLine contains same key: " + path.id);
                return false;
            }

            CmdEditLine cmd = new CmdEditLine(path, updateFunc, nameFunc);
            CommandManager.Instance.Execute(cmd);

            Init();
            return true;
        }

        public void EndEdit(string id)
        {
            CmdEndEditLine cmd = new CmdEndEditLine(id);
            CommandManager.Instance.Execute(cmd);
        }

        public void EndEdit(List<string> ids)
        {
            CmdEndEditLine cmd = new CmdEndEditLine(ids);
            CommandManager.Instance.Execute(cmd);
        }

        public void EndEditAll()
        {
            List<string> ids = new List<string>();
            foreach (KeyValuePair<string, LineData> kvp in lineDict)
            {
                ids.Add(kvp.Value.lineId);
            }

            EndEdit(ids);
        }

        // get PointPath
        public PointPath GetLinePath(string id)
        {
            if (!lineDict.ContainsKey(id))
                return null;

            LineData info = lineDict[id];
            return info.path;
        }

        // same point name warning : return null if not exist
        public string CheckSameName(PosPoint point, string name)
        {
            if (point == null)
                return null;

            foreach (KeyValuePair<string, LineData> kvp in lineDict)
            {
                LineData info = kvp.Value;
                string lineName;
                if (info.CheckSameName(point, name, out lineName))
                    return lineName;
            }

            return null;
        }

        // request delete (add warning tag to file)
        public bool SetRequestDelete(string lineId, string cont)
        {
            if (lineDict.ContainsKey(lineId))
            {
                LineData info = lineDict[lineId];
                info.SetDeleteRequest(true, cont);
                return true;
            }

            return false;
        }

        // request when delete PosPoint
        public bool RequestDelete(PosPoint point)
        {
            foreach (KeyValuePair<string, LineData> kvp in lineDict)
            {
                LineData info = kvp.Value;
                int idx;
                if (info.CheckPoint(point.gameObject, out idx))
                    return info.RequestDelete(point);
            }

            return true;
        }

        // Path Manager
        public bool AddLineData(LineData line)
        {
            if (lineDict.ContainsKey(line.lineId))
            {
                Debug.Log("EditLine contains same key: " + line.lineId);
                return false;
            }

            lineDict.Add(line.lineId, line);

            return true;
        }

        public void AddLineData(List<LineData> lineList)
        {
            for (int i = 0; i < lineList.Count; ++i)
            {
                AddLineData(lineList[i]);
            }            
        }

        public bool RemoveLineData(LineData line)
        {
            if (lineDict.ContainsKey(line.lineId))
                return lineDict.Remove(line.lineId);

            return false;
        }

        public void RemoveLineData(List<LineData> lineList)
        {
            for (int i = 0; i < lineList.Count; ++i)
            {
                RemoveLineData(lineList[i]);
            }
        }

        public LineData GetLineData(string id)
        {
            if (lineDict.ContainsKey(id))
                return lineDict[id];

            return null;
        }

        void Init()
        {
            if (FloorPlan.current)
            {
                plan = FloorPlan.current;
                referPlane = new Plane(plan.transform.up, plan.transform.position);
            }
            else
            {
                plan = null;
                referPlane = new Plane(World.current.transform.up, World.current.transform.position);
            }

            editMode = 0;
        }

        // MonoBehavior //
        void Awake()
        {
            Instance = this;
        }

        void Update()
        {
            if (editMode == -1)     // do not edit
                return;

            if (Input.GetMouseButtonUp(1))
            {
                // edit mode right clicked : editMode = EditPoint
                if (editMode == 1)      // PointCreateMode
                    editMode = 0;
            }

            // if mouse on GUI Checked : return;            
            if (GUIManager.Instance.IsMouseOverAny())
                return;

            // Edit Mode Change
            if (Input.GetMouseButtonDown(0) && editMode == 0)
            {
                if (Time.time - clickTime < 0.3f && IsCreate())
                {
                    editMode = 1;
                }
                else
                {
                    clickTime = Time.time;
                }
            }

            switch (editMode)
            {
                case 1:
                    CreatePointMode();
                    break;

                default:
                    EditPointMode();
                    break;
            }
        }

        void EditPointMode()
        {
            // Pick Object & Point Set : Mouse Hover
            GameObject pickObj, pickEdgeObj;
            Vector3 pos;
            if (MousePickObject(out pickObj, out pickEdgeObj, out pos))
            {
                PuttingCursor.Instance.Show(true, CursorType.MAGNET, GetCurorPos());
            }
            else
            {
                PuttingCursor.Instance.Show(false, CursorType.NONE, GetCurorPos());
            }

            if (Input.GetMouseButtonDown(0) && pickEdgeObj != null)
            {
                InsertPoint(pickEdgeObj, pos);
            }

            //drag
            if (Input.GetMouseButtonDown(0) && pickObj != null)
            {
                Selector.Instance.ClearSelection();

                // move plane
                referPlane = new Plane(plan ? plan.transform.up : World.current.transform.up, pickObj.transform.position);

                rawPos = pickObj.transform.position;
                Vector3 hitPos = MousePickPoint(pickObj.transform.position, referPlane);
                offsetPos = hitPos - rawPos;

                dragMovingObj = pickObj;
            }

            const float dragThreshold = 2.0f;
            if (Input.GetMouseButton(0) && (dragMovingObj != null))
            {
                Vector3 hitPos = MousePickPoint(dragMovingObj.transform.position, referPlane);
                if ((hitPos - rawPos).sqrMagnitude > dragThreshold * dragThreshold)
                {
                    dragMoving = true;
                }
            }
            // move in real time
            if (dragMoving)
            {
                Vector3 hitPos = MousePickPoint(dragMovingObj.transform.position, referPlane);
                MovePointPosition(dragMovingObj, hitPos - offsetPos, false);
            }

            if (Input.GetMouseButtonUp(0))
            {
                if (dragMoving)
                {
                    Vector3 hitPos = MousePickPoint(dragMovingObj.transform.position, referPlane);
                    MovePointPosition(dragMovingObj, hitPos - offsetPos, true);
                }

                else if (dragMovingObj != null)
                {
                    Selector.Instance.Reselect(dragMovingObj.transform.parent);
                }
                else
                {
                    Selector.Instance.ClearSelection();
                }
                 
                dragMoving = false;
                dragMovingObj = null;

                referPlane = plan ? new Plane(plan.transform.up, plan.transform.position) : new Plane(World.current.transform.up, World.current.transform.position);
            }
        }       

        void CreatePointMode()
        {
            // double click first returned
            if (Time.time - clickTime < 0.35f)
                return;

            if (Input.GetMouseButtonDown(0))
            {
                CreatePoint();
            }
        }

        void MovePointPosition(GameObject obj, Vector3 pos, bool saveCmd)
        {
            if (obj == null)
                return;

            foreach (KeyValuePair<string, LineData> kvp in lineDict)
            {
                LineData info = kvp.Value;
                if (info.MovePoint(obj.transform.parent.gameObject, pos, rawPos, saveCmd))
                    break;
            }
        }

        void CreatePoint()
        {
            Vector3 point = MousePickPoint(Vector3.zero, referPlane);
            point.y = 0.0f;

            curLine.CreatePoint(point, createPos, plan);
        }

        void InsertPoint(GameObject edgeObj, Vector3 pos)
        {
            if (edgeObj == null)
                return;
            GameObject lineObj = edgeObj.transform.parent.parent.parent.gameObject;     // Line Object

            // if pick this line : insert.
            foreach (KeyValuePair<string, LineData> kvp in lineDict)
            {
                LineData info = kvp.Value;
                int idx;
                if (info.CheckPoint(lineObj, out idx))
                {
                    // create line
                    info.CreatePoint(pos, idx + 1, plan);
                    break;
                }
            }
        }

        // check Line Start(Tail) or End(Head)
        bool IsCreate()
        {
            GameObject pickObj = Mouse.PickupObject(Input.mousePosition, Mathf.Infinity, 1 << LayerMask.NameToLayer("PosPoint"));
            if (pickObj == null)
            {
                foreach (KeyValuePair<string, LineData> kvp in lineDict)
                {
                    LineData info = kvp.Value;
                    if (info.GetPointCount() == 0)
                    {
                        curLine = info;
                        createPos = -1;
                        CreatePoint();
                        return true;
                    }
                }
                return false;
            }

            // create line
            bool ret = false;
            foreach (KeyValuePair<string, LineData> kvp in lineDict)
            {
                LineData info = kvp.Value;
                if (info.CheckEndPoint(pickObj.transform.parent.gameObject, out createPos))
                {
                    curLine = info;
                    ret = true;
                    break;
                }
            }
            return ret;
        }
        
        // mouse pick
        bool MousePickObject(out GameObject pointObj, out GameObject edgeObj, out Vector3 pos)
        {
            pointObj = null;
            edgeObj = null;
            pos = Vector3.zero;

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            RaycastHit rayHit;
            if (Physics.Raycast(ray, out rayHit, Mathf.Infinity, 1 << LayerMask.NameToLayer("PosPoint")))
            {
                GameObject hit = rayHit.transform.gameObject;
                if (hit.name == "body" && hit.transform.parent.name == "Line")
                {
                    edgeObj = hit;
                    pos = rayHit.point;
                }
                else
                {
                    pointObj = hit;
                    pos = rayHit.point;
                }
                return true;
            }
            return false;
        }

        // mouse pick point on plane
        Vector3 MousePickPoint(Vector3 defPoint, Plane plane)
        {
            Vector3 ret = defPoint;          // pos  

            Ray ray = Camera.main.ScreenPointToRay(Input.mousePosition);
            float dist;

            if (plane.Raycast(ray, out dist))
            {
                ret = ray.GetPoint(dist);
            }
            else
            {
                Vector3 p = ray.GetPoint(10000.0f);

                ret.x = p.x;
                ret.z = p.z;
            }

            return ret;
        }

        PosEdge MousePickEdge(Vector3 pos, bool pickLine)
        {
            // look for using default plane
            foreach (KeyValuePair<string, LineData> kvp in lineDict)
            {
                LineData info = kvp.Value; ;

                // pick object which on line
                int idx;
                PosEdge edge = info.PickPosEdge(pos, out idx);
                if (edge != null)   // Hit
                {
                    if (pickLine)
                    {
                        curLine = info;
                        createPos = idx + 1;        // create new Point behind
                    }
                    return edge;
                }
            }

            return null;
        }

        // limit range
        Vector3 LimitRange(Vector3 pos)
        {
            if (!plan)
                return pos;

            Vector3 ret = pos;
            Vector3 end = Vector3.zero;
            float extendX = float.MaxValue;
            float extendZ = float.MaxValue;

            Vector3 min = new Vector3(-extendX, pos.y - 0.1f, -extendZ);
            Vector3 max = new Vector3(extendX, pos.y + 0.1f, extendZ);

            ret.x = Mathf.Max(min.x, Mathf.Min(max.x, pos.x));
            ret.y = Mathf.Max(min.y, Mathf.Min(max.y, pos.y));
            ret.z = Mathf.Max(min.z, Mathf.Min(max.z, pos.z));

            // slide
            float a = (pos.z - end.z) / (pos.x - end.x);      // slope
            float b = end.z - a * end.x;                // intercept y

            // first x then z
            if (ret.x != pos.x)
            {
                float x = a * ret.x + b;
                if (x > min.z && x < max.z)
                {
                    ret.z = x;
                    return ret;
                }
            }
            if (ret.z != pos.z)
            {
                float z = (ret.z - b) / a;
                if (z > min.x && z < max.x)
                {
                    ret.x = z;
                    return ret;
                }
            }

            return ret;
        }

        Vector3 GetCurorPos()
        {
            return Camera.main.ScreenToWorldPoint(new Vector3(Input.mousePosition.x, Input.mousePosition.y, 100.0f));
        }
    }
}
