/*
 * Draws a polyline with a very large number of points as Unity line-strip meshes. AddPoint stores
 * each point in pathList and also in the current Segment, opening a new Segment once the current
 * one fills. Each Segment keeps its own vertex and index arrays of maxCount slots. Build turns
 * segments into child GameObjects, which are kept in sublines so SetColor and Clear can reach
 * them. Under a floor plan parent the line registers itself in that plan's longlineList, and Clear
 * removes it again.
 */
using UnityEngine;
using System.Collections.Generic;


namespace Dranonor
{
    public class LongLine : BaseObject
    {
        public LongLine() : base()
        {

        }
        /// <summary>
        /// JIT接口
        /// 常量LongLine
        /// </summary>
        public override string Cls
        {
            get { return "LongLine"; }
        }
        /// <summary>
        /// JIT接口
        /// 常量 long线类型id
        /// </summary>
        public override int ClsID
        {
            get { return ObjectFactory.CLSID_LONGLINE; }
        }

        public override string TagString
        {
            get { return "LongLine"; }
        }


        /// <summary>
        /// The setter stores each point relative to Position. For example, with the parent at (1,
        /// 0, 0) the point (3, 2, 0) is kept as (2, 2, 0). The getter returns those offsets, not
        /// the values that were set.
        /// </summary>
        public Vector3[] Path
        {
            get
            {
                return path;
            }
            set
            {

                Vector3[] newPath = value;
                Vector3 pos = Position;
                path = new Vector3[newPath.Length];
                for (int i = 0; i < newPath.Length; i++)
                {
                    path[i] = newPath[i] - pos;
                }
            }
        }

        protected Vector3[] path;

        /// <summary>
        /// World position of the parent object, so parentObject must be set before Path is read or
        /// written.
        /// </summary>
        public Vector3 Position
        {
            get
            {
                return parentObject.transform.position;
            }
        }
        /// <summary>
        /// Every point ever added, in order. GetSplitPath reads it, while drawing uses the segment
        /// arrays.
        /// </summary>
        protected List<Vector3> pathList = new List<Vector3>();

        private Segment currentSegment;

        public override void Show(bool bShow)
        {
            gameObject.SetActive(bShow);
        }

        /// <summary>
        /// JIT接口
        /// 添加point
        /// </summary>
        /// <param name="pos"></param>
        public void AddPoint(Vector3 pos)
        {
            pathList.Add(pos);

            // A segment is closed when CurrentIndex reaches maxCount - 1, so with maxCount 60000
            // each segment holds at most 59999 points before the next one starts.
            if (currentSegment == null || currentSegment.CurrentIndex == maxCount - 1)
            {
                currentSegment = new Segment(this);
                segmentList.Add(currentSegment);
            }

            currentSegment.AddPoint(pos);
        }

        /// <summary>
        /// JIT接口
        /// 设置线的颜色
        /// </summary>
        /// <param name="col"></param>
        public void SetColor(Color col)
        {
            color = col;
            // Storing color is enough for segments built later, since Segment.Build reads
            // parent.color. Sublines that are already built need their first material recoloured
            // here.
            for (int i = 0; i < sublines.Count; i++)
            {
                GameObject obj = sublines[i];

                MeshRenderer r = obj.GetComponent<MeshRenderer>();
                if (r != null)
                {
                    // Renderer.materials hands back per-renderer copies, so the changed array is
                    // assigned back.
                    Material[] ms = r.materials;
                    Material m = ms[0];
                    m.color = color;
                    r.materials = ms;
                }
            }
        }
        protected Color color = Color.green;
        /// <summary>
        /// JIT接口
        /// 获取线的颜色
        /// </summary>
        /// <returns></returns>
        public Color GetColor()
        {
            return color;
        }

        protected override void NotifyParentChanged()
        {
            // Only a floor plan parent is handled: the line joins its longlineList, moves under
            // its longlineRoot and snaps to the parent's world position.
            if (parentObject.ClsID == ObjectFactory.CLSID_FLOORPLAN)
            {
                FloorPlan floorplan = (ParentObject as FloorPlan);

                floorplan.longlineList.Add(this);

                transform.parent = floorplan.longlineRoot;

                transform.position = parentObject.transform.position;
            }
        }

        /// <summary>
        /// Splits pathList into chunks. Once a chunk grows past maxCount points it is closed, and
        /// the next chunk starts with that same point, so neighbouring chunks share one point. With
        /// maxCount 3 and points p0 to p4 this gives [p0, p1, p2, p3] and [p3, p4].
        /// </summary>
        private List<List<Vector3>> GetSplitPath()
        {
            List<List<Vector3>> vertices = new List<List<Vector3>>();
            List<Vector3> subList = new List<Vector3>();

            for (int i = 0; i < pathList.Count; i++)
            {
                subList.Add(pathList[i]);
                if (subList.Count > maxCount)
                {
                    vertices.Add(subList);
                    subList = new List<Vector3>();
                    subList.Add(pathList[i]);
                }
            }

            if (subList.Count != 0)
            {
                vertices.Add(subList);
            }
            return vertices;
        }

        /// <summary>
        /// JIT接口
        /// </summary>
        public override void Build()
        {
            base.Build();

            BuildSublines();
        }

        protected List<GameObject> sublines = new List<GameObject>();

        private void BuildSublines()
        {
            // Segments that already have a LineObject are skipped here. The current segment is
            // rebuilt after the loop in every case, because it may have gained points since its
            // last build.
            for (int i = 0; i < segmentList.Count; i++)
            {
                Segment segment = segmentList[i];

                if (segment.LineObject == null)
                {
                    segment.Build();
                }
            }

            currentSegment.Build();
        }
        private int maxCount = 60000;

        /// <summary>
        /// Fixed-size buffer for one line-strip mesh. AddPoint writes the point and its own index
        /// at CurrentIndex, and Build pads the index array and uploads both arrays to a mesh.
        /// </summary>
        private class Segment
        {
            public Vector3[] Vertices;
            public int[] Indexs;
            public int CurrentIndex;

            private LongLine parent;

            public Segment(LongLine parentLine)
            {
                this.Vertices = new Vector3[parentLine.maxCount];
                this.Indexs = new int[parentLine.maxCount];
                this.CurrentIndex = 0;
                this.parent = parentLine;
            }
            public void AddPoint(Vector3 point)
            {
                this.Vertices[CurrentIndex] = point;
                this.Indexs[CurrentIndex] = CurrentIndex;

                CurrentIndex++;
            }

            public GameObject LineObject;

            private MeshFilter lineMF;
            private MeshRenderer lineMR;
            private Mesh mesh;

            public void Build()
            {
                // Every unused index slot repeats the last written index, so the strip stays on
                // the last point instead of running on to unused vertices.
                for (int i = CurrentIndex; i < Indexs.Length; i++)
                {
                    Indexs[i] = CurrentIndex - 1;
                }

                for (int i = CurrentIndex; i < Vertices.Length; i++)
                {
                    Vertices[i] = Vertices[CurrentIndex];
                }
                // The GameObject, its components and the mesh are created once, and later builds
                // only refresh the mesh data. The object is added to the parent's sublines so
                // SetColor and Clear find it.
                if (LineObject == null)
                {
                    LineObject = new GameObject("line");
                    lineMF = LineObject.AddComponent<MeshFilter>();
                    lineMR = LineObject.AddComponent<MeshRenderer>();
                    mesh = new Mesh();
                    LineObject.transform.parent = parent.transform;
                    parent.sublines.Add(LineObject);
                }
                mesh.subMeshCount = 1;
                mesh.vertices = Vertices;
                mesh.MarkDynamic();
                mesh.SetIndices(Indexs, MeshTopology.LineStrip, 0);
                // The material is made once per segment. Shader.Find succeeds only if the shader
                // is included in the build.
                if (lineMR.sharedMaterial == null)
                {
                    lineMR.material = new Material(Shader.Find("Unlit/Color"));
                }
                lineMR.material.color = parent.color;
                lineMF.mesh = mesh;
            }

        }
        private List<Segment> segmentList = new List<Segment>();

        public override void Clear()
        {
            base.Clear();

            // Only the drawn GameObjects are destroyed and forgotten; pathList and segmentList
            // keep their contents.
            for (int i = 0; i < sublines.Count; i++)
            {
                GameObject.Destroy(sublines[i]);
            }
            sublines.Clear();

            transform.parent = null;

            // Undoes the registration that NotifyParentChanged made for a floor plan parent.
            if (ParentObject.ClsID == ObjectFactory.CLSID_FLOORPLAN)
            {
                FloorPlan floorplan = (ParentObject as FloorPlan);

                floorplan.longlineList.Remove(this);
            }
        }


        /// <summary>
        /// Lower-case aliases for script callers; each one forwards to the matching method above.
        /// </summary>
        public Color getColor()
        {
            return GetColor();
        }
        public void setColor(Color col)
        {
            SetColor(col);
        }
        public void addPoint(Vector3 pos)
        {
            AddPoint(pos);
        }

        public void build()
        {
            Build();
        }

        public void show(bool s)
        {
            this.gameObject.SetActive(s);
        }

        /// <summary>
        /// Removes the line through ObjectManager, then drops it from the objects ScriptManager
        /// tracks as created by scripts.
        /// </summary>
        public void destroy()
        {
            ObjectManager.Instance.DestroyObject(this);
            ScriptManager.GetInstance().RemoveObjectBornInScript(this);

        }
    }
}
